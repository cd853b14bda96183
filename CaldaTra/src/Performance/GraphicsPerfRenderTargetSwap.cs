namespace CaldaTra.Performance
{
    using Microsoft.Xna.Framework;
    using CaldaTra.Engine.ContentTypes;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Render target data
    /// </summary>
    public struct GraphicsPerfRenderTargetSwap : IGraphicsPerfEntry
    {
        /// <summary>
        /// Backup of render target from previous draw command
        /// </summary>
        public Texture OldRenderTarget;

        /// <summary>
        /// New render target replacing the old one
        /// </summary>
        public Texture NewRenderTarget;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicsPerfRenderTargetSwap"/> struct.
        /// </summary>
        /// <param name="oldRenderTarget">Old render target.</param>
        /// <param name="newRenderTarget">New render target.</param>
        public GraphicsPerfRenderTargetSwap(Texture oldRenderTarget, Texture newRenderTarget)
        {
            // Holds references to both textures, so a recorded swap keeps them reachable until the
            // entry leaves GraphicsPerfSystem's lists. Adding this struct to an IGraphicsPerfEntry
            // list stores a boxed copy.
            this.OldRenderTarget = oldRenderTarget;
            this.NewRenderTarget = newRenderTarget;
        }

        /// <summary>
        /// Prints info about this swap.
        /// </summary>
        /// <returns>The string.</returns>
        public string PrintString()
        {
            // A null target prints as [null]. A target whose Name is null prints nothing after the
            // label.
            return string.Format("Render Target Swap: Old: {0} New: {1}", this.OldRenderTarget == null ? "[null]" : this.OldRenderTarget.Name, this.NewRenderTarget == null ? "[null]" : this.NewRenderTarget.Name);
        }
    }
}
