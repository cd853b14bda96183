/*
 * PNG header filter method, where 0 (adaptive, per-row filtering) is the only value.
 */
namespace BigGustave;

public enum FilterMethod
{
    AdaptiveFiltering = 0
}
