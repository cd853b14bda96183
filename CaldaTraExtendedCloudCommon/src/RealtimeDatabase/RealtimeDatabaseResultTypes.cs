namespace CaldaTra.Extended.Cloud.Common.RealtimeDatabase
{
    public enum RealtimeDatabaseResultTypes
    {
        //did work on the server.
        Success,
        //could be any manner of failure.
        Failure,
        //Did not ever... really respond.
        Nonexistent,
    }
}
