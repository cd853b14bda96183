/*
 * Shared UI colours held as public static fields, which any screen can read or reassign.
 */
using Microsoft.Xna.Framework;

namespace PocketGameDeveloper.src.UI.Screens.Components.Styles
{
    public static class PocketStyles
    {
        public static Color IndentedColor = new Color(57, 65, 75);
        public static Color AffirmativeActionColor = new Color(20, 160, 46);
    }
}
