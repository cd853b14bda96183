using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Java.Lang;
using Microsoft.Xna.Framework;
using CaldaTra.AndroidImplementation;
using CaldaTra.Engine;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Exception = System.Exception;

namespace PocketGameDeveloper
{

    /// <summary>
    /// SingleTask with AlwaysRetainTaskState keeps a single instance, so a relaunch resumes it
    /// instead of recreating the game. The listed ConfigChanges stop the activity from being
    /// recreated on rotation, keyboard, size or UI-mode changes, which would rebuild Game1.
    /// </summary>
    [Activity(Label = "@string/app_name", MainLauncher = true, Icon = "@mipmap/ic_launcher", RoundIcon = "@mipmap/ic_launcher_round", AlwaysRetainTaskState = true, LaunchMode = LaunchMode.SingleTask, ScreenOrientation = ScreenOrientation.SensorLandscape, Theme = "@style/MainTheme", ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.Keyboard | ConfigChanges.SmallestScreenSize | ConfigChanges.ScreenLayout | ConfigChanges.UiMode)]
    public class Activity1 : AndroidGameActivity, IAndroidActivityCallbacks, IAppLifecycleEvents
    {
        //needed for OnResume logic so we can prevent force showing the status and navigation bar when app comes from the ondavebundle coming back from logo
        //otherwise the status and navigation bar will show/hide continuously
        private bool onCreateCalledBeforeResume;
        

        //for unhandled exceptions
        Java.Lang.Thread.IUncaughtExceptionHandler oldExceptionHandler;
        UncaughtExceptionHandler uncaughtHandler;

        public event EventHandler<OnActivityResultEventArgs> OnActivityResultReceived;
        public event EventHandler OnAppPause;
        public event EventHandler OnAppResume;

        private Game1 g;

        /// <summary>
        /// Wraps the previous default uncaught-exception handler; it must derive from
        /// Java.Lang.Object so the Java runtime can call it.
        /// </summary>
        public class UncaughtExceptionHandler : Java.Lang.Object, Java.Lang.Thread.IUncaughtExceptionHandler
        {
            // Store the reference to the system's exception handler.
            private Java.Lang.Thread.IUncaughtExceptionHandler oldHandler;

            public UncaughtExceptionHandler(Java.Lang.Thread.IUncaughtExceptionHandler oldHandler)
            {
                this.oldHandler = oldHandler;
            }

            public void UncaughtException(Java.Lang.Thread t, Java.Lang.Throwable e)
            {
                // Chains to the handler that was the default before OnCreate replaced it, passing
                // the throwable through ParseFromSystemExceptionCaused so the crash still reaches
                // the previous handler and ends the process as before.
                oldHandler.UncaughtException(t, CaldaTra.Extended.FirebaseCrashlytics.Android.FirebaseCrashlyticsSystem.ParseFromSystemExceptionCaused(e));
            }
        }

        public class CalamitousException : Java.Lang.Throwable
        {
            public CalamitousException(string msg) : base(msg)
            {
            }
        }

