// Stand-in for Android.Content.PM (Xamarin.Android): the package manager of the stand-in device.
// Normal permissions (internet, network state) are granted at install; dangerous ones (storage)
// once the app has requested them (grants kept in <root>/settings/permissions.xml). One installed
// app, a "share/mail recorder", answers SEND, SENDTO (mailto:) and VIEW intents, so the app's
// choosers have a target; what is sent to it is recorded by the device.
namespace Android.Content.PM
{
    public enum LaunchMode
    {
        SingleTask = 2,
    }

    public enum ScreenOrientation
    {
        SensorLandscape = 6,
    }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MatchAll = 0x00020000,
    }

    public class ActivityInfo : Java.Lang.Object
    {
        public string PackageName { get; }
        public string Name { get; }

        internal ActivityInfo(string packageName, string name)
        {
            PackageName = packageName;
            Name = name;
        }
    }

    /// <summary>An installed activity that can handle an intent.</summary>
    public class ResolveInfo : Java.Lang.Object
    {
        private readonly string label;

        internal ResolveInfo(ActivityInfo activityInfo, string label, int icon)
        {
            ActivityInfo = activityInfo;
            this.label = label;
            Icon = icon;
        }

        public ActivityInfo ActivityInfo { get; }

        public int Icon { get; }

        public string LoadLabel(PackageManager pm)
        {
            return label;
        }
    }

    /// <summary>An intent carrying the label and icon of the app it is meant for.</summary>
    public class LabeledIntent : Intent
    {
        internal string SourcePackage { get; }
        internal string Label { get; }
        internal int Icon { get; }

        public LabeledIntent(Intent origIntent, string sourcePackage, string nonLocalizedLabel, int icon) : base(origIntent)
        {
            SourcePackage = sourcePackage;
            Label = nonLocalizedLabel;
            Icon = icon;
        }
    }

    public class PackageManager : Java.Lang.Object
    {
        // Permissions Android grants at install time without asking the user.
        private static readonly HashSet<string> normalPermissions = new HashSet<string>
        {
            Android.Manifest.Permission.Internet,
            Android.Manifest.Permission.AccessNetworkState,
        };

        internal const string RecorderPackage = "org.standin.recorder";
        internal const string RecorderActivity = "org.standin.recorder.RecordingActivity";

        internal PackageManager()
        {
        }

        public Permission CheckPermission(string permName, string packageName)
        {
            return IsGranted(permName) ? Permission.Granted : Permission.Denied;
        }

        /// <summary>The installed activities matching the intent's action, data scheme and type.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            var found = new List<ResolveInfo>();
            if (RecorderHandles(intent))
            {
                found.Add(new ResolveInfo(new ActivityInfo(RecorderPackage, RecorderActivity), "Share recorder", 0x7f010000));
            }
            return found;
        }

        /// <summary>What the recorder app declares: SEND/SEND_MULTIPLE any type, SENDTO mailto:, VIEW http(s).</summary>
        internal static bool RecorderHandles(Intent intent)
        {
            string scheme = intent.Data == null ? null : intent.Data.ToString().Split(':')[0].ToLowerInvariant();
            switch (intent.Action)
            {
                case Intent.ActionSend:
                case Intent.ActionSendMultiple:
                    return intent.Data == null;
                case Intent.ActionSendto:
                    return scheme == "mailto";
                case Intent.ActionView:
                    return scheme == "http" || scheme == "https";
                default:
                    return false;
            }
        }

        internal static bool IsGranted(string permission)
        {
            if (normalPermissions.Contains(permission))
            {
                return true;
            }
            return Grants.GetString(permission, null) == "granted";
        }

        internal static void Grant(IEnumerable<string> permissions)
        {
            var edit = Grants.Edit();
            foreach (string permission in permissions)
            {
                edit.PutString(permission, "granted");
            }
            edit.Commit();
        }

        private static ISharedPreferences Grants
        {
            get { return AndroidStandIn.SharedPreferencesFile.Get(AndroidStandIn.Device.SettingsFolder, "permissions"); }
        }
    }
}

namespace Android
{
    /// <summary>Stand-in for Android.Manifest: the permission names the app asks for.</summary>
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string Internet = "android.permission.INTERNET";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}
