using System;

namespace CaldaTra.Extended.Cloud.Common.RealtimeDatabase
{
    /// <summary>
    /// Answer to SetData: whether the write was done; Extra is what the caller passed in.
    /// </summary>
    public class RealtimeDatabaseSetValueEventArgs : EventArgs
    {
        public RealtimeDatabaseResultTypes ResultType { get; private set; }
        public string[] Path { get; private set; }
        public object Extra { get; private set; }
        public string ErrorMessage { get; private set; }

        public RealtimeDatabaseSetValueEventArgs(RealtimeDatabaseResultTypes resultType, string[] path, object extra, string errorMessage = "")
        {
            ResultType = resultType;
            Path = path;
            Extra = extra;
            ErrorMessage = errorMessage;
        }
    }
}
