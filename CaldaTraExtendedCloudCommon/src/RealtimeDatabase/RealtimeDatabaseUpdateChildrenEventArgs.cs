using System;

namespace CaldaTra.Extended.Cloud.Common.RealtimeDatabase
{
    /// <summary>
    /// Answer to UpdateChildren: whether every child under the root path was written; Extra is what
    /// the caller passed in.
    /// </summary>
    public class RealtimeDatabaseUpdateChildrenEventArgs : EventArgs
    {
        public RealtimeDatabaseResultTypes ResultType { get; private set; }
        public string[] RootPath { get; private set; }
        public object Extra { get; private set; }
        public string ErrorMessage { get; private set; }

        public RealtimeDatabaseUpdateChildrenEventArgs(RealtimeDatabaseResultTypes resultType, string[] rootPath, object extra, string errorMessage = "")
        {
            ResultType = resultType;
            RootPath = rootPath;
            Extra = extra;
            ErrorMessage = errorMessage;
        }
    }
}
