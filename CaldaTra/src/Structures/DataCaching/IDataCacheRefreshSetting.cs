
/*
 * A cache refresh policy that consists of a single validity check.
 */
namespace CaldaTra.Structures.DataCaching
{
    public interface IDataCacheRefreshSetting
    {
        bool CacheIsValid();
    }
}
