/*
 * Two log writers that turn each LogMessage into one line using the FormatMessage method of the
 * log system passed to Initialize, plus a set of source name constants. Initialize must run before
 * WriteMessage, because WriteMessage calls through the log field that Initialize sets.
 * DebugMemoryLogWriter keeps every line in a StringBuilder, which AllLogs reads and Clear empties.
 * FileLogWriter writes each line to a StreamWriter supplied by the caller.
 */
using System.Text;
using System.IO;
using System.IO.Compression;

namespace CaldaTra.Engine
{
	/// <summary>
	/// DebugMemoryLogWriter writes logs to memory (Referenced mostly for debugging purposes for when you want to use a
	/// console in your project or something.)
	/// </summary>
	public class DebugMemoryLogWriter : ILogWriter
	{
		private StringBuilder sb;
		private ILogSystem log;

		public DebugMemoryLogWriter()
		{
			sb = new StringBuilder();
		}

		public ILogWriter Clone()
		{
			var clone = new DebugMemoryLogWriter();
			// Copies the text gathered so far but not the log system, so the clone needs its own
			// Initialize call before it can write.
			clone.sb.Append(this.sb.ToString());
			return clone;
		}

		public void Initialize(ILogSystem logSystem)
		{
			log = logSystem;
		}

		public void WriteMessage(LogMessage message)
		{
			// AppendLine puts a line break after each formatted message, so AllLogs returns one
			// message per line.
			sb.AppendLine(log.FormatMessage(message));
		}

		public void Clear()
		{
			sb.Clear();
		}

		public string AllLogs()
		{
			return sb.ToString();
		}
	}

	/// <summary>
	/// FileLogWriter writes logs to a file.
	/// </summary>
	public class FileLogWriter : ILogWriter
	{
		private StreamWriter streamWriter;
		private ILogSystem log;

		public FileLogWriter(StreamWriter streamWriter)
		{
			this.streamWriter = streamWriter;
		}

		public ILogWriter Clone()
		{
			// The clone shares the same StreamWriter, so the clone and the original write to one
			// stream. The log system is not copied and must be set again through Initialize.
			return new FileLogWriter(streamWriter);
		}

		public void Initialize(ILogSystem logSystem)
		{
			log = logSystem;
		}

		public void WriteMessage(LogMessage message)
		{
			streamWriter.WriteLine(log.FormatMessage(message));
		}
	}

	/// <summary>
	/// LogSource describes what area of code the log is describing.
	/// </summary>
	public class LogSource
	{
		//Default Sources
		public const string SourceTraceCaldaTra = "CaldaTra";
		public const string SourceTraceAssets = "Assets";
		public const string SourceTraceInput = "Input";
		public const string SourceTraceGraphics = "Graphics";
		public const string SourceTraceSerialization = "Serialization";
		public const string SourceTraceTypeManifest = "TypeManifest";
		public const string SourceTraceAssetManifest = "AssetManifest";
		public const string SourceTraceComponents = "Components";
		public const string SourceTraceUI = "UI";
		public const string SourceTraceAnalytics = "Analytics";
		public const string SourceTraceAnimation = "Animation";
		public const string SourceTraceSceneManagement = "SceneManagement";
		public const string SourceTraceAdManager = "AdManager";
		public const string SourceTraceToolsSpriteAtlas = "Tools_SpriteAtlas";
		public const string SourceTraceToolsSpriteAnimation = "Tools_SpriteAnimation";
		public const string SourceTraceBackupManager = "BackupManager";
		public const string SourceTraceAssetPackCache = "AssetPackCache";
		public const string SourceTraceAudioManager = "AudioManager";
	}
}
