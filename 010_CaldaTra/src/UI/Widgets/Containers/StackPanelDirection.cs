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
    }
}
