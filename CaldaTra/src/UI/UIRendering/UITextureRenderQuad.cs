namespace CaldaTra.UI.UIRendering
{
    using CaldaTra.Engine.Referencing;
    using CaldaTra.Engine.ContentTypes;
    using CaldaTra.Graphics;
    /// <summary>
    /// POD structure for storing a render instruction to render an element texture to a target destination
    /// </summary>
    public struct UITextureRenderQuad
    {
        /// <summary>
        /// Where in screen percentage space the quad starts in X
        /// </summary>
        public readonly float DestX;
        /// <summary>
        /// Where in screen percentage space the quad starts in Y
        /// </summary>
        public readonly float DestY;
        /// <summary>
        /// How wide in screen percentage space the quad ends
        /// </summary>
        public readonly float DestWidth;
        /// <summary>
        /// How tall in screen percentage space the quad ends
        /// </summary>
        public readonly float DestHeight;

        /// <summary>
        /// Where in percentage texture space the quad starts in X
        /// </summary>
        public readonly int SrcX;
        /// <summary>
        /// Where in percentage texture space the quad starts in Y
        /// </summary>
        public readonly int SrcY;

        /// <summary>
        /// How wide in screen percentage texture the quad ends
        /// </summary>
        public readonly int SrcWidth;
        /// <summary>
        /// How tall in screen percentage texture the quad ends
        /// </summary>
        public readonly int SrcHeight;

        /// <summary>
        /// At what render depth typically 0->1, * 100
        /// </summary>
        public readonly int RenderDepth;

        /// <summary>
        /// What texture to render
        /// </summary>
        public readonly ObjectHandle<STexture> Texture;

        /// <summary>
        /// Takes the source rectangle and texture handle from the region. This constructor and the
        /// other one give equal quads for equal inputs.
        /// </summary>
        public UITextureRenderQuad(float destX, float destY, float destWidth, float destHeight, int renderDepth, TextureRegion texture)
        {
            DestX = destX;
            DestY = destY;
            DestWidth = destWidth;
            DestHeight = destHeight;
            SrcX = texture.X;
            SrcY = texture.Y;
            SrcWidth = texture.Width;
            SrcHeight = texture.Height;
            RenderDepth = renderDepth;
            Texture = texture.Texture;
        }

        public UITextureRenderQuad(float destX, float destY, float destWidth, float destHeight, int srcX, int srcY, int srcWidth, int srcHeight, int renderDepth, ObjectHandle<STexture> texture)
        {
            DestX = destX;
            DestY = destY;
            DestWidth = destWidth;
            DestHeight = destHeight;
            SrcX = srcX;
            SrcY = srcY;
            SrcWidth = srcWidth;
            SrcHeight = srcHeight;
            RenderDepth = renderDepth;
            Texture = texture;
        }

        public override string ToString()
        {
            // Handles a null or dangling texture so the string can still be printed for a quad
            // whose texture is gone.
            if (Texture == null || !Texture.ReferenceIsValid)
                return $"INVALID:({SrcX},{SrcY},{SrcWidth},{SrcHeight}) ({DestX},{DestY},{DestWidth},{DestHeight}) ({RenderDepth})";
            else
                return $"{Texture.Ref.Texture}:({SrcX},{SrcY},{SrcWidth},{SrcHeight}) ({DestX},{DestY},{DestWidth},{DestHeight}) ({RenderDepth})";

        }
    }
}
