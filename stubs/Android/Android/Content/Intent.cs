// Stand-in for Android.Content.Intent (Xamarin.Android): a message asking the device to start an
// activity. It keeps what the app puts in (action, data, type, categories, component, flags,
// extras) so the stand-in device can record it and answer it.
namespace Android.Content
{
    public class Intent : Java.Lang.Object, Android.OS.IParcelable
    {
        public const string ActionCreateDocument = "android.intent.action.CREATE_DOCUMENT";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionOpenDocumentTree = "android.intent.action.OPEN_DOCUMENT_TREE";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";

        // Not called by the app; the chooser's own action and the extra holding the chosen intent.
        internal const string ActionChooser = "android.intent.action.CHOOSER";
        internal const string ExtraIntent = "android.intent.extra.INTENT";

        private readonly List<string> categories = new List<string>();
        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();
        private ComponentName component;
        private ActivityFlags flags;
        private string type;

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri data)
        {
            Action = action;
            Data = data;
        }

        /// <summary>Copy of another intent (used by LabeledIntent).</summary>
        protected Intent(Intent original)
        {
            Action = original.Action;
            Data = original.Data;
            type = original.type;
            component = original.component;
            flags = original.flags;
            categories.AddRange(original.categories);
            foreach (var pair in original.extras)
            {
                extras[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Action is internal and read-only in this stub, unlike Android, where the app can read
        /// and set it.
        /// </summary>
        internal string Action { get; }

        public Android.Net.Uri Data { get; private set; }

        internal string Type
        {
            get { return type; }
        }

        internal IReadOnlyDictionary<string, object> Extras
        {
            get { return extras; }
        }

        public Intent AddCategory(string category)
        {
            if (!categories.Contains(category))
            {
                categories.Add(category);
            }
            return this;
        }

        /// <summary>As on Android, setting the type clears the data and setting the data clears the type.</summary>
        public Intent SetType(string type)
        {
            this.type = type;
            Data = null;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            type = null;
            return this;
        }

        public Intent SetComponent(ComponentName component)
        {
            this.component = component;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            this.flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, Android.OS.IParcelable[] value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutParcelableArrayListExtra(string name, IList<Android.OS.IParcelable> value)
        {
            extras[name] = value == null ? null : new List<Android.OS.IParcelable>(value);
            return this;
        }

        /// <summary>Wraps target in a chooser intent; the chooser's title goes in ExtraTitle.</summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.extras[ExtraIntent] = target;
            if (title != null)
            {
                chooser.extras[ExtraTitle] = title;
            }
            return chooser;
        }

        /// <summary>The intent that decides which activity runs: a chooser's target, else this.</summary>
        internal Intent Effective
        {
            get
            {
                if (Action == ActionChooser && extras.TryGetValue(ExtraIntent, out object target) && target is Intent inner)
                {
                    return inner.Effective;
                }
                return this;
            }
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null)
            {
                parts.Add("act=" + Action);
            }
            if (categories.Count > 0)
            {
                parts.Add("cat=[" + string.Join(",", categories) + "]");
            }
            if (Data != null)
            {
                parts.Add("dat=" + Data);
            }
            if (type != null)
            {
                parts.Add("typ=" + type);
            }
            if (flags != 0)
            {
                parts.Add("flg=0x" + ((int)flags).ToString("x"));
            }
            if (component != null)
            {
                // This stub writes the full class name, unlike Android, which shortens a class
                // inside the same package to a leading dot.
                parts.Add("cmp=" + component.PackageName + "/" + component.ClassName);
            }
            if (extras.Count > 0)
            {
                parts.Add("(has extras)");
            }
            return "Intent { " + string.Join(" ", parts) + " }";
        }

        /// <summary>ToString plus every extra, nested intents included; used for the intent record.</summary>
        internal string Describe()
        {
            var text = new System.Text.StringBuilder(ToString());
            foreach (var pair in extras)
            {
                text.Append(" [").Append(pair.Key).Append('=').Append(DescribeValue(pair.Value)).Append(']');
            }
            return text.ToString();
        }

        private static string DescribeValue(object value)
        {
            switch (value)
            {
                case null:
                    return "null";
                case Intent intent:
                    return intent.Describe();
                case string text:
                    return text;
                case System.Collections.IEnumerable items:
                    var described = new List<string>();
                    foreach (object item in items)
                    {
                        described.Add(DescribeValue(item));
                    }
                    return "{" + string.Join(", ", described) + "}";
                default:
                    return value.ToString();
            }
        }
    }
}
