/*
 * Carries a game upload result to handlers: a success flag, the failure exception and an extra
 * object, all read-only after construction.
 */
using System;

namespace PocketGameDeveloper.src.Cloud
{
	public class UploadGameEventArgs : EventArgs
	{
		public bool WasSuccessful { get; private set; }
		public Exception FailureException { get; private set; }
		public object Extra { get; private set; }

		public UploadGameEventArgs(bool wasSuccessful, Exception failureException, object extra)
		{
			WasSuccessful = wasSuccessful;
			FailureException = failureException;
			Extra = extra;
		}
	}
}
