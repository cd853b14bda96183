using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;

namespace CaldaTra.UI
{
    /// <summary>
    /// Before the minimum hold time a release counts as a failure; after it, as a success.
    /// </summary>
    public enum LongPressState
    {
        HoldingAfterMinimum,
        HoldingBeforeMinimum,
        ReleaseSuccessful,
        ReleaseFail,
        // The button reads the held-past-the-trigger state under this name.
        PassedMinimum = HoldingAfterMinimum,
    }
}
