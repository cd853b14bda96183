// Stand-in for Android.Net.Uri (Xamarin.Android): an immutable URI string. file:// URIs and the
// content:// URIs the FileProvider stand-in hands out map back to a file on this machine.
namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            if (uriString == null)
            {
                throw new Java.Lang.Throwable("uriString");
            }
            return new Uri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            if (file == null)
            {
                throw new Java.Lang.Throwable("file");
            }
            return new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);
        }

        /// <summary>content://authority/root/abs/path, as the FileProvider stand-in makes them.</summary>
        internal static Uri ForProviderFile(string authority, string absolutePath)
        {
            return new Uri("content://" + authority + "/root" + new System.Uri(absolutePath).AbsolutePath);
        }

        /// <summary>The file on this machine the URI names, or null when it names none.</summary>
        internal string LocalPath
        {
            get
            {
                if (!System.Uri.TryCreate(text, UriKind.Absolute, out System.Uri parsed))
                {
                    return null;
                }
                if (parsed.Scheme == "file")
                {
                    return parsed.LocalPath;
                }
                if (parsed.Scheme == "content" && parsed.AbsolutePath.StartsWith("/root/", StringComparison.Ordinal))
                {
                    return System.Uri.UnescapeDataString(parsed.AbsolutePath.Substring("/root".Length));
                }
                return null;
            }
        }

        /// <summary>The decoded path part of the URI.</summary>
        public string Path
        {
            get
            {
                return System.Uri.TryCreate(text, UriKind.Absolute, out System.Uri parsed) ? System.Uri.UnescapeDataString(parsed.AbsolutePath) : null;
            }
        }

        /// <summary>The decoded last segment of the path (a document's file name).</summary>
        public string LastPathSegment
        {
            get
            {
                string path = Path;
                if (string.IsNullOrEmpty(path))
                {
                    return null;
                }
                string trimmed = path.TrimEnd('/');
                return trimmed.Substring(trimmed.LastIndexOf('/') + 1);
            }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
