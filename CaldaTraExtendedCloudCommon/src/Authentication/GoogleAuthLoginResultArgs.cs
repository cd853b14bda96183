/*
 * Event data for a Google login attempt, carrying the failure exception, a result type and a uid.
 * All three are fixed by the constructor, since every setter is private.
 */
using System;

namespace CaldaTra.Extended.Cloud.Common.Authentication
{
    public class GoogleAuthLoginResultArgs : EventArgs
    {
        public Exception FailureException { get; private set; }
        public AuthTaskResultTypes ResultType { get; private set; }
        public string Uid { get; private set; }

        public GoogleAuthLoginResultArgs(Exception failureException, AuthTaskResultTypes resultType, string uid)
        {
            FailureException = failureException;
            ResultType = resultType;
            Uid = uid;
        }
    }
}
