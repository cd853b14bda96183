using System;
using Android.Gms.Ads;
using Android.Gms.Ads.Rewarded;
using CaldaTra.Extended.Cloud.Common.Ads;

namespace CaldaTra.Extended.AdMob
{
    /// <summary>
    /// Passes each ad event to the wrapper it was built with and holds no state of its own.
    /// </summary>
    public class RewardedAdListener : AdListener
    {
        RewardedAdWrapper that;

        public RewardedAdListener(RewardedAdWrapper that)
        {
            this.that = that;
        }

        /// <summary>
        /// The reward type and amount are copied out of the IRewardItem before it goes to the
        /// wrapper.
        /// </summary>
        public void OnRewarded(IRewardItem reward)
        {
            that.HandleRewarded(new RewardedAdNativeReward(reward.Type, reward.Amount));
        }

        public void OnRewardedVideoAdClosed()
        {
            that.HandleRewardedVideoAdClosed();
        }

        public void OnRewardedVideoAdFailedToLoad(int errorCode)
        {
            that.HandleRewardedVideoAdFailedToLoad(errorCode);
        }

        public void OnRewardedVideoAdLeftApplication()
        {
            that.HandleRewardedVideoAdLeftApplication();
        }

        public void OnRewardedVideoAdLoaded()
        {
            that.HandleRewardedVideoAdLoaded();
        }

        public void OnRewardedVideoAdOpened()
        {
            that.HandleRewardedVideoAdOpened();
        }

        public void OnRewardedVideoCompleted()
        {
            that.HandleRewardedVideoAdCompleted();
        }

        public void OnRewardedVideoStarted()
        {
            that.HandleRewardedVideoStarted();
        }
    }
}
