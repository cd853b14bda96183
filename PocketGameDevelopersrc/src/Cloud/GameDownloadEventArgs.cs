/*
 * Carries a game download result to handlers: current version, last-modified time, success flag
 * and failure exception.
 */
using System;

namespace PocketGameDeveloper.src.Cloud
{
	public class GameDownloadEventArgs : EventArgs
	{ 
		/// <summary>
		/// All four setters are public, so any holder of the object can overwrite these values.
		/// </summary>
		public string CurrentVersion { get; set; }
		public DateTime LastModified { get; set; }
		public bool WasSuccessful { get; set; }
		public Exception FailureException { get; set; }

		public GameDownloadEventArgs(string currentVersion, DateTime lastModified, bool wasSuccessful, Exception failureException)
		{
			CurrentVersion = currentVersion;
			LastModified = lastModified;
			WasSuccessful = wasSuccessful;
			FailureException = failureException;
		}
	}
}
