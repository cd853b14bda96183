namespace CaldaTra.Extended.Cloud.Common.RealtimeDatabase
{
    public enum RealtimeDatabaseGetAddResultTypes
    {
        /// <summary>
        /// Failure is zero, so an unset result reads as failure.
        /// </summary>
        Failure, //getting was a failure to fetch at all, probably auth issue.
        Added, //Add was performed, the default data did not exist.
        Existed //Add was not performed, the pre-existing data existed and we didn't have to add it.
    }
}
