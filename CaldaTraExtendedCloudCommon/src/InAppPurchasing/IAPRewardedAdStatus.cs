/*
 * Stages of a rewarded ad, as reported to the server for analytics.
 */
namespace CaldaTra.Extended.Cloud.Common.InAppPurchasing
{
    public enum IAPRewardedAdStatus
    {
        Opened,
        Closed,
        Start,
        End
    }
}
