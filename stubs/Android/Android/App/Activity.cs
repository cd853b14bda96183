// Stand-in for Android.App.Activity, Result and ActivityAttribute (Xamarin.Android). Plain: the
// lifecycle methods are virtual and are called by the host (AndroidStandIn.ActivityHost, used by
// the program's start). Intents started here are recorded by the device; a started activity's
// answer comes back through OnActivityResult: the create-document picker answers with the file
// the ANDROID_STANDIN_PICKER_FILE setting names (created empty, as the document provider does) or
// cancels; the open-document picker answers with that file when it exists and the folder picker
// with that path as a folder; actions another stand-in registered answers (AndroidStandIn.Device.SetActivityAnswer)
// answer as it says; anything else comes back cancelled. Permission requests are granted.
using Android.Content;
using Android.OS;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    /// <summary>Describes the activity to the Android build; read by nothing on this machine.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public bool AlwaysRetainTaskState { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : ContextWrapper
    {
        private Android.Views.Window window;
        private int uiThreadId = -1;

        public Activity()
        {
        }

        /// <summary>The window the activity draws in.</summary>
        public Android.Views.Window Window
        {
            get
            {
                if (window == null)
                {
                    window = new Android.Views.Window();
                }
                return window;
            }
        }

        internal Android.Views.View ContentView { get; private set; }

        /// <summary>The activity's state as the host last moved it (for the host and tests).</summary>
        internal string State { get; private set; } = "initialized";

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            uiThreadId = System.Environment.CurrentManagedThreadId;
            State = "created";
        }

        protected virtual void OnStart()
        {
            State = "started";
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
            State = "resumed";
        }

        protected virtual void OnPause()
        {
            State = "paused";
        }

        protected virtual void OnStop()
        {
            State = "stopped";
        }

        protected virtual void OnDestroy()
        {
            State = "destroyed";
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        public virtual void OnWindowFocusChanged(bool hasFocus)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        /// <summary>On a phone this hands the view to the window; on this machine the game draws its own window.</summary>
        public void SetContentView(Android.Views.View view)
        {
            ContentView = view;
            if (view == null)
            {
                Android.Util.Log.Write("Activity", "SetContentView: no view (the desktop game window draws itself)");
            }
        }

        /// <summary>Runs the action now; the thread the host created the activity on counts as the UI thread.</summary>
        public void RunOnUiThread(Action action)
        {
            if (uiThreadId != -1 && uiThreadId != System.Environment.CurrentManagedThreadId)
            {
                Android.Util.Log.Write("Activity", "RunOnUiThread called off the UI thread; running on the caller's thread");
            }
            action();
        }

        /// <summary>The user is asked and grants every permission requested.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Android.Content.PM.PackageManager.Grant(permissions);
            Android.Util.Log.Write("PermissionController", "request " + requestCode + ": granted " + string.Join(", ", permissions));
        }

        public override void StartActivity(Intent intent)
        {
            AndroidStandIn.Device.RecordIntent(intent, null);
        }

        /// <summary>Records the intent, then delivers the started activity's answer to OnActivityResult.</summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            AndroidStandIn.Device.RecordIntent(intent, requestCode);
            (Result result, Intent data) = AndroidStandIn.ActivityAnswers.Answer(intent);
            Android.Util.Log.Write("ActivityManager", "result for request " + requestCode + ": " + result + (data == null ? "" : " " + data));
            OnActivityResult(requestCode, result, data);
        }

        // Entry points for the host; Android calls the protected methods the same way.
        internal void HostCreate(Bundle bundle) => OnCreate(bundle);
        internal void HostStart() => OnStart();
        internal void HostRestart() => OnRestart();
        internal void HostResume() => OnResume();
        internal void HostPause() => OnPause();
        internal void HostStop() => OnStop();
        internal void HostDestroy() => OnDestroy();
        internal void HostNewIntent(Intent intent) => OnNewIntent(intent);
    }

    /// <summary>The application object; its Context is the device's application context.</summary>
    public class Application : ContextWrapper
    {
        private Application()
        {
        }

        public static Context Context
        {
            get { return AndroidStandIn.DeviceContext.Instance; }
        }
    }
}
