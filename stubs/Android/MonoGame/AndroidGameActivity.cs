// Stand-in for MonoGame's Android-only API: Microsoft.Xna.Framework.AndroidGameActivity and the
// static Game.Activity (here a C# 14 static extension property on DesktopGL's Game). The activity
// that ran OnCreate last is Game.Activity, as on MonoGame-Android.
namespace Microsoft.Xna.Framework
{
    public class AndroidGameActivity : Android.App.Activity
    {
        internal static AndroidGameActivity Current;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            Current = this;
            base.OnCreate(savedInstanceState);
        }
    }

    public static class AndroidGameExtensions
    {
        extension(Game)
        {
            public static AndroidGameActivity Activity
            {
                get { return AndroidGameActivity.Current; }
            }
        }
    }
}
