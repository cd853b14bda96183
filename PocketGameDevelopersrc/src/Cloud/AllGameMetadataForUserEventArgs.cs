/*
 * Carries the result of fetching a user's game metadata to event handlers: the game list, a
 * success flag, the exception on failure and an extra object.
 */
using System;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.Cloud
{
    public class AllGameMetadataForUserEventArgs : EventArgs
    {
        public List<CloudGameMetadataModel> Games { get; private set; }
        public bool WasSuccessful { get; private set; }
        public Exception FailureException { get; private set; }
        /// <summary>
        /// Set from the constructor argument and never read by this class.
        /// </summary>
        public object Extra { get; private set; }

        public AllGameMetadataForUserEventArgs(List<CloudGameMetadataModel> games, bool wasSuccessful, Exception failureException, object extra)
        {
            Games = games;
            WasSuccessful = wasSuccessful;
            FailureException = failureException;
            Extra = extra;
        }
    }
}
