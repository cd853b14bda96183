// Stand-in for Firebase.Crashlytics.FirebaseCrashlytics (Xamarin.Firebase.Crashlytics): plain.
// Every log line, recorded exception, custom key, user id and the collection flag it is given is
// written to the device log (Android.Util.Log stand-in, tag "FirebaseCrashlytics").
namespace Firebase.Crashlytics
{
    public class FirebaseCrashlytics : Java.Lang.Object
    {
        private static readonly FirebaseCrashlytics instance = new FirebaseCrashlytics();

        private FirebaseCrashlytics()
        {
        }

        public static FirebaseCrashlytics Instance
        {
            get { return instance; }
        }

        public void Log(string msg)
        {
            FirebaseLog.Write("FirebaseCrashlytics", "log: " + msg);
        }

        /// <summary>A null throwable is ignored with a warning line, as Crashlytics does.</summary>
        public void RecordException(Java.Lang.Throwable throwable)
        {
            if (throwable == null)
            {
                FirebaseLog.Write("FirebaseCrashlytics", "A null value was passed to recordException. Ignoring.");
                return;
            }
            FirebaseLog.Write("FirebaseCrashlytics", "non-fatal exception: " + throwable);
        }

        public void SetCustomKey(string key, string value)
        {
            FirebaseLog.Write("FirebaseCrashlytics", "custom key: " + key + " = " + value);
        }

        public void SetUserId(string identifier)
        {
            FirebaseLog.Write("FirebaseCrashlytics", "user id: " + identifier);
        }

        public void SetCrashlyticsCollectionEnabled(bool enabled)
        {
            FirebaseLog.Write("FirebaseCrashlytics", "crashlytics collection " + (enabled ? "enabled" : "disabled"));
        }
    }
}
