namespace CaldaTra.Performance
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Depth stencil state data
    /// </summary>
    public struct GraphicsPerfDepthBufferStateSwap : IGraphicsPerfEntry
    {
        /// <summary>
        /// Backup of the previous Depth Stencil State
        /// </summary>
        public DepthStencilState PreviousDepthState;

        /// <summary>
        /// New Depth Stencil State
        /// </summary>
        public DepthStencilState NewDepthState;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicsPerfDepthBufferStateSwap"/> struct.
        /// </summary>
        /// <param name="previousDepthState">Previous depth stencil state.</param>
        /// <param name="newDepthState">New depth stencil state.</param>
        public GraphicsPerfDepthBufferStateSwap(DepthStencilState previousDepthState, DepthStencilState newDepthState)
        {
            // Holds references to both state objects, so a recorded swap keeps them reachable
            // until the entry leaves GraphicsPerfSystem's lists. Adding this struct to an
            // IGraphicsPerfEntry list stores a boxed copy.
            this.PreviousDepthState = previousDepthState;
            this.NewDepthState = newDepthState;
        }

        /// <summary>
        /// Prints info about this swap.
        /// </summary>
        /// <returns>The string.</returns>
        public string PrintString()
        {
            // Each state is formatted by its ToString. A null state formats as an empty string.
            return string.Format("DepthStencilState Swap: Old: {0} New: {1}", this.PreviousDepthState, this.NewDepthState);
        }
    }
}
