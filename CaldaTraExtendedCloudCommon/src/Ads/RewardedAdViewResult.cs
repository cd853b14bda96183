/*
 * Reports the outcome of viewing a rewarded ad. It is either a failure with a message, or a
 * success that carries exactly one of a native reward or IAP rewards.
 */
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;

namespace CaldaTra.Extended.Cloud.Common.Ads
{
    public class RewardedAdViewResult
    {
        public bool WasSuccess { get; set; }
        public string ErrorMessage { get; set; }
        public RewardedAdNativeReward NativeReward { get; set; }
        public IAPRewardedAdRewards IAPRewards { get; set; }

        /// <summary>
        /// Both reward properties stay at their default null here, so a failed result carries no
        /// reward of either kind.
        /// </summary>
        public RewardedAdViewResult(string errorMessage)
        {
            WasSuccess = false;
            ErrorMessage = errorMessage;
        }

        public RewardedAdViewResult(RewardedAdNativeReward nativeReward)
        {
            WasSuccess = true;
            // On success ErrorMessage is an empty string, not null, in both success constructors.
            ErrorMessage = "";
            NativeReward = nativeReward;
            IAPRewards = null;
        }

        public RewardedAdViewResult(IAPRewardedAdRewards iapRewards)
        {
            WasSuccess = true;
            ErrorMessage = "";
            NativeReward = null;
            IAPRewards = iapRewards;
        }
    }
}
