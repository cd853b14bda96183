// Stand-in for Android.OS (Xamarin.Android): IParcelable, Bundle, Build (API level from the
// ANDROID_STANDIN_SDK_INT setting), ParcelFileDescriptor over a file on this machine.
namespace Android.OS
{
    /// <summary>Marks objects that can travel inside an Intent.</summary>
    public interface IParcelable
    {
    }

    /// <summary>A key/value map handed between the app and the device.</summary>
    public class Bundle : Java.Lang.Object, IParcelable
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        public void PutDouble(string key, double value)
        {
            values[key] = value;
        }

        public void PutString(string key, string value)
        {
            values[key] = value;
        }

        public void PutBoolean(string key, bool value)
        {
            values[key] = value;
        }

        public void PutInt(string key, int value)
        {
            values[key] = value;
        }
    }

    /// <summary>Android API levels (the numbering is Android's).</summary>
    public enum BuildVersionCodes
    {
        P = 28,
    }

    /// <summary>What the device says about itself.</summary>
    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt
            {
                get { return (BuildVersionCodes)AndroidStandIn.Device.SdkInt; }
            }

            /// <summary>The Android release matching the API level (e.g. 33 is "13").</summary>
            public static string Release
            {
                get
                {
                    int level = AndroidStandIn.Device.SdkInt;
                    string[] releases = { "5.0", "5.1", "6.0", "7.0", "7.1", "8.0", "8.1", "9", "10", "11", "12", "12", "13", "14", "15", "16" };
                    return level >= 21 && level - 21 < releases.Length ? releases[level - 21] : level.ToString();
                }
            }
        }

        /// <summary>This machine's name stands in for the handset model.</summary>
        public static string Model
        {
            get { return "Desktop " + System.Environment.MachineName; }
        }
    }

    /// <summary>An open file handed out by a ContentResolver.</summary>
    public class ParcelFileDescriptor : Java.Lang.Object
    {
        private readonly FileStream stream;

        internal ParcelFileDescriptor(FileStream stream)
        {
            this.stream = stream;
        }

        /// <summary>An output stream over a descriptor; closing the stream closes the descriptor.</summary>
        public class AutoCloseOutputStream : Java.Lang.Object
        {
            private readonly ParcelFileDescriptor descriptor;
            private bool closed;

            public AutoCloseOutputStream(ParcelFileDescriptor fd)
            {
                descriptor = fd;
            }

            public void Write(byte[] buffer, int offset, int count)
            {
                if (closed)
                {
                    throw new IOException("Stream Closed");
                }
                descriptor.stream.Write(buffer, offset, count);
            }

            public void Flush()
            {
                if (!closed)
                {
                    descriptor.stream.Flush();
                }
            }

            public void Close()
            {
                if (!closed)
                {
                    closed = true;
                    descriptor.stream.Dispose();
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    Close();
                }
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>Shared storage folders, under the stand-in root folder.</summary>
    public static class Environment
    {
        public const string DirectoryDocuments = "Documents";
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File ExternalStorageDirectory
        {
            get { return new Java.IO.File(AndroidStandIn.Device.ExternalStorageFolder); }
        }

        /// <summary>The folder exists, as the standard folders do on a phone.</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            string path = Path.Combine(AndroidStandIn.Device.ExternalStorageFolder, type);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }
}
