/*
 * Implements IAdManagerSystem without showing any ads. Setup and registration do nothing, a reward
 * request yields an empty array, and viewing any ad returns a failed result.
 */
using CaldaTra.Engine.Systems;

using System.Threading.Tasks;

namespace CaldaTra.Extended.Cloud.Common.Ads
{
    public class StubbedAdManagerSystem : IAdManagerSystem
    {
        /// <summary>
        /// Reports a test device unconditionally.
        /// </summary>
        public bool IsTestDevice => true;

        public void Initialize(ISystemProvider provider)
        {
            // do nothing
        }

        public void PostInitialize(ISystemProvider provider)
        {
            // do nothing
        }

        public void RegisterRewardedAd(string adPlacementId, string nameToRegister, bool isIAPRewarded, string iapRewardedAdId)
        {
            // do nothing
        }

        public async Task<RewardedAdPossibleReward[]> RequestAdWithReward(string adName)
        {
            return new RewardedAdPossibleReward[0];
        }

        /// <summary>
        /// Ignores both arguments; the returned result always has WasSuccess false and no reward of
        /// either kind.
        /// </summary>
        public async Task<RewardedAdViewResult> ViewRewardedAd(string adName, RewardedAdPossibleReward requestedReward)
        {
            return new RewardedAdViewResult("WOOPS");
        }
    }
}