        protected override void AttachBaseContext(Android.Content.Context @base)
        {
            base.AttachBaseContext(@base);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Set right after base.OnCreate so the OnResume that follows knows this is the first
            // resume.
            onCreateCalledBeforeResume = true;

            //enable android unhandled exception interception (try/catch for Java specific only, Lacks general)
            //https://stackoverflow.com/questions/2933514/uncaught-exc-handler-for-java-android

            //store system handler for later chaining
            oldExceptionHandler = Java.Lang.Thread.DefaultUncaughtExceptionHandler;

            //wrap in our own object for our static environment field
            uncaughtHandler = new UncaughtExceptionHandler(oldExceptionHandler);

            //set our new wrapped handler
            Java.Lang.Thread.DefaultUncaughtExceptionHandler = uncaughtHandler;

            // The callback turns Crashlytics and Analytics collection on from the app side, before
            // the game can log anything, so collection settings are in place before the first log
            // line.
            CaldaTra.Engine.Systems.IAnalyticsSystem firebaseCrashlytics = new CaldaTra.Extended.FirebaseCrashlytics.Android.FirebaseCrashlyticsSystem(this, () =>
            {
                //handle initializing crash and analytics here in addition to engine managed pieces, because the setting here should be actual from the app's side, not game side
                //so for example if data collection is set to close then no data is collected, because we setting before anything could accidentally log it (other than initialization)
                Firebase.Crashlytics.FirebaseCrashlytics.Instance.SetCrashlyticsCollectionEnabled(true);
                Firebase.Analytics.FirebaseAnalytics.GetInstance(this).SetAnalyticsCollectionEnabled(true);
            });


            //mono
            AppDomain curAppDomain = AppDomain.CurrentDomain;
            // Mono-side exceptions do not pass through the Java default handler, so they are
            // hooked separately here.
            curAppDomain.UnhandledException += CurAppDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            try
            {
                //if user has a notch or something, this requests the window fills it, because we want it to all be for the game
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.P)
                    this.Window.Attributes.LayoutInDisplayCutoutMode = LayoutInDisplayCutoutMode.ShortEdges;                    

                //keep the bars gone for immersive experience
                SetImmersive();

                //request permissions
                CheckAppPermissions();

                //ADMOB ids
                string appId = "YOUR_ADMOB_APP_ID";
                //REAL ADMOB interstitial
                string interstitialId = "YOUR_ADMOB_INTERSTITIAL_ID";

                //REAL ADMOB REWARDED
                string rewardedId = "YOUR_ADMOB_REWARDED_ID";

                //test ids
                string testinterstitialId = "YOUR_ADMOB_TEST_INTERSTITIAL_ID";


                CaldaTra.Extended.AdMob.AdMobManagerSystem adMob = new CaldaTra.Extended.AdMob.AdMobManagerSystem(this, appId);

                //add services to the services injector

                //start up the core game
                g = new Game1(new AndroidFileSystemAccessor(this, this), firebaseCrashlytics, new CaldaTra.Engine.Systems.UserSettingsDictionarySystem(), 
                    new CaldaTra.Extended.Playfab.PlayfabCloudServiceSystem("YOUR_PLAYFAB_TITLE_ID", CaldaTra.Extended.Playfab.PlayfabAuthentication.AuthPlatform.LoginWithGooglePlayGamesServices, 
                    new Dictionary<CaldaTra.Extended.Cloud.Common.NativeAuthPlatforms, CaldaTra.Extended.Cloud.Common.INativePlatformAuthenticationBase>()
                    {
                        [CaldaTra.Extended.Cloud.Common.NativeAuthPlatforms.GooglePlayServices] = new CaldaTra.Extended.Cloud.Android.AndroidNativePlatformCloudAuthenticationSystem(this, this)
                    }, new CaldaTra.Extended.Cloud.Common.NativeIAP.NativeIAPBillingManager(CaldaTra.Extended.Cloud.Common.NativeIAP.NativeIAPPlatforms.GooglePlayServices, 
                    new Dictionary<CaldaTra.Extended.Cloud.Common.NativeIAP.NativeIAPPlatforms, CaldaTra.Extended.Cloud.Common.NativeIAP.INativeIAPBillingClient>()
                    {
                       //this is real deal
                       [CaldaTra.Extended.Cloud.Common.NativeIAP.NativeIAPPlatforms.GooglePlayServices] = new CaldaTra.Extended.GoogleIAP.Android.NativeGoogleBillingClient(new List<string>
                       {
                           //pass in the products that are purchasable
                           "gps_gembundle_20",
                           "gps_gembundle_100",
                       }, this)

                    }), this), adMob, new CaldaTra.AndroidImplementation.AndroidScreenKeyboardSystem(), new CaldaTra.Engine.Systems.StubbedProfilerControlSystem(), new ILogWriter[]
                        {
                            new AndroidLogWriter(),
                        }, ProtoBuf.Meta.RuntimeTypeModel.Default);


                //dereference the View window for the game for usage
                //when the services get setup after the run, the game's load happens
                //and after that the event happens, so this must be after service set
                SetContentView((View)g.Services.GetService(typeof(View)));
                // SetContentView must come first: the View service is fetched from g.Services
                // before Run, and the game's load and later events follow Run.
                g.Run();

                // Logged after Run, so the game exists and TryLogLifecycleChange passes the event
                // on.
                TryLogLifecycleChange(nameof(OnCreate));
            }
            catch (Exception exc)
            {
                // Rethrown with throw; so the original stack trace is kept, and the failure
                // reaches the handlers hooked above.
                throw;
            }
        }

        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            Firebase.Crashlytics.FirebaseCrashlytics.Instance.Log("Android unhandled");
            Firebase.Crashlytics.FirebaseCrashlytics.Instance.RecordException(CaldaTra.Extended.FirebaseCrashlytics.Android.FirebaseCrashlyticsSystem.ConvertToThrowable(e.Exception));
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
        }

        private void CurAppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Firebase.Crashlytics.FirebaseCrashlytics.Instance.Log("AppDomain unhandled");
            // ExceptionObject may not be a System.Exception; the as cast then passes null to
            // ConvertToThrowable.
            Firebase.Crashlytics.FirebaseCrashlytics.Instance.RecordException(CaldaTra.Extended.FirebaseCrashlytics.Android.FirebaseCrashlyticsSystem.ConvertToThrowable(e.ExceptionObject as Exception));
        }

        private void CheckAppPermissions()
        {
            // Runtime permission requests exist only from API 23; on older versions install-time
            // grants apply, so nothing is requested.
            if((int)Android.OS.Build.VERSION.SdkInt < 23)
            {
                return;
            } else
            {
                // Requests both permissions together if either one is missing; 1 is the request
                // code the system returns with the result.
                if (PackageManager.CheckPermission(Android.Manifest.Permission.AccessNetworkState, PackageName)
                != Permission.Granted
                || 
                PackageManager.CheckPermission(Android.Manifest.Permission.Internet, PackageName)
                != Permission.Granted)
                {
                    string[] permissions = { Android.Manifest.Permission.AccessNetworkState, Android.Manifest.Permission.Internet };
                    RequestPermissions(permissions, 1);

                    return;
                }
            }
        }

        private void TryLogLifecycleChange(string lifecycleChange)
        {
            // g is null until OnCreate builds the game and stays null if construction throws;
            // lifecycle events before then are dropped, not logged.
            if (g != null)
            {
                g.LogLifecycleChange(lifecycleChange);
            }
        }

        protected override void OnPause()
        {
            TryLogLifecycleChange(nameof(OnPause));

            // Pause listeners are raised before base.OnPause so the game sees the pause while the
            // activity is still in its pre-pause state.
            OnAppPause?.Invoke(this, null);

            base.OnPause();
        }

        protected override void OnStop()
        {
            TryLogLifecycleChange(nameof(OnStop));
            base.OnStop();
        }

        protected override void OnStart()
        {
            TryLogLifecycleChange(nameof(OnStart));
            base.OnStart();
        }

        protected override void OnRestart()
        {
            TryLogLifecycleChange(nameof(OnRestart));

            base.OnRestart();
        }

        protected override void OnResume()
        {
            TryLogLifecycleChange(nameof(OnResume));

            //only call it if its not the first time.. need this, when going back from logo, some insets were still saved? so it didnt keep hiding
            if (!onCreateCalledBeforeResume)
            {
                // Skipped on the first resume after OnCreate, because OnCreate already applied the
                // immersive flags; reapplying them here at that point made the bars flicker
                // between shown and hidden.
                SetImmersive();
            }

            // Cleared on every resume, so only the first resume after a fresh OnCreate skips
            // SetImmersive; every later resume reapplies it.
            onCreateCalledBeforeResume = false;

            // Resume listeners are raised after the immersive flags are set and before
            // base.OnResume.
            OnAppResume?.Invoke(this, null);

            base.OnResume();
        }

        protected override void OnDestroy()
        {
            TryLogLifecycleChange(nameof(OnDestroy));
            AppDomain.CurrentDomain.UnhandledException -= CurAppDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException -= TaskScheduler_UnobservedTaskException;
            base.OnDestroy();
        }

        private void SetImmersive()
        {
            try
            {
                //this enables the navigation and status bar hiding, for immersive experience
                if ((int)Android.OS.Build.VERSION.SdkInt >= 19)
                {
                // The flags are cast to StatusBarVisibility because the SystemUiVisibility
                // property takes that type. ImmersiveSticky lets a swipe show the bars briefly
                // before they hide again.
                this.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LayoutStable
                | SystemUiFlags.LayoutHideNavigation
                | SystemUiFlags.LayoutFullscreen
                | SystemUiFlags.HideNavigation
                | SystemUiFlags.Fullscreen
                | SystemUiFlags.ImmersiveSticky);
                }
            }
            catch (Exception exc)
            {
                //non-immersive experience in this time, because these were user controller, cant control for it really if user has funky settings for musi comm?
                Firebase.Crashlytics.FirebaseCrashlytics.Instance.RecordException(CaldaTra.Extended.FirebaseCrashlytics.Android.FirebaseCrashlyticsSystem.ConvertToThrowable(exc));
            }
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            // Regaining focus, for example after a dialog or the shade closes, can bring the bars
            // back, so immersive mode is applied again each time focus changes.
            base.OnWindowFocusChanged(hasFocus);
            //for the status bar and nav bar
            SetImmersive();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Android.Content.Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                // A listener that throws is recorded to Crashlytics instead of crashing the
                // activity; base.OnActivityResult has already run by then.
                OnActivityResultReceived?.Invoke(this, new OnActivityResultEventArgs(requestCode, resultCode, data));
            }
            catch (Exception exc)
            {
                Firebase.Crashlytics.FirebaseCrashlytics.Instance.RecordException(CaldaTra.Extended.FirebaseCrashlytics.Android.FirebaseCrashlyticsSystem.ConvertToThrowable(exc));
            }
        }

        protected override void OnNewIntent(Android.Content.Intent intent)
        {
            base.OnNewIntent(intent);
        }
    }
}
