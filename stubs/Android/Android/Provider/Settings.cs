// Stand-in for Android.Provider.Settings (Xamarin.Android): the device's system and secure
// settings, kept in <root>/settings/system.xml and secure.xml (edit them to play a device, e.g.
// firebase.test.lab=true). The secure android_id is made once, at random, and kept.
namespace Android.Provider
{
    public static class Settings
    {
        public static class System
        {
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                return resolver.SystemSettings.GetString(name, null);
            }
        }

        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                var settings = resolver.SecureSettings;
                string value = settings.GetString(name, null);
                if (value == null && name == AndroidId)
                {
                    // 64 random bits in hex, made on first use, as Android does per app signing key.
                    byte[] bytes = global::System.Security.Cryptography.RandomNumberGenerator.GetBytes(8);
                    value = global::System.Convert.ToHexString(bytes).ToLowerInvariant();
                    var edit = settings.Edit();
                    edit.PutString(AndroidId, value);
                    edit.Commit();
                }
                return value;
            }
        }
    }
}
