using System;
using System.Collections.Generic;

namespace CaldaTra.Extended.Cloud.Common.RealtimeDatabase
{
    /// <summary>
    /// Answer to GetData: the value at the path, null when nothing is stored there or the read
    /// failed. A constant listener gets one of these per change.
    /// </summary>
    public class RealtimeDatabaseGetValueEventArgs : EventArgs
    {
        public RealtimeDatabaseResultTypes ResultType { get; private set; }
        public string[] Path { get; private set; }
        public Dictionary<string, object> Value { get; private set; }
        public object Extra { get; private set; }
        public string ErrorMessage { get; private set; }

        public RealtimeDatabaseGetValueEventArgs(RealtimeDatabaseResultTypes resultType, string[] path, Dictionary<string, object> value, object extra, string errorMessage = "")
        {
            ResultType = resultType;
            Path = path;
            Value = value;
            Extra = extra;
            ErrorMessage = errorMessage;
        }
    }
}
