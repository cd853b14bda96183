// Stand-in for Android.Content.ContentResolver (Xamarin.Android): opens the file behind a file://
// or FileProvider content:// Uri on this machine, and holds the device's system/secure settings
// (kept as preferences files under the stand-in root folder).
namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        internal ContentResolver()
        {
        }

        /// <summary>Modes as Android's: "r", "w" (truncate), "wt", "wa" (append), "rw", "rwt".</summary>
        public Android.OS.ParcelFileDescriptor OpenFileDescriptor(Android.Net.Uri uri, string mode)
        {
            string path = uri.LocalPath;
            if (path == null)
            {
                throw new System.IO.FileNotFoundException("No content provider: " + uri);
            }
            FileMode fileMode;
            FileAccess access;
            switch (mode)
            {
                case "r":
                    fileMode = FileMode.Open;
                    access = FileAccess.Read;
                    break;
                case "w":
                case "wt":
                    fileMode = FileMode.Create;
                    access = FileAccess.Write;
                    break;
                case "wa":
                    fileMode = FileMode.Append;
                    access = FileAccess.Write;
                    break;
                case "rw":
                    fileMode = FileMode.OpenOrCreate;
                    access = FileAccess.ReadWrite;
                    break;
                case "rwt":
                    fileMode = FileMode.Create;
                    access = FileAccess.ReadWrite;
                    break;
                default:
                    throw new ArgumentException("Bad mode '" + mode + "'");
            }
            try
            {
                return new Android.OS.ParcelFileDescriptor(new FileStream(path, fileMode, access, FileShare.Read));
            }
            catch (IOException e)
            {
                throw new System.IO.FileNotFoundException(path + ": open failed: " + e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new System.IO.FileNotFoundException(path + ": open failed: EACCES (" + e.Message + ")");
            }
        }

        /// <summary>A read stream over the file behind the Uri (Xamarin binds InputStream as Stream).</summary>
        public System.IO.Stream OpenInputStream(Android.Net.Uri uri)
        {
            string path = uri.LocalPath;
            if (path == null)
            {
                throw new System.IO.FileNotFoundException("No content provider: " + uri);
            }
            try
            {
                return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (IOException e)
            {
                throw new System.IO.FileNotFoundException(path + ": open failed: " + e.Message);
            }
        }

        internal AndroidStandIn.SharedPreferencesFile SystemSettings
        {
            get { return AndroidStandIn.SharedPreferencesFile.Get(AndroidStandIn.Device.SettingsFolder, "system"); }
        }

        internal AndroidStandIn.SharedPreferencesFile SecureSettings
        {
            get { return AndroidStandIn.SharedPreferencesFile.Get(AndroidStandIn.Device.SettingsFolder, "secure"); }
        }
    }
}
