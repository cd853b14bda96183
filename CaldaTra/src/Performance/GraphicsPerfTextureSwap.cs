namespace CaldaTra.Performance
{
    using Microsoft.Xna.Framework;
    using CaldaTra.Engine.ContentTypes;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Texture data
    /// </summary>
    public struct GraphicsPerfTextureSwap : IGraphicsPerfEntry
    {
        /// <summary>
        /// Backup of previous texture
        /// </summary>
        public Texture2D PreviousTexture;

        /// <summary>
        /// New texture replacing old one
        /// </summary>
        public Texture2D NewTexture;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicsPerfTextureSwap"/> struct.
        /// </summary>
        /// <param name="previousTexture">Previous texture.</param>
        /// <param name="newTexture">New texture.</param>
        public GraphicsPerfTextureSwap(Texture2D previousTexture, Texture2D newTexture)
        {
            this.PreviousTexture = previousTexture;
            this.NewTexture = newTexture;
        }

        /// <summary>
        /// Prints info about this swap.
        /// </summary>
        /// <returns>The string.</returns>
        public string PrintString()
        {
            // A null texture prints as [null]. A texture whose Name is null prints nothing after
            // the label.
            return string.Format("Texture Swap: Old: {0} New: {1}", this.PreviousTexture == null ? "[null]" : this.PreviousTexture.Name, this.NewTexture == null ? "[null]" : this.NewTexture.Name);
        }
    }
}
