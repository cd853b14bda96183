// Stand-in for Android.Content.ISharedPreferences / ISharedPreferencesEditor (Xamarin.Android):
// string preferences kept in <root>/shared_prefs/<name>.xml (Android's own file layout), read once
// per process and written through on Commit, so values survive a restart of the program.
using System.Xml.Linq;

namespace Android.Content
{
    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        bool Commit();
    }
}

namespace AndroidStandIn
{
    /// <summary>One preferences file; one instance per file per process, as on Android.</summary>
    internal class SharedPreferencesFile : global::Android.Content.ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferencesFile> open = new Dictionary<string, SharedPreferencesFile>();

        private readonly object gate = new object();
        private readonly string path;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        private SharedPreferencesFile(string path)
        {
            this.path = path;
            Load();
        }

        internal static SharedPreferencesFile Get(string name)
        {
            return Get(Device.SharedPreferencesFolder, name);
        }

        internal static SharedPreferencesFile Get(string folder, string name)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(new[] { '/', '\\' }) >= 0)
            {
                throw new ArgumentException("File " + name + " contains a path separator");
            }
            string path = Path.Combine(folder, name + ".xml");
            lock (open)
            {
                if (!open.TryGetValue(path, out var file))
                {
                    file = new SharedPreferencesFile(path);
                    open[path] = file;
                }
                return file;
            }
        }

        public string GetString(string key, string defValue)
        {
            lock (gate)
            {
                return values.TryGetValue(key, out string value) ? value : defValue;
            }
        }

        public global::Android.Content.ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        private void Load()
        {
            if (!File.Exists(path))
            {
                return;
            }
            XDocument document = XDocument.Load(path);
            // Only string elements are read here. Android also stores int, long, float, boolean
            // and string-set entries, and this stub drops them. The next Commit then rewrites the
            // file without them.
            foreach (XElement element in document.Root.Elements("string"))
            {
                values[(string)element.Attribute("name")] = element.Value;
            }
        }

        /// <summary>Applies the edits and writes the whole file (temp file, then rename).</summary>
        private bool Apply(Dictionary<string, string> changes)
        {
            lock (gate)
            {
                foreach (var change in changes)
                {
                    if (change.Value == null)
                    {
                        values.Remove(change.Key);
                    }
                    else
                    {
                        values[change.Key] = change.Value;
                    }
                }
                var root = new XElement("map");
                foreach (var pair in values)
                {
                    root.Add(new XElement("string", new XAttribute("name", pair.Key), pair.Value));
                }
                try
                {
                    string temporary = path + ".tmp";
                    new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).Save(temporary);
                    File.Move(temporary, path, true);
                    return true;
                }
                catch (IOException e)
                {
                    global::Android.Util.Log.Write("SharedPreferencesImpl", "writeToFile: Got exception: " + e);
                    return false;
                }
            }
        }

        private class Editor : global::Android.Content.ISharedPreferencesEditor
        {
            private readonly SharedPreferencesFile file;
            private readonly Dictionary<string, string> changes = new Dictionary<string, string>();

            public Editor(SharedPreferencesFile file)
            {
                this.file = file;
            }

            /// <summary>A null value removes the key, as on Android.</summary>
            public global::Android.Content.ISharedPreferencesEditor PutString(string key, string value)
            {
                lock (changes)
                {
                    changes[key] = value;
                }
                return this;
            }

            public bool Commit()
            {
                lock (changes)
                {
                    bool written = file.Apply(changes);
                    changes.Clear();
                    return written;
                }
            }
        }
    }
}
