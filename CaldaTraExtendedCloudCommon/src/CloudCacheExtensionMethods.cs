/*
 * Maps the minimum cache level a caller requests to the place a lookup starts. AllCaches and
 * PreferRefreshedCache map to Cloud, and OnDiskCache or any other value maps to LocalCache.
 */
using CaldaTra.Localization;
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;

namespace CaldaTra.Extended.Cloud.Common
{
    public static class CloudCacheExtensionMethods
    {
        public static CacheLocation GetLocationFromMinimum(this RequestedMinimumCacheLevel requested)
        {
            switch (requested)
            {
                case RequestedMinimumCacheLevel.AllCaches:
                case RequestedMinimumCacheLevel.PreferRefreshedCache:
                    return CacheLocation.Cloud;
                case RequestedMinimumCacheLevel.OnDiskCache:
                    return CacheLocation.LocalCache;
            }

            return CacheLocation.LocalCache;
        }
    }
}
