/*
 * One press, identified by PressId, with its location on screen, relative to the UI, and relative
 * to the root UI.
 */
using Microsoft.Xna.Framework;

namespace CaldaTra.UI
{
    public struct ScreenPressIdLocation
    {
        public int PressId;
        public Vector2 ScreenPressLocation;
        public Vector2 RelativeToUIPressLocation;
        public Vector2 RelativeToRootUIPressLocation;
    }
}
