namespace CaldaTra.Extended.Cloud.Common
{
    /// <summary>
    /// Specific to some querying cloud content, as well as
    /// being used for trying different levels of cache on fetching
    /// (memory cache, disk cache if new enough, OR cloud results, cloud always)
    /// </summary>
    public enum RequestedMinimumCacheLevel
    {
        /// <summary>
        /// Lower values are fresher: zero always goes to the cloud, while two accepts a disk cache
        /// if it is new enough.
        /// </summary>
        OnDiskCache = 2,
        FromCloudThisSession = 1,
        FromCloudImmediate = 0,

        // The same levels under the names other callers use.
        // A copy kept on disk or in memory is enough:
        LocalDiskThisSession = OnDiskCache,
        FromLocalSessionCache = OnDiskCache,
        CacheToDisk = OnDiskCache,
        PersistentLocal = OnDiskCache,
        // A copy fetched from the cloud once this session is enough:
        PreferRefreshedCache = FromCloudThisSession,
        NeverFetched = FromCloudThisSession,
        // Always fetched from the cloud:
        AllCaches = FromCloudImmediate,
        OnlineAndRefresh = FromCloudImmediate,
    }
}
