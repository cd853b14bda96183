// Stand-in for Android.Views (Xamarin.Android): View, Window and the window/system-UI flags the
// activity sets. On this machine the flags are kept on the objects; the desktop window ignores them.
namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        internal View()
        {
        }

        public View(Android.Content.Context context)
        {
        }

        public StatusBarVisibility SystemUiVisibility { get; set; }
    }

    public class Window : Java.Lang.Object
    {
        internal Window()
        {
            Attributes = new WindowManagerLayoutParams();
            DecorView = new View();
        }

        public WindowManagerLayoutParams Attributes { get; }

        public View DecorView { get; }
    }

    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        internal WindowManagerLayoutParams()
        {
        }

        public LayoutInDisplayCutoutMode LayoutInDisplayCutoutMode { get; set; }
    }

    public enum LayoutInDisplayCutoutMode
    {
        ShortEdges = 1,
    }

    [Flags]
    public enum StatusBarVisibility
    {
    }

    [Flags]
    public enum SystemUiFlags
    {
        Fullscreen = 0x4,
        HideNavigation = 0x2,
        LayoutStable = 0x100,
        LayoutHideNavigation = 0x200,
        LayoutFullscreen = 0x400,
        ImmersiveSticky = 0x1000,
    }
}
