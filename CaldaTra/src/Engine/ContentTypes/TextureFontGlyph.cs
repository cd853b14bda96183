using Microsoft.Xna.Framework;

namespace CaldaTra.Engine.ContentTypes
{
    /// <summary>
    /// The metrics of one character of a <see cref="TextureFontSize"/>: where it sits in the font
    /// texture, how it is offset inside its cell, and its bearings. Copied from a SpriteFont glyph
    /// so the font keeps no reference to the SpriteFont.
    /// </summary>
    public struct TextureFontGlyph
    {
        /// <summary>
        /// A glyph with every value zero, used as the starting value before a lookup.
        /// </summary>
        public static readonly TextureFontGlyph Empty = new TextureFontGlyph();

        /// <summary>
        /// The character this glyph draws.
        /// </summary>
        public char Character;

        /// <summary>
        /// Pixel rectangle of the glyph inside the font texture.
        /// </summary>
        public Rectangle BoundsInTexture;

        /// <summary>
        /// Offset of the glyph inside its character cell; the size is the cell's.
        /// </summary>
        public Rectangle Cropping;

        /// <summary>
        /// Space before the glyph, in pixels.
        /// </summary>
        public float LeftSideBearing;

        /// <summary>
        /// Width of the glyph itself, without bearings.
        /// </summary>
        public float Width;

        /// <summary>
        /// Space after the glyph, in pixels.
        /// </summary>
        public float RightSideBearing;

        /// <summary>
        /// LeftSideBearing + Width + RightSideBearing.
        /// </summary>
        public float WidthIncludingBearings;
    }
}
