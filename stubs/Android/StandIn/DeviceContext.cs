// Stand-in machinery for the Android device (not an Android API): the application context every
// activity is attached to, the answers started activities give, and the host that drives an
// activity's lifecycle the way Android does (used by the program's start).
namespace AndroidStandIn
{
    /// <summary>The device's application context.</summary>
    internal class DeviceContext : global::Android.Content.Context
    {
        internal static readonly DeviceContext Instance = new DeviceContext();

        private readonly global::Android.Content.PM.PackageManager packageManager = new global::Android.Content.PM.PackageManager();
        private readonly global::Android.Content.ContentResolver contentResolver = new global::Android.Content.ContentResolver();

        private DeviceContext()
        {
        }

        public override global::Android.Content.PM.PackageManager PackageManager
        {
            get { return packageManager; }
        }

        /// <summary>The app's package name (the FileProvider authority is this plus ".fileprovider").</summary>
        public override string PackageName
        {
            get { return "com.pocketgamedev"; }
        }

        public override global::Android.Content.ContentResolver ContentResolver
        {
            get { return contentResolver; }
        }

        public override global::Android.Content.Context ApplicationContext
        {
            get { return this; }
        }

        public override global::Android.Content.ISharedPreferences GetSharedPreferences(string name, global::Android.Content.FileCreationMode mode)
        {
            return SharedPreferencesFile.Get(name);
        }

        public override void StartActivity(global::Android.Content.Intent intent)
        {
            Device.RecordIntent(intent, null);
        }
    }

    /// <summary>What the activity an intent starts hands back.</summary>
    internal static class ActivityAnswers
    {
        internal static (global::Android.App.Result, global::Android.Content.Intent) Answer(global::Android.Content.Intent intent)
        {
            global::Android.Content.Intent target = intent.Effective;
            if (target.Action == global::Android.Content.Intent.ActionCreateDocument)
            {
                return AnswerCreateDocument();
            }
            if (target.Action == global::Android.Content.Intent.ActionOpenDocument)
            {
                return AnswerOpenDocument();
            }
            if (target.Action == global::Android.Content.Intent.ActionOpenDocumentTree)
            {
                return AnswerOpenDocumentTree();
            }
            var answer = Device.GetActivityAnswer(target.Action);
            if (answer != null)
            {
                return answer(target);
            }
            return (global::Android.App.Result.Canceled, null);
        }

        /// <summary>The user opens the file the picker-file setting names; a missing file cancels.</summary>
        private static (global::Android.App.Result, global::Android.Content.Intent) AnswerOpenDocument()
        {
            string picked = Device.PickerFile;
            if (string.IsNullOrEmpty(picked) || !File.Exists(picked))
            {
                return (global::Android.App.Result.Canceled, null);
            }
            var data = new global::Android.Content.Intent(null, global::Android.Net.Uri.FromFile(new global::Java.IO.File(Path.GetFullPath(picked))));
            return (global::Android.App.Result.Ok, data);
        }

        /// <summary>The user picks the folder the picker-file setting names; it is created if missing.</summary>
        private static (global::Android.App.Result, global::Android.Content.Intent) AnswerOpenDocumentTree()
        {
            string picked = Device.PickerFile;
            if (string.IsNullOrEmpty(picked) || File.Exists(picked))
            {
                return (global::Android.App.Result.Canceled, null);
            }
            string fullPath = Path.GetFullPath(picked);
            Directory.CreateDirectory(fullPath);
            var data = new global::Android.Content.Intent(null, global::Android.Net.Uri.FromFile(new global::Java.IO.File(fullPath)));
            return (global::Android.App.Result.Ok, data);
        }

        /// <summary>The user saves under the picker-file setting; the document is created empty.</summary>
        private static (global::Android.App.Result, global::Android.Content.Intent) AnswerCreateDocument()
        {
            string picked = Device.PickerFile;
            if (string.IsNullOrEmpty(picked))
            {
                return (global::Android.App.Result.Canceled, null);
            }
            string fullPath = Path.GetFullPath(picked);
            string folder = Path.GetDirectoryName(fullPath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            if (!File.Exists(fullPath))
            {
                File.WriteAllBytes(fullPath, Array.Empty<byte>());
            }
            var data = new global::Android.Content.Intent(null, global::Android.Net.Uri.FromFile(new global::Java.IO.File(fullPath)));
            return (global::Android.App.Result.Ok, data);
        }
    }

    /// <summary>
    /// Drives an activity through its lifecycle as Android's activity manager does. The start calls
    /// Attach, Create, Start, Resume when the app opens and Pause, Stop, Destroy when it closes.
    /// </summary>
    public static class ActivityHost
    {
        /// <summary>
        /// Attaches the device's application context as the activity's base context. As Android maps
        /// the local application-data folder to the app's own files folder, .NET's (XDG_DATA_HOME on
        /// Linux) becomes the device's files folder, before the app reads it.
        /// </summary>
        public static void Attach(global::Android.App.Activity activity)
        {
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", Device.FilesFolder);
            activity.AttachBaseContextFromHost(DeviceContext.Instance);
        }

        public static void Create(global::Android.App.Activity activity, global::Android.OS.Bundle savedInstanceState = null)
        {
            activity.HostCreate(savedInstanceState);
        }

        public static void Start(global::Android.App.Activity activity)
        {
            activity.HostStart();
        }

        public static void Restart(global::Android.App.Activity activity)
        {
            activity.HostRestart();
        }

        public static void Resume(global::Android.App.Activity activity)
        {
            activity.HostResume();
        }

        public static void Pause(global::Android.App.Activity activity)
        {
            activity.HostPause();
        }

        public static void Stop(global::Android.App.Activity activity)
        {
            activity.HostStop();
        }

        public static void Destroy(global::Android.App.Activity activity)
        {
            activity.HostDestroy();
        }

        public static void WindowFocusChanged(global::Android.App.Activity activity, bool hasFocus)
        {
            activity.OnWindowFocusChanged(hasFocus);
        }

        public static void NewIntent(global::Android.App.Activity activity, global::Android.Content.Intent intent)
        {
            activity.HostNewIntent(intent);
        }

        /// <summary>The state the host last moved the activity to ("created", "resumed", ...).</summary>
        public static string StateOf(global::Android.App.Activity activity)
        {
            return activity.State;
        }
    }
}
