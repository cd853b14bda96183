// Stand-in for Java.IO.File (Xamarin.Android binding): a path on this machine.
namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        private readonly string path;

        public File(string pathname)
        {
            if (pathname == null)
            {
                throw new Java.Lang.Throwable("pathname");
            }
            path = Normalize(pathname);
        }

        public File(File parent, string child)
        {
            if (child == null)
            {
                throw new Java.Lang.Throwable("child");
            }
            path = parent == null ? Normalize(child) : Normalize(parent.path + "/" + child);
        }

        /// <summary>Last part of the path ("" for the root).</summary>
        public string Name
        {
            get
            {
                int slash = path.LastIndexOf('/');
                return slash < 0 ? path : path.Substring(slash + 1);
            }
        }

        /// <summary>The path made absolute against the working folder.</summary>
        public string AbsolutePath
        {
            get { return path.StartsWith("/", StringComparison.Ordinal) ? path : Normalize(Directory.GetCurrentDirectory() + "/" + path); }
        }

        public override string ToString()
        {
            return path;
        }

        /// <summary>Drops duplicate and trailing separators, as java.io.File does.</summary>
        private static string Normalize(string value)
        {
            value = value.Replace('\\', '/');
            while (value.Contains("//"))
            {
                value = value.Replace("//", "/");
            }
            if (value.Length > 1 && value.EndsWith("/", StringComparison.Ordinal))
            {
                value = value.Substring(0, value.Length - 1);
            }
            return value;
        }
    }
}
