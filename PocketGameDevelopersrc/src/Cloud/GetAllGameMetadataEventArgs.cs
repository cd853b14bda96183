/*
 * Carries the result of fetching all game metadata to handlers: the game list, a success flag, the
 * failure exception and an extra object set from the constructor.
 */
using System;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.Cloud
{
	public class GetAllGameMetadataEventArgs : EventArgs
	{
		public List<CloudGameMetadataModel> Games { get; private set; }
		public bool WasSuccessful { get; private set; }
		public Exception FailureException { get; private set; }
		public object Extra { get; private set; }

		public GetAllGameMetadataEventArgs(List<CloudGameMetadataModel> games, bool wasSuccessful, Exception failureException, object extra)
		{
			Games = games;
			WasSuccessful = wasSuccessful;
			FailureException = failureException;
			Extra = extra;
		}
	}
}
