using System;
using CaldaTra.Extended.Cloud.Common;

namespace CaldaTra.Extended.Cloud.Common.RealtimeDatabase
{
    public interface ICloudRealtimeDatabase
    {
        /// <summary>
        /// When constantListener is true the handler may fire repeatedly as the data changes, not
        /// just once.
        /// </summary>
        void GetData(string[] directories, EventHandler<RealtimeDatabaseGetValueEventArgs> handler, bool constantListener, object extra = null);
        /// <summary>
        /// Adds defaultValue only if nothing exists at the path; the handler's result says which
        /// case happened.
        /// </summary>
        void GetOrAdd(string[] path, System.Collections.Generic.Dictionary<string, object> defaultValue, EventHandler<RealtimeDatabaseGetOrAddEventArgs> handler);
        /// <summary>
        /// Writes data at the path given as separate segments; extra is handed back to the handler.
        /// </summary>
        void SetData(string[] path, System.Collections.Generic.Dictionary<string, object> data, EventHandler<RealtimeDatabaseSetValueEventArgs> handler, object extra = null);

        /// <param name="rootPath">this may have to be directory separated to point at a subdirectory that we wish to update children on.</param>
        /// <param name="pathsToValues">this is a dictionary that starts with the root path... and then further children directories, eg, the rootPath could be... [TopLevelTable, Subtable], our pathsToValues could be { "3", "hi" }, which would translate to [TopLevelTable, Subtable, "3"] = "hi"</param>
        void UpdateChildren(string[] rootPath, System.Collections.Generic.Dictionary<string, object> pathsToValues, EventHandler<RealtimeDatabaseUpdateChildrenEventArgs> handler, object extra = null);

        /// <summary>
        /// Creates a new child under the path; no value is passed here.
        /// </summary>
        void PushValue(string[] path, EventHandler<RealtimeDatabasePushEventArgs> handler, object extra = null);
    }
}
