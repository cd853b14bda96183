// Stand-in for Android.Content.Context / ContextWrapper (Xamarin.Android): the app's handle on the
// device. The device context behind every activity keeps shared preferences in files under the
// stand-in root folder and records the intents it is asked to start.
namespace Android.Content
{
    /// <summary>Access to the device for the app: package, preferences, content, starting activities.</summary>
    public abstract class Context : Java.Lang.Object
    {
        public abstract Android.Content.PM.PackageManager PackageManager { get; }

        public abstract string PackageName { get; }

        public abstract ContentResolver ContentResolver { get; }

        public abstract Context ApplicationContext { get; }

        public abstract ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode);

        public abstract void StartActivity(Intent intent);
    }

    /// <summary>A Context that passes every call to the context attached as its base.</summary>
    public class ContextWrapper : Context
    {
        private Context baseContext;

        public ContextWrapper()
        {
        }

        public ContextWrapper(Context baseContext)
        {
            this.baseContext = baseContext;
        }

        /// <summary>Called by the host before OnCreate; the base context serves every call after it.</summary>
        protected virtual void AttachBaseContext(Context @base)
        {
            if (baseContext != null)
            {
                throw new InvalidOperationException("Base context already set");
            }
            baseContext = @base;
        }

        internal void AttachBaseContextFromHost(Context @base)
        {
            AttachBaseContext(@base);
        }

        /// <summary>Before attaching, the device's own application context answers.</summary>
        private Context Base
        {
            get { return baseContext ?? AndroidStandIn.DeviceContext.Instance; }
        }

        public override Android.Content.PM.PackageManager PackageManager
        {
            get { return Base.PackageManager; }
        }

        public override string PackageName
        {
            get { return Base.PackageName; }
        }

        public override ContentResolver ContentResolver
        {
            get { return Base.ContentResolver; }
        }

        public override Context ApplicationContext
        {
            get { return Base.ApplicationContext; }
        }

        public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return Base.GetSharedPreferences(name, mode);
        }

        public override void StartActivity(Intent intent)
        {
            Base.StartActivity(intent);
        }
    }

    /// <summary>Mode a shared-preferences file is opened with.</summary>
    public enum FileCreationMode
    {
        Private = 0,
    }

    /// <summary>Thrown when no installed activity can handle an intent.</summary>
    public class ActivityNotFoundException : Java.Lang.Throwable
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>Identifies an activity by package and class name.</summary>
    public class ComponentName : Java.Lang.Object
    {
        internal string PackageName { get; }
        internal string ClassName { get; }

        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public override string ToString()
        {
            return "ComponentInfo{" + PackageName + "/" + ClassName + "}";
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x00000001,
    }

    /// <summary>Which dialog button a handler is set for (values as Android's).</summary>
    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
    }

    /// <summary>Passed to a dialog button's click handler.</summary>
    public class DialogClickEventArgs : EventArgs
    {
        internal int Which { get; }

        public DialogClickEventArgs(int which)
        {
            Which = which;
        }
    }
}
