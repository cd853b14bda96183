using Microsoft.Xna.Framework;

namespace CaldaTra.UI.Widgets.Containers
{
    /// <summary>
    /// Defines orientation for stacking.
    /// </summary>
    public enum StackPanelDirection
    {
        /// <summary>
        /// Vertical is 0 and so is the default direction.
        /// </summary>
        Vertical,
        Horizontal,

        // The other version's names. The stack only lays out top to bottom or left to right, so
        // the reversed directions stack in the same order as the forward ones.
        VERTICAL = Vertical,
        vertical = Vertical,
        Down = Vertical,
        TopToBottom = Vertical,
        UpToDown = Vertical,
        DownToUp = Vertical,
        HORIZONTAL = Horizontal,
        Right = Horizontal,
        LeftToRight = Horizontal,
        Left = Horizontal,
        RightToLeft = Horizontal,
    }
}
