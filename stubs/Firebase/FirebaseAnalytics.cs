// Stand-in for Firebase.Analytics.FirebaseAnalytics (Xamarin.Firebase.Analytics): plain; the
// collection flag it is given is written to the device log (tag "FA").
namespace Firebase.Analytics
{
    public class FirebaseAnalytics : Java.Lang.Object
    {
        private static FirebaseAnalytics instance;
        private static readonly object gate = new object();

        private FirebaseAnalytics()
        {
        }

        /// <summary>One instance per process, whatever context asks.</summary>
        public static FirebaseAnalytics GetInstance(Android.Content.Context context)
        {
            if (context == null)
            {
                throw new Java.Lang.Throwable("context");
            }
            lock (gate)
            {
                if (instance == null)
                {
                    instance = new FirebaseAnalytics();
                }
                return instance;
            }
        }

        public void SetAnalyticsCollectionEnabled(bool enabled)
        {
            FirebaseLog.Write("FA", "analytics collection " + (enabled ? "enabled" : "disabled"));
        }
    }
}

namespace Firebase
{
    /// <summary>Writes Firebase's lines to the device log (logcat on a phone, standard error here).</summary>
    internal static class FirebaseLog
    {
        private static readonly object gate = new object();

        internal static void Write(string tag, string message)
        {
            lock (gate)
            {
                Console.Error.WriteLine("I/" + tag + "(" + System.Environment.ProcessId + "): " + message);
            }
        }
    }
}
