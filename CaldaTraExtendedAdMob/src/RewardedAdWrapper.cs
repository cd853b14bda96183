/*
 * Handles one rewarded ad placement. It answers reward requests, records the reward chosen for
 * viewing, and turns SDK callbacks arriving through RewardedAdListener into logging, analytics
 * events, completion of pending awaiters, and status reports to the in-app purchasing service.
 * Three semaphores split the state: functionLock guards the request and view calls, adCallbackLock
 * serializes the callback handlers, and awaiterListLock guards the two awaiter lists. Awaiters are
 * added by the listener request helpers and completed in bulk by the fire helpers, which then
 * empty the list. For IAP placements, ViewRewardedAd must set the watched reward before the
 * opened, started, rewarded or closed callbacks arrive, because each of them reports that reward's
 * id.
 */
using Android.Content;
using Android.Gms.Ads;
using Android.Gms.Ads.Rewarded;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using CaldaTra.UI.Widgets.Complex;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common.Ads;
using CaldaTra.Engine;
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;
using CaldaTra.Extended.AdMob.Exceptions;

namespace CaldaTra.Extended.AdMob
{
    public class RewardedAdWrapper
    {
        /// <summary>
        /// Identifies the IAP rewarded placement both when fetching available rewards and when
        /// reporting view status.
        /// </summary>
        string iapRewardedAdId;
        RewardedAd mRewardedAd;
        /// <summary>
        /// Whether the device we're currently initialized on is a test device
        /// </summary>
        bool isTestDevice;
        bool rewardedAdIsLoading;

        string nativeAdPlacementId;
        string adPlacementFriendlyName;

        string appId;

        ISystemProvider systemProvider;

        /// <summary>
        /// Simple intialization log ref
        /// </summary>
        ILogSystem Log;

        IAnalyticsSystem analytics;

        IInAppPurchasing iapSystem;

        /// <summary>
        /// Filled by RequestAdWithReward for IAP placements, one entry per placement detail
        /// returned by the service.
        /// </summary>
        RewardedAdPossibleReward[] rewardsForLoadedAd;
        /// <summary>
        /// Set by ViewRewardedAd and read by the opened, started, rewarded and closed handlers to
        /// report its IAP reward id.
        /// </summary>
        RewardedAdPossibleReward currentWatchingReward;

        /// <summary>
        /// Each lock has one permit; the handlers call the fire helpers while holding
        /// adCallbackLock, so when both are held adCallbackLock is taken first.
        /// </summary>
        SemaphoreSlim functionLock;
        SemaphoreSlim adCallbackLock;
        SemaphoreSlim awaiterListLock;

        /// <summary>
        /// Pending waiters; each list is emptied whenever its fire helper runs, so an awaiter is
        /// completed at most once.
        /// </summary>
        List<RewardedAdLoadAwaiter> registeredLoadAwaiters;
        List<RewardedAdWatchAwaiter> registeredWatchAwaiters;

        public bool IsIAPRewarded { get; private set; }

        /// <summary>
        /// Resolves log, analytics and the cloud service's IAP system from the provider once, at
        /// construction, and keeps them for the callback handlers.
        /// </summary>
        public RewardedAdWrapper(string appId, string adPlacementFriendlyName, string nativeAdPlacementId, bool isIAPRewarded, string iapAdId, Android.Content.Context context, bool isTestDevice, ISystemProvider systemProvider)
        {
            IsIAPRewarded = isIAPRewarded;

            this.iapRewardedAdId = iapAdId;

            this.isTestDevice = isTestDevice;

            this.adPlacementFriendlyName = adPlacementFriendlyName;
            this.nativeAdPlacementId = nativeAdPlacementId;
            this.appId = appId;

            this.systemProvider = systemProvider;

            Log = systemProvider.GetSystem<ILogSystem>();
            analytics = systemProvider.GetSystem<IAnalyticsSystem>();
            iapSystem = systemProvider.GetSystem<ICloudServiceSystem>().InAppPurchasing;

            functionLock = new SemaphoreSlim(1);
            adCallbackLock = new SemaphoreSlim(1);
            awaiterListLock = new SemaphoreSlim(1);

            registeredLoadAwaiters = new List<RewardedAdLoadAwaiter>();
            registeredWatchAwaiters = new List<RewardedAdWatchAwaiter>();

            InitializeAds(context, appId);
        }

        /// <summary>
        /// Initialize our Admob system using a provided context (likely obtained in a PostInitialize step)
        /// </summary>
        /// <param name="context"></param>
        /// <param name="rewardedAdId"></param>
        void InitializeAds(Android.Content.Context context, string rewardedAdId)
        {
            AdRequest request = new AdRequest.Builder().Build();
        }

