/*
 * Formats engine log messages through the log system given to Initialize and writes them to
 * Android's log, so Initialize must run before WriteMessage.
 */
using Android.Util;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;

namespace CaldaTra.AndroidImplementation
{
	/// <summary>
	/// Sends engine log messages to the Android device log under the "CaldaTra" tag.
	/// </summary>
	public class AndroidLogWriter : ILogWriter
	{
		private ILogSystem logSystem;

		public AndroidLogWriter()
		{ }

		public ILogWriter Clone()
		{
			// The clone has no log system until its own Initialize call.
			return new AndroidLogWriter();
		}

		public void Initialize(ILogSystem logSystem)
		{
			this.logSystem = logSystem;
		}

		public void WriteMessage(LogMessage message)
		{
			// Both branches write at the Wtf level; any level not listed is dropped without
			// output.
			switch ((LogLevel)message.Level)
			{
				case LogLevel.SuperVerbose:
				case LogLevel.Verbose:
					global::Android.Util.Log.Wtf("CaldaTra", logSystem.FormatMessage(message));
					break;
				case LogLevel.Info:
				case LogLevel.Warning:
				case LogLevel.Error:
				case LogLevel.Critical:
					global::Android.Util.Log.Wtf("CaldaTra", logSystem.FormatMessage(message));
					break;
			}

		}
	}
}
