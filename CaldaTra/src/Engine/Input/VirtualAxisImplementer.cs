using Microsoft.Xna.Framework;

namespace CaldaTra.Engine.Input
{
    /// <summary>
    /// A user-setable axis. Useful for testing and overriding.
    /// </summary>
    public class VirtualAxisImplementer : IAxisImplementer
    {
        /// <summary>
        /// Both values are stored independently; setting one does not update the other.
        /// </summary>
        public float AxisValue { get; set; }
        public float AxisValueRaw { get; set; }
        public void Initialize(SInput input)
        { }
    }
}
