/*
 * Manages named rewarded ad placements for the engine's system provider. The constructor stores
 * the Android context and app id and starts the mobile ads SDK. PostInitialize then pulls logging,
 * analytics and test-device status from the provider, after which callers register placements by
 * name and request or view them by that name. Each registered name maps to one RewardedAdWrapper,
 * which does the per-placement work. A single semaphore guards the name map and serializes every
 * register, request and view call across all placements, and is held for the whole awaited wrapper
 * call. PostInitialize must run before RegisterRewardedAd, because each new wrapper resolves its
 * systems through the stored provider.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Ads;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Extended.Cloud.Common.Ads;
using CaldaTra.Platform;

namespace CaldaTra.Extended.AdMob
{
    public class AdMobManagerSystem : IAdManagerSystem
    {
        /// <summary>
        /// Sample unit ids; when IsTestDevice is true, RegisterRewardedAd puts
        /// RewardedVideoTestAdId in place of the caller's placement id.
        /// </summary>
        public const string InterstitialTestAdId = "ca-app-pub-3940256099942544/1033173712";
        public const string InterstitialVideoTestAdId = "ca-app-pub-3940256099942544/8691691433";
        public const string RewardedVideoTestAdId = "ca-app-pub-3940256099942544/5224354917";

        /// <summary>
        /// Event names passed to the analytics system's LogCustom; the rewarded keys are logged by
        /// RewardedAdWrapper's callback handlers.
        /// </summary>
        public const string AnalyticsKeyAdClosed = "AdMobAdClosed";
        public const string AnalyticsKeyAdClicked = "AdMobAdClicked";
        public const string AnalyticsKeyAdFailedToLoad = "AdMobAdFailedToLoad";
        public const string AnalyticsKeyAdImpression = "AdMobAdImpression";
        public const string AnalyticsKeyAdLeftApplication = "AdMobAdLeftApplication";
        public const string AnalyticsKeyAdLoaded = "AdMobAdLoaded";
        public const string AnalyticsKeyAdOpened = "AdMobAdOpened";
        public const string AnalyticsKeyRewardedAdClosed = "AdMobRewardedAdClosed";
        public const string AnalyticsKeyRewardedAdClicked = "AdMobRewardedAdClicked";
        public const string AnalyticsKeyRewardedAdFailedToLoad = "AdMobRewardedAdFailedToLoad";
        public const string AnalyticsKeyRewardedAdRewarded = "AdMobRewardedAdRewarded";
        public const string AnalyticsKeyRewardedAdLeftApplication = "AdMobRewardedAdLeftApplication";
        public const string AnalyticsKeyRewardedAdLoaded = "AdMobRewardedAdLoaded";
        public const string AnalyticsKeyRewardedAdOpened = "AdMobRewardedAdOpened";
        public const string AnalyticsKeyRewardedAdStarted = "AdMobRewardedAdStarted";

        /// <summary>
        /// Used to start the SDK and handed to each new wrapper.
        /// </summary>
        Android.Content.Context context;
        string admobAppId;
        /// <summary>
        /// Null until PostInitialize assigns it; the ?. calls in RegisterRewardedAd skip logging in
        /// that case.
        /// </summary>
        ILogSystem Log;
        IAnalyticsSystem analytics;
        ISystemProvider systemProvider;

        /// <summary>
        /// One permit, shared by registration, request and view, so only one of those runs at a
        /// time across all placements.
        /// </summary>
        SemaphoreSlim rewardedAdLock;
        /// <summary>
        /// Keyed by the caller's friendly name, not the placement id; a second registration under
        /// the same name is refused.
        /// </summary>
        Dictionary<string, RewardedAdWrapper> registeredRewardedAds;

        public event EventHandler OnAdClosed;

        public event EventHandler OnAdClicked;

        public event EventHandler OnAdFailedToLoad;

        public event EventHandler OnAdImpression;

        public event EventHandler OnAdLeftApplication;

        public event EventHandler OnAdLoaded;

        public event EventHandler OnAdOpened;

        /// <summary>
        /// Is our ad manager a test device (always display ads / dont send analytics)
        /// </summary>
        public bool IsTestDevice { get; private set; }

        /// <summary>
        /// Sets up the name map and its lock, then starts the SDK through InitializeAdSystem.
        /// </summary>
        public AdMobManagerSystem(Android.Content.Context context, string admobAppId)
        {
            this.context = context;

            this.admobAppId = admobAppId;

            registeredRewardedAds = new Dictionary<string, RewardedAdWrapper>();
            rewardedAdLock = new SemaphoreSlim(1);

            InitializeAdSystem();
        }

        public void Initialize(ISystemProvider provider)
        {
        }

        /// <summary>
        /// Stores the provider for wrappers created later and resolves log and analytics; once
        /// IsTestDevice is read from the file system accessor, registrations switch to the test
        /// rewarded id.
        /// </summary>
        public void PostInitialize(ISystemProvider provider)
        {
            systemProvider = provider;

            Log = provider.GetSystem<ILogSystem>();
            analytics = provider.GetSystem<IAnalyticsSystem>();

            IFileSystemAccessor fileSystem = provider.GetSystem<IFileSystemAccessor>();

            IsTestDevice = fileSystem.IsTestDevice();
        }

        /// <summary>
        /// Skips SDK startup when IsTestDevice is set; otherwise initializes MobileAds with the
        /// stored context.
        /// </summary>
        private void InitializeAdSystem()
        {
            if (IsTestDevice)
            {
                return;
            }

            MobileAds.Initialize(context);
        }

        /// <summary>
        /// Blocks synchronously on the shared lock, unlike the async request and view methods. On a
        /// test device the id is swapped before the duplicate check, so the duplicate warning shows
        /// the test id. An existing name is left untouched and the call returns after a warning.
        /// The lock is released by hand on that path and by the finally block on the creation path,
        /// so a throwing wrapper constructor still frees it.
        /// </summary>
        public void RegisterRewardedAd(string adPlacementId, string nameToRegister, bool isIAPRewarded, string iapRewardedAdId)
        {
            rewardedAdLock.Wait();

            //If we're a test device we always want to render test ads
            if (IsTestDevice)
            {
                Log?.LogCriticalSource("We're a test device so registering test rewarded ad for name " + nameToRegister + " instead of " + adPlacementId, "AdManager");

                adPlacementId = AdMobManagerSystem.RewardedVideoTestAdId;
            }

            if (registeredRewardedAds.TryGetValue(nameToRegister, out RewardedAdWrapper ad))
            {
                Log?.LogWarningSource("Can't register rewarded ad {0} - {1} we already have a registered ad placement for that", "AdManager", new object[] { nameToRegister, adPlacementId });
                rewardedAdLock.Release();
                return;
            }
            try
            {
                ad = new RewardedAdWrapper(admobAppId, nameToRegister, adPlacementId, isIAPRewarded, iapRewardedAdId, context, IsTestDevice, systemProvider);
                registeredRewardedAds[nameToRegister] = ad;
            }
            finally
            {
                rewardedAdLock.Release();
            }
        }

        /// <summary>
        /// Looks up the wrapper by name under the shared lock and awaits its ViewRewardedAd while
        /// still holding it, so a view or request on any placement waits until this one finishes.
        /// An unknown name releases the lock and throws NotSupportedException.
        /// </summary>
        public async Task<RewardedAdViewResult> ViewRewardedAd(string adName, RewardedAdPossibleReward requestedReward)
        {
            await rewardedAdLock.WaitAsync();

            if (!registeredRewardedAds.TryGetValue(adName, out RewardedAdWrapper ad))
            {
                rewardedAdLock.Release();
                throw new NotSupportedException("Can't show an unregistered ad with name " + adName);
            }

            RewardedAdViewResult result;
            try
            {
                result = await ad.ViewRewardedAd(requestedReward);
            }
            finally
            {
                rewardedAdLock.Release();
            }

            return result;
        }

        /// <summary>
        /// Same locking and lookup as ViewRewardedAd, but returns the rewards the wrapper offers
        /// for the placement; on a test device the wrapper answers with an empty array.
        /// </summary>
        public async Task<RewardedAdPossibleReward[]> RequestAdWithReward(string adName)
        {
            await rewardedAdLock.WaitAsync();

            if (!registeredRewardedAds.TryGetValue(adName, out RewardedAdWrapper ad))
            {
                rewardedAdLock.Release();
                throw new NotSupportedException("Can't show an unregistered ad with name " + adName);
            }

            RewardedAdPossibleReward[] result;
            try
            {
                result = await ad.RequestAdWithReward();
            }
            finally
            {
                rewardedAdLock.Release();
            }

            return result;
        }

    }
}