        /// <summary>
        /// View an existing rewarded ad
        /// </summary>
        /// <returns></returns>
        public async Task<RewardedAdViewResult> ViewRewardedAd(RewardedAdPossibleReward requestedReward)
        {
            await functionLock.WaitAsync();

            currentWatchingReward = requestedReward;

            functionLock.Release();

            return null;
        }

        /// <summary>
        /// Releases functionLock on each return path. A test device always gets an empty array, and
        /// so does an IAP placement whose reward fetch fails. For an IAP placement, each service
        /// detail becomes one RewardedAdPossibleReward; for other placements nothing is fetched and
        /// the stored field is returned as is.
        /// </summary>
        public async Task<RewardedAdPossibleReward[]> RequestAdWithReward()
        {
            await functionLock.WaitAsync();

            //Never return paired rewards when we're a test device
            if (isTestDevice)
            {
                functionLock.Release();
                return new RewardedAdPossibleReward[0];
            }

            if (IsIAPRewarded)
            {
                // functionLock stays held while this awaits, so concurrent request or view calls
                // on this wrapper wait for the service.
                CloudOperationResult<IAPRewardedAdPlacementDetails[]> iapStatus = await systemProvider.GetSystem<ICloudServiceSystem>().InAppPurchasing.GetAvailableRewards(appId, iapRewardedAdId);

                //Failed to get any rewards, no need to ad load
                if (!iapStatus.WasSuccess)
                {
                    functionLock.Release();
                    return new RewardedAdPossibleReward[0];
                }

                //Build out rewards available from IAPProvider, cast off Rewarded iaps
                rewardsForLoadedAd = new RewardedAdPossibleReward[iapStatus.Result.Length];
                int index = 0;
                foreach (IAPRewardedAdPlacementDetails placement in iapStatus.Result)
                {
                    rewardsForLoadedAd[index] = new RewardedAdPossibleReward(placement);
                    index++;
                }

                //If all of our rewards are zero count, then we're already done
                if (rewardsForLoadedAd.Length > 0 && rewardsForLoadedAd[0].IAPReward != null && rewardsForLoadedAd[0].IAPReward.PlacementViewsRemainingSinceRequest.HasValue && rewardsForLoadedAd[0].IAPReward.PlacementViewsRemainingSinceRequest.Value == 0)
                {
                    functionLock.Release();
                    return rewardsForLoadedAd;
                }
            }

            functionLock.Release();

            return rewardsForLoadedAd;
        }

        /// <summary>
        /// Register a load listener for our admob rewarded ad
        /// </summary>
        RewardedAdLoadAwaiter RequestAdLoadListener()
        {
            //We'll be modifying awaiter list so wait
            awaiterListLock.Wait();

            RewardedAdLoadAwaiter retWaiter = new RewardedAdLoadAwaiter();
            registeredLoadAwaiters.Add(retWaiter);

            awaiterListLock.Release();

            return retWaiter;
        }

        /// <summary>
        /// Like RequestAdLoadListener but for watch outcomes; the caller awaits the returned
        /// Awaiter until a rewarded or closed callback completes it.
        /// </summary>
        RewardedAdWatchAwaiter RequestAdWatchListener()
        {
            //We'll be modifying awaiter list so wait
            awaiterListLock.Wait();

            RewardedAdWatchAwaiter retWaiter = new RewardedAdWatchAwaiter();
            registeredWatchAwaiters.Add(retWaiter);

            awaiterListLock.Release();

            return retWaiter;
        }

        /// <summary>
        /// Completes every pending load awaiter with the same result, then empties the list,
        /// because completing an awaiter a second time would throw from SetResult.
        /// </summary>
        void FireAdLoadEvents(AwaitRewardedAdLoadResult result)
        {
            awaiterListLock.Wait();

            foreach (RewardedAdLoadAwaiter awaiter in registeredLoadAwaiters)
            {
                awaiter.Complete(result);
            }

            registeredLoadAwaiters.Clear();

            awaiterListLock.Release();
        }

        /// <summary>
        /// Same pattern for watch awaiters: all pending ones share one result and the list is
        /// cleared afterwards.
        /// </summary>
        void FireAdWatchedEvents(AwaitRewardedAdWatchResult result)
        {
            awaiterListLock.Wait();

            foreach (RewardedAdWatchAwaiter awaiter in registeredWatchAwaiters)
            {
                awaiter.Complete(result);
            }

            registeredWatchAwaiters.Clear();

            awaiterListLock.Release();
        }

        /// <summary>
        /// Gives every waiting load awaiter a success result.
        /// </summary>
        public void HandleRewardedVideoAdLoaded()
        {
            adCallbackLock.Wait();

            Log.LogVerboseSource("AdMob handling event RewardedAdLoaded", "AdManager");
            analytics.LogCustom(AdMobManagerSystem.AnalyticsKeyRewardedAdLoaded, null);
            FireAdLoadEvents(new AwaitRewardedAdLoadResult(true));

            adCallbackLock.Release();
        }

