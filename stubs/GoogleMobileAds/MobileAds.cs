// Stand-in for Google Mobile Ads / AdMob (Android.Gms.Ads, Android.Gms.Ads.Rewarded): a plain ad
// service with the members the app calls (CaldaTraExtendedAdMob: AdMobManagerSystem,
// RewardedAdWrapper, RewardedAdListener). No network: initialising only notes the context, and
// the app builds ad requests and listeners but loads and shows no ad through this API.
using Android.Content;

namespace Android.Gms.Ads
{
    /// <summary>The ad service the app starts once per process.</summary>
    public static class MobileAds
    {
        private static readonly object gate = new object();
        private static Context initializedWith;

        /// <summary>Starts the ad service for this app; later calls keep the first context.</summary>
        public static void Initialize(Context context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            lock (gate)
            {
                if (initializedWith == null)
                {
                    initializedWith = context;
                    Console.WriteLine("MobileAds: initialized (local stand-in, no network)");
                }
            }
        }
    }

    /// <summary>A request for an ad; the local service needs nothing in it.</summary>
    public class AdRequest
    {
        private AdRequest()
        {
        }

        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    /// <summary>Base class for an app's ad event listener; the app adds its own handlers.</summary>
    public class AdListener : Java.Lang.Object
    {
    }
}

namespace Android.Gms.Ads.Rewarded
{
    /// <summary>A loaded rewarded ad.</summary>
    public class RewardedAd : Java.Lang.Object
    {
        private RewardedAd()
        {
        }
    }

    /// <summary>The reward a watched rewarded ad grants.</summary>
    public interface IRewardItem
    {
        string Type { get; }

        int Amount { get; }
    }

    /// <summary>The events of a rewarded video ad, raised on the listener the app hands to the ad.</summary>
    public interface IRewardedVideoAdListener
    {
        void OnRewarded(IRewardItem reward);

        void OnRewardedVideoAdClosed();

        void OnRewardedVideoAdFailedToLoad(int errorCode);

        void OnRewardedVideoAdLeftApplication();

        void OnRewardedVideoAdLoaded();

        void OnRewardedVideoAdOpened();

        void OnRewardedVideoCompleted();

        void OnRewardedVideoStarted();
    }
}
