namespace CaldaTra.Performance
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Alpha blend data
    /// </summary>
    public struct GraphicsPerfAlphaBlendSwap : IGraphicsPerfEntry
    {
        /// <summary>
        /// Backup of alpha blend state from previous draw command
        /// </summary>
        public BlendState PreviousAlphaBlend;

        /// <summary>
        /// New alpha blend state that replaced the previous blend state
        /// </summary>
        public BlendState NewAlphaBlend;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicsPerfAlphaBlendSwap"/> struct.
        /// </summary>
        /// <param name="previousAlphaBlend">Previous alpha blend.</param>
        /// <param name="newAlphaBlend">New alpha blend.</param>
        public GraphicsPerfAlphaBlendSwap(BlendState previousAlphaBlend, BlendState newAlphaBlend)
        {
            // Holds references to both state objects, so a recorded swap keeps them reachable
            // until the entry leaves GraphicsPerfSystem's lists. Adding this struct to an
            // IGraphicsPerfEntry list stores a boxed copy.
            this.PreviousAlphaBlend = previousAlphaBlend;
            this.NewAlphaBlend = newAlphaBlend;
        }

        /// <summary>
        /// Prints info about this swap.
        /// </summary>
        /// <returns>The string.</returns>
        public string PrintString()
        {
            // Each state is formatted by its ToString. A null state formats as an empty string.
            return string.Format("AlphaBlendState Swap: Old: {0} New: {1}", this.PreviousAlphaBlend, this.NewAlphaBlend);
        }
    }
}
