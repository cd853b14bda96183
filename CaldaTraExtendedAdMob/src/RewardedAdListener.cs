/*
 * Receives the SDK's rewarded video callbacks and forwards each one to the RewardedAdWrapper given
 * at construction. That wrapper does the logging, analytics, awaiter completion and IAP reporting,
 * and the listener keeps no state of its own beyond the reference to it. It derives from
 * AdListener and also implements IRewardedVideoAdListener, so one object serves as both listener
 * types.
 */
using System;
using Android.Gms.Ads;
using Android.Gms.Ads.Rewarded;
using CaldaTra.Extended.Cloud.Common.Ads;

namespace CaldaTra.Extended.AdMob
{
    public class RewardedAdListener : AdListener, IRewardedVideoAdListener
    {
        RewardedAdWrapper wrapper;

        public RewardedAdListener(RewardedAdWrapper wrapper)
        {
            this.wrapper = wrapper;
        }

        public void OnRewarded(IRewardItem reward)
        {
            // Copies the reward's type and amount into a RewardedAdNativeReward, so the wrapper
            // receives an engine type rather than IRewardItem.
            wrapper.HandleRewarded(new RewardedAdNativeReward(reward.Type, reward.Amount));
        }

        public void OnRewardedVideoAdClosed()
        {
            wrapper.HandleRewardedVideoAdClosed();
        }

        public void OnRewardedVideoAdFailedToLoad(int errorCode)
        {
            wrapper.HandleRewardedVideoAdFailedToLoad(errorCode);
        }

        public void OnRewardedVideoAdLeftApplication()
        {
            wrapper.HandleRewardedVideoAdLeftApplication();
        }

        public void OnRewardedVideoAdLoaded()
        {
            wrapper.HandleRewardedVideoAdLoaded();
        }

        public void OnRewardedVideoAdOpened()
        {
            wrapper.HandleRewardedVideoAdOpened();
        }

        public void OnRewardedVideoCompleted()
        {
            wrapper.HandleRewardedVideoAdCompleted();
        }

        public void OnRewardedVideoStarted()
        {
            wrapper.HandleRewardedVideoStarted();
        }
    }
}
