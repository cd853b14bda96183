/*
 * Wraps one reward an ad may grant: either a native reward or IAP placement details. Each
 * constructor sets one of the two properties and leaves the other null, so the kind is told apart
 * by which property is non-null.
 */
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;

namespace CaldaTra.Extended.Cloud.Common.Ads
{
    public class RewardedAdPossibleReward
    {
        public RewardedAdNativeReward NativeReward { get; set; }
        public IAPRewardedAdPlacementDetails IAPReward { get; set; }

        public RewardedAdPossibleReward(RewardedAdNativeReward nativeReward)
        {
            NativeReward = nativeReward;
            IAPReward = null;
        }

        public RewardedAdPossibleReward(IAPRewardedAdPlacementDetails reward)
        {
            IAPReward = reward;
            NativeReward = null;
        }

    }
}