        /// <summary>
        /// Fails each pending load awaiter with the numeric SDK error code in its message; for
        /// example, 3 becomes "ErrorCode was: 3".
        /// </summary>
        public void HandleRewardedVideoAdFailedToLoad(int errorCode)
        {
            adCallbackLock.Wait();

            Log.LogVerboseSource("AdMob handling event RewardedAdFailedToLoad", "AdManager");
            analytics.LogCustom(AdMobManagerSystem.AnalyticsKeyRewardedAdFailedToLoad, null);
            FireAdLoadEvents(new AwaitRewardedAdLoadResult(false, "ErrorCode was: " + errorCode));

            adCallbackLock.Release();
        }

        /// <summary>
        /// Completes pending watch awaiters with a failure. When HandleRewarded already ran for
        /// this view, it emptied the list, so those awaiters keep their success result and this
        /// completes nothing.
        /// </summary>
        public void HandleRewardedVideoAdClosed()
        {
            adCallbackLock.Wait();

            Log.LogVerboseSource("AdMob handling event RewardedAdClosed", "AdManager");
            analytics.LogCustom(AdMobManagerSystem.AnalyticsKeyRewardedAdClosed, null);
            FireAdWatchedEvents(new AwaitRewardedAdWatchResult(false, "Ad was closed too early"));

            //If we're IAP rewarded and they skipped the ad without seeing it, let the backend know
            if (IsIAPRewarded)
            {
                // Closed (a skip) is reported on every close of an IAP placement, including one that
                // follows a reward.
                iapSystem.ReportRewardedAdStatus(iapRewardedAdId, currentWatchingReward.IAPReward.RewardId, IAPRewardedAdStatus.Closed);
            }

            adCallbackLock.Release();
        }

        /// <summary>
        /// Logs the reward type and amount, gives every pending watch awaiter a success result,
        /// then for IAP placements reports End for the watched reward.
        /// </summary>
        public void HandleRewarded(RewardedAdNativeReward reward)
        {
            adCallbackLock.Wait();

            Log.LogVerboseSource("AdMob handling event AdRewarded", "AdManager");
            analytics.LogCustom(AdMobManagerSystem.AnalyticsKeyRewardedAdRewarded, new Dictionary<string, object>
            {
                { "Type", reward.RewardType },
                { "Amount", reward.RewardAmount }
            });
            FireAdWatchedEvents(new AwaitRewardedAdWatchResult(true));

            //If we're IAP rewarded, let the backend know the reward was granted
            if (IsIAPRewarded)
            {
                iapSystem.ReportRewardedAdStatus(iapRewardedAdId, currentWatchingReward.IAPReward.RewardId, IAPRewardedAdStatus.End);
            }

            adCallbackLock.Release();
        }

        /// <summary>
        /// Only logs and records analytics; it completes no awaiters and reports no IAP status.
        /// </summary>
        public void HandleRewardedVideoAdLeftApplication()
        {
            adCallbackLock.Wait();

            Log.LogVerboseSource("AdMob handling event RewardedAdLeftApplication", "AdManager");
            analytics.LogCustom(AdMobManagerSystem.AnalyticsKeyRewardedAdLeftApplication, null);

            adCallbackLock.Release();
        }

        /// <summary>
        /// For IAP placements this needs currentWatchingReward to be set and to carry an IAPReward,
        /// since its RewardId is reported.
        /// </summary>
        public void HandleRewardedVideoAdOpened()
        {
            adCallbackLock.Wait();

            Log.LogVerboseSource("AdMob handling event RewardedAdOpened", "AdManager");
            analytics.LogCustom(AdMobManagerSystem.AnalyticsKeyRewardedAdOpened, null);

            //If we're IAP rewarded, let the backend know the ad is being viewed
            if (IsIAPRewarded)
            {
                iapSystem.ReportRewardedAdStatus(iapRewardedAdId, currentWatchingReward.IAPReward.RewardId, IAPRewardedAdStatus.Opened);
            }

            adCallbackLock.Release();
        }

        public void HandleRewardedVideoStarted()
        {
            adCallbackLock.Wait();

            Log.LogVerboseSource("AdMob handling event RewardedAdStarted", "AdManager");
            analytics.LogCustom(AdMobManagerSystem.AnalyticsKeyRewardedAdStarted, null);

            //If we're IAP rewarded, let the backend know the ad is being watched
            if (IsIAPRewarded)
            {
                iapSystem.ReportRewardedAdStatus(iapRewardedAdId, currentWatchingReward.IAPReward.RewardId, IAPRewardedAdStatus.Start);
            }

            adCallbackLock.Release();
        }

        public void HandleRewardedVideoAdCompleted()
        {
        }
    }
}
