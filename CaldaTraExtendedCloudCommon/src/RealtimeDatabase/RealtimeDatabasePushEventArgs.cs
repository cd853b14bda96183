using System;

namespace CaldaTra.Extended.Cloud.Common.RealtimeDatabase
{
    /// <summary>
    /// Answer to PushValue: the key of the new child under the path, null when the push failed.
    /// </summary>
    public class RealtimeDatabasePushEventArgs : EventArgs
    {
        public RealtimeDatabaseResultTypes ResultType { get; private set; }
        public string[] Path { get; private set; }
        public string PushedKey { get; private set; }
        public object Extra { get; private set; }
        public string ErrorMessage { get; private set; }

        public RealtimeDatabasePushEventArgs(RealtimeDatabaseResultTypes resultType, string[] path, string pushedKey, object extra, string errorMessage = "")
        {
            ResultType = resultType;
            Path = path;
            PushedKey = pushedKey;
            Extra = extra;
            ErrorMessage = errorMessage;
        }
    }
}
