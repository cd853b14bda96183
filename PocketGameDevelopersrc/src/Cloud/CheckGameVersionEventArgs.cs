/*
 * Carries a version check result to handlers: the version string, last-modified time, success flag
 * and any failure exception.
 */
using System;

namespace PocketGameDeveloper.src.Cloud
{
    public class CheckGameVersionEventArgs : EventArgs
    {
        public string VersionString { get; private set; }
        /// <summary>
        /// A value type, so it holds a value even when the check failed.
        /// </summary>
        public DateTime LastModified { get; private set; }
        public bool WasSuccessful { get; private set; }
        public Exception FailureException { get; private set; }

        public CheckGameVersionEventArgs(string versionString, DateTime lastModified, bool wasSuccessful, Exception failureException)
        {
            VersionString = versionString;
            LastModified = lastModified;
            WasSuccessful = wasSuccessful;
            FailureException = failureException;
        }
    }
}
