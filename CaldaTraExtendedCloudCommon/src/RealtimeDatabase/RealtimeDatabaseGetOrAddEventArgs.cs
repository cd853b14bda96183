using System;
using System.Collections.Generic;

namespace CaldaTra.Extended.Cloud.Common.RealtimeDatabase
{
    /// <summary>
    /// Answer to GetOrAdd: the value now at the path, and whether it was already there or the
    /// default was added.
    /// </summary>
    public class RealtimeDatabaseGetOrAddEventArgs : EventArgs
    {
        public RealtimeDatabaseGetAddResultTypes ResultType { get; private set; }
        public string[] Path { get; private set; }
        public Dictionary<string, object> Value { get; private set; }
        public string ErrorMessage { get; private set; }

        public RealtimeDatabaseGetOrAddEventArgs(RealtimeDatabaseGetAddResultTypes resultType, string[] path, Dictionary<string, object> value, string errorMessage = "")
        {
            ResultType = resultType;
            Path = path;
            Value = value;
            ErrorMessage = errorMessage;
        }
    }
}
