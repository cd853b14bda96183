/*
 * Declares an engine system for rewarded ads: a placement is registered under a name, the possible
 * rewards are requested by that name, and one of them is passed in when the ad is viewed.
 */
using System.Threading.Tasks;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;

namespace CaldaTra.Extended.Cloud.Common.Ads
{
    public interface IAdManagerSystem : ISystem
    {
        bool IsTestDevice { get; }
        Task<RewardedAdViewResult> ViewRewardedAd(string adName, RewardedAdPossibleReward requestedReward);
        Task<RewardedAdPossibleReward[]> RequestAdWithReward(string adName);
        void RegisterRewardedAd(string adPlacementId, string nameToRegister, bool isIAPRewarded, string iapRewardedAdId);
    }
}
