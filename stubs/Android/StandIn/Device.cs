// Stand-in machinery for the Android device (not an Android API): the settings that play the
// user and the device, the folder everything is kept in, and the record of intents sent.
// Settings come from environment variables and may be set in code (tests) before use:
//   ANDROID_STANDIN_ROOT           folder holding external storage, the app's files folder, shared
//                                  preferences, the intent log
//                                  (default: <LocalApplicationData or temp>/android-standin)
//   ANDROID_STANDIN_PICKER_FILE    file (or, for the folder picker, folder) the document pickers answer
//                                  with; unset = user cancels
//   ANDROID_STANDIN_KEYBOARD_TEXT  text the user types into a text dialog and confirms; unset = user cancels
//   ANDROID_STANDIN_SDK_INT        API level the device reports (default 33)
namespace AndroidStandIn
{
    /// <summary>One record of an intent the app sent (StartActivity / StartActivityForResult).</summary>
    public class SentIntent
    {
        public global::Android.Content.Intent Intent { get; }
        public int? RequestCode { get; }
        public DateTime Time { get; }

        public SentIntent(global::Android.Content.Intent intent, int? requestCode)
        {
            Intent = intent;
            RequestCode = requestCode;
            Time = DateTime.Now;
        }
    }

    /// <summary>The device settings and the record of what the app asked of the device.</summary>
    public static class Device
    {
        private static readonly object gate = new object();
        private static readonly List<SentIntent> sentIntents = new List<SentIntent>();
        private static readonly Dictionary<string, Func<global::Android.Content.Intent, (global::Android.App.Result, global::Android.Content.Intent)>> answers =
            new Dictionary<string, Func<global::Android.Content.Intent, (global::Android.App.Result, global::Android.Content.Intent)>>();

        private static string rootFolder;
        private static string pickerFile;
        private static bool pickerFileSet;
        private static string keyboardText;
        private static bool keyboardTextSet;

        /// <summary>Folder all device data lives under; created on first use.</summary>
        public static string RootFolder
        {
            get
            {
                lock (gate)
                {
                    if (rootFolder == null)
                    {
                        string fromEnvironment = System.Environment.GetEnvironmentVariable("ANDROID_STANDIN_ROOT");
                        if (string.IsNullOrEmpty(fromEnvironment))
                        {
                            string baseFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                            if (string.IsNullOrEmpty(baseFolder))
                            {
                                baseFolder = Path.GetTempPath();
                            }
                            fromEnvironment = Path.Combine(baseFolder, "android-standin");
                        }
                        rootFolder = Path.GetFullPath(fromEnvironment);
                    }
                    Directory.CreateDirectory(rootFolder);
                    return rootFolder;
                }
            }
            set
            {
                lock (gate)
                {
                    rootFolder = value == null ? null : Path.GetFullPath(value);
                }
            }
        }

        /// <summary>File the user picks in a create-document picker; null means the user cancels.</summary>
        public static string PickerFile
        {
            get
            {
                lock (gate)
                {
                    if (!pickerFileSet)
                    {
                        string value = System.Environment.GetEnvironmentVariable("ANDROID_STANDIN_PICKER_FILE");
                        return string.IsNullOrEmpty(value) ? null : value;
                    }
                    return pickerFile;
                }
            }
            set
            {
                lock (gate)
                {
                    pickerFile = value;
                    pickerFileSet = true;
                }
            }
        }

        /// <summary>Text the user types into a text dialog before pressing Ok; null means the user cancels.</summary>
        public static string KeyboardText
        {
            get
            {
                lock (gate)
                {
                    if (!keyboardTextSet)
                    {
                        return System.Environment.GetEnvironmentVariable("ANDROID_STANDIN_KEYBOARD_TEXT");
                    }
                    return keyboardText;
                }
            }
            set
            {
                lock (gate)
                {
                    keyboardText = value;
                    keyboardTextSet = true;
                }
            }
        }

        /// <summary>API level reported by Build.VERSION.SdkInt.</summary>
        public static int SdkInt
        {
            get
            {
                string value = System.Environment.GetEnvironmentVariable("ANDROID_STANDIN_SDK_INT");
                return int.TryParse(value, out int level) ? level : 33;
            }
        }

        /// <summary>The primary external storage folder (what /storage/emulated/0 is on a phone).</summary>
        public static string ExternalStorageFolder
        {
            get { return EnsureFolder(Path.Combine(RootFolder, "external")); }
        }

        /// <summary>The app's own files folder (the local application-data folder once attached).</summary>
        public static string FilesFolder
        {
            get { return EnsureFolder(Path.Combine(RootFolder, "files")); }
        }

        /// <summary>The app's shared-preferences folder.</summary>
        public static string SharedPreferencesFolder
        {
            get { return EnsureFolder(Path.Combine(RootFolder, "shared_prefs")); }
        }

        /// <summary>The device's system and secure settings (Android.Provider.Settings).</summary>
        public static string SettingsFolder
        {
            get { return EnsureFolder(Path.Combine(RootFolder, "settings")); }
        }

        /// <summary>Every intent the app has sent, oldest first.</summary>
        public static IReadOnlyList<SentIntent> SentIntents
        {
            get
            {
                lock (gate)
                {
                    return sentIntents.ToArray();
                }
            }
        }

        /// <summary>
        /// Lets another stand-in (e.g. Google sign-in) play the activity an action starts: its answer
        /// comes back through OnActivityResult. Actions without an answer come back cancelled.
        /// </summary>
        public static void SetActivityAnswer(string action, Func<global::Android.Content.Intent, (global::Android.App.Result, global::Android.Content.Intent)> answer)
        {
            lock (gate)
            {
                if (answer == null)
                {
                    answers.Remove(action);
                }
                else
                {
                    answers[action] = answer;
                }
            }
        }

        internal static Func<global::Android.Content.Intent, (global::Android.App.Result, global::Android.Content.Intent)> GetActivityAnswer(string action)
        {
            lock (gate)
            {
                return action != null && answers.TryGetValue(action, out var answer) ? answer : null;
            }
        }

        /// <summary>Records an intent in memory, in intents.log under the root folder and in the log.</summary>
        internal static void RecordIntent(global::Android.Content.Intent intent, int? requestCode)
        {
            string line = DateTime.Now.ToString("o") + " " + (requestCode.HasValue ? "forResult(" + requestCode.Value + ") " : "") + intent.Describe();
            lock (gate)
            {
                sentIntents.Add(new SentIntent(intent, requestCode));
                File.AppendAllText(Path.Combine(RootFolder, "intents.log"), line + System.Environment.NewLine);
            }
            global::Android.Util.Log.Write("ActivityManager", "START " + line);
        }

        internal static string EnsureFolder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
