/*
 * Stores one size of a bitmap font: per-character glyph metrics keyed by char, the texture they
 * sit in, and the line and glyph spacing. It turns strings into quad meshes with one textured
 * rectangle per glyph. CalculateQuads walks the text with a pen position, calling MeasureString
 * first only when it needs the text's size for an origin or a flip.
 * CalculateQuadsToSizeWithMultiline first calls TryMeasureTextToSizeWithMultiline, which groups
 * glyphs into WordWrappedWord entries and gives each a start position; it then emits quads from
 * those entries. Load does nothing; HasLoaded and ObjectLoaded change only through actualLoad,
 * which the constructors tie to the texture handle.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Linq;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.ContentTypes
{
    public partial class TextureFontSize : ISerializableReferenceAsset, ISerializableTransformSource<SurrogateTextureFontSize>, ILoadable
    {

        /// <summary>
        /// ObjectLoaded is raised by actualLoad after HasLoaded is set to true; ObjectUnloaded is
        /// raised by Unload after it is set to false.
        /// </summary>
        public event EventHandler ObjectLoaded;
        public event EventHandler ObjectUnloaded;

        /// <summary>
        /// Both quad methods read Ref.Width and Ref.Height from this handle to build UVs, so the
        /// texture must be resolved before either is called.
        /// </summary>
        public ObjectHandle<STexture> FontTexture { get; private set; }

        /// <summary>
        /// The entries in this dictionary are referred to as glyphs, and can be thought of as single character sprites. Each glyph has its own dimensions, crop, and texture bounds.
        /// </summary>
        private readonly Dictionary<char, TextureFontGlyph> _glyphs;

        /// <summary>
        /// This method returns a copy of the dictionary of glyphs contained within this font.
        /// </summary>
        public Dictionary<char, TextureFontGlyph> GetGlyphs()
        {
            // The copy keeps the same comparer, and adding or removing entries in it does not
            // change the font's own dictionary.
            return new Dictionary<char, TextureFontGlyph>(_glyphs, _glyphs.Comparer);
        }

        /// <summary>
        /// A new list built from the constructor argument, so later changes to the caller's list do
        /// not reach it.
        /// </summary>
        public List<char> Characters { get; private set; }

        /// <summary>
        /// Used in place of any character that has no glyph. The layout methods index the glyph
        /// dictionary with it directly, so when set it must be a key there or they throw
        /// KeyNotFoundException. When null, an unsupported character throws ArgumentException
        /// instead.
        /// </summary>
        public char? DefaultCharacter { get; set; }

        /// <summary>
        /// Vertical advance for each line feed, and the least height a line can have when
        /// measuring.
        /// </summary>
        public int LineSpacing { get; set; }
        /// <summary>
        /// Extra horizontal gap added before every glyph on a line except the first in
        /// CalculateQuads and MeasureString, and before every entry in the word-wrap pass.
        /// </summary>
        public float Spacing { get; set; }

        public int FontSize { get; set; }

        public ulong SerializedAssetId
        {
            get;
            set;
        }

        /// <summary>
        /// Set once by the constructors and exposed through OriginSystemProvider; the quad methods
        /// use the provider passed to them instead.
        /// </summary>
        private ISystemProvider systemProvider;

        public ISystemProvider OriginSystemProvider { get { return systemProvider; } }

        /// <summary>
        /// Only actualLoad sets this to true, and only Unload sets it to false.
        /// </summary>
        public bool HasLoaded { get; private set; }

        /// <summary>
        /// glyphBounds, cropping and kerning are parallel to characters: index i describes
        /// characters[i], so each needs at least characters.Count entries. Each kerning vector
        /// packs the left bearing in X, the glyph width in Y and the right bearing in Z; for
        /// example (1, 8, 2) gives WidthIncludingBearings 11. A null defaultCharacter is replaced
        /// by '*' here.
        /// </summary>
        internal TextureFontSize(ObjectHandle<STexture> fontTexture, int fontSize, List<Rectangle> glyphBounds, List<Rectangle> cropping, List<char> characters, int lineSpacing, float spacing, List<Vector3> kerning, char? defaultCharacter, ISystemProvider systemProvider)
        {
            Characters = new List<char>(characters.ToArray());
            FontSize = fontSize;
            FontTexture = fontTexture;
            LineSpacing = lineSpacing;
            Spacing = spacing;

            DefaultCharacter = defaultCharacter;
            if (!DefaultCharacter.HasValue)
            {
                DefaultCharacter = '*';
            }

            this.systemProvider = systemProvider;

            // Add throws ArgumentException if characters holds the same char twice.
            _glyphs = new Dictionary<char, TextureFontGlyph>(characters.Count, CharComparer.Default);
            for (int i = 0; i < characters.Count; i++)
            {
                TextureFontGlyph glyph = new TextureFontGlyph()
                {
                    BoundsInTexture = glyphBounds[i],
                    Cropping = cropping[i],
                    Character = characters[i],
                    LeftSideBearing = kerning[i].X,
                    Width = kerning[i].Y,
                    RightSideBearing = kerning[i].Z,
                    WidthIncludingBearings = kerning[i].X + kerning[i].Y + kerning[i].Z
                };
                _glyphs.Add(glyph.Character, glyph);
            }

            // The definition is not kept in a field; it ties actualLoad to the FontTexture handle,
            // and this is the only way the class reaches actualLoad.
            DependentHandleMethodDefinition newDependencyMethod = new DependentHandleMethodDefinition(new List<ObjectHandle>() { FontTexture }, actualLoad, true, true, systemProvider);
        }

        internal TextureFontSize(ObjectHandle<STexture> fontTexture, int fontSize, List<char> characters, int lineSpacing,
            float spacing, char? defaultCharacter, Dictionary<char, TextureFontGlyph> glyphs, ISystemProvider systemProvider)
        {
            // Unlike the other constructor, this one leaves DefaultCharacter null when none is
            // given, so unsupported characters throw rather than fall back.
            Characters = new List<char>(characters.ToArray());
            FontSize = fontSize;
            FontTexture = fontTexture;
            LineSpacing = lineSpacing;
            Spacing = spacing;
            DefaultCharacter = defaultCharacter;

            // The caller's dictionary is stored as it is, not copied, so the caller and this font
            // share it along with whatever comparer it was built with.
            _glyphs = glyphs;

            DependentHandleMethodDefinition newDependencyMethod = new DependentHandleMethodDefinition(new List<ObjectHandle>() { FontTexture }, actualLoad, true, true, systemProvider);
        }

        #region Distance Field Quad Calculation

        /// <summary>
        /// Builds four vertices and six indices per glyph, in font pixel units scaled by
        /// PixelsPerUnit. X grows to the right and each new line moves Y negative. origin is a
        /// fraction of the measured size: (0, 0) keeps the first line's top-left at zero, and (0.5,
        /// 0.5) centres the text on zero.
        /// </summary>
        public void CalculateQuads(string text, float PixelsPerUnit, Vector2 origin, bool flippedHorz, bool flippedVert, out VertexArray verts, out IndexArray indices, ISystemProvider systemProvider)
        {

            Vector2 textOrigin = Vector2.Zero;
            Vector2 localScaling = Vector2.One;

            // Measuring is skipped when there is no origin or flip, because the size is used only
            // in this block.
            if (flippedVert || flippedHorz || !origin.Equals(Vector2.Zero))
            {
                Vector2 size;
                MeasureString(text, out size);

                // Converts the fraction to units; for example, origin (0.5, 1) with size (40, 20)
                // becomes (20, 20).
                origin = origin * size;

                if (flippedHorz)
                {
                    localScaling.X *= -1f;
                    textOrigin.X = -size.X;
                }

                if (flippedVert)
                {
                    localScaling.Y *= -1f;
                    textOrigin.Y = LineSpacing - size.Y;
                }
            }

            TextureFontGlyph? defaultGlyph = null;
            if (DefaultCharacter != null)
            {
                // Looked up once, before the loop, and reused for every character that has no
                // glyph.
                defaultGlyph = _glyphs[DefaultCharacter.Value];
            }

            TextureFontGlyph glyph = TextureFontGlyph.Empty;
            Vector2 currentPosition = Vector2.Zero;

            bool isFirstOnLine = true;
            List<Vector3> points = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<Color> colors = new List<Color>();
            List<short> indicesList = new List<short>();

            // Distance field bounds stuff
            float uvW = 1f / FontTexture.Ref.Width;
            // Reciprocals turn pixel bounds into 0..1 texture coordinates; for example, with a
            // width of 512, a Left of 128 gives U 0.25.
            float uvH = 1f / FontTexture.Ref.Height;

            // Counts the quads emitted so far; quad n uses vertices 4n to 4n+3. Because indices
            // are 16-bit shorts, index values stay in range only up to 8191 glyphs.
            int currentCharCount = 0;

            for (int i = 0; i < text.Length; i++)
            {

                char character = text[i];

                // Is this a carriage return?
                if (character == '\r')
                {
                    // Carriage returns are dropped, so a CRLF pair breaks the line once, on the
                    // '\n'.
                    continue;
                }

                // Is this a line feed?
                if (character == '\n')
                {
                    // The pen returns to X 0 and moves down one line; down is negative Y here,
                    // while MeasureString counts lines in positive Y.
                    currentPosition.X = 0.0f;
                    currentPosition.Y -= LineSpacing;
                    isFirstOnLine = true;
                    continue;
                }

                // The default glyph stands in for a missing character, so its metrics and texture
                // region are used at that position.
                if (!_glyphs.TryGetValue(character, out glyph))
                {
                    if (!defaultGlyph.HasValue)
                    {
                        throw new ArgumentException("Font does not have a character for " + character, "text");
                    }

                    // use the default character instead
                    glyph = defaultGlyph.Value;
                }

                if (isFirstOnLine)
                {
                    // The first glyph on a line starts at its left bearing, but a negative bearing
                    // is clamped to 0 so the line never begins left of zero.
                    currentPosition.X = Math.Max(glyph.LeftSideBearing, 0.0f);
                    isFirstOnLine = false;
                }
                else
                {
                    // Later glyphs add Spacing plus their left bearing; a negative bearing pulls
                    // the glyph back toward the one before it.
                    currentPosition.X += Spacing + glyph.LeftSideBearing;
                }

                // Calculate this glyph's translation
                Vector2 globalPosition = currentPosition;

                // Cropping offsets place the glyph's pixels inside its cell. Y is subtracted
                // because downward is negative in this space.
                globalPosition.X += glyph.Cropping.X;
                globalPosition.Y -= glyph.Cropping.Y;

                // Origin

                Vector2 glyphOrigin = new Vector2(globalPosition.X, globalPosition.Y);
                // The opposite corner lies one texture-bounds width to the right and one height
                // downward.
                Vector2 glyphCornerOrigin = new Vector2(globalPosition.X + glyph.BoundsInTexture.Width, globalPosition.Y - glyph.BoundsInTexture.Height);

                // Translate the origins by the intended origin

                glyphOrigin = Vector2.Transform(glyphOrigin, Matrix.CreateTranslation(-origin.X, origin.Y, 0f));
                // Shifts left by origin.X and up by origin.Y, so the chosen origin point lands at
                // zero; for example, with origin (20, 10) a corner at (0, 0) moves to (-20, 10).
                glyphCornerOrigin = Vector2.Transform(glyphCornerOrigin, Matrix.CreateTranslation(-origin.X, origin.Y, 0f));

                // Flipped Scale

                glyphOrigin = Vector2.Transform(glyphOrigin, Matrix.CreateScale(localScaling.X, localScaling.Y, 1f));
                // Scaling by -1 after the translation mirrors the glyph about the origin point
                // rather than about the text's corner.
                glyphCornerOrigin = Vector2.Transform(glyphCornerOrigin, Matrix.CreateScale(localScaling.X, localScaling.Y, 1f));

                // Points

                points.Add(new Vector3(glyphOrigin.X, glyphOrigin.Y, 0f) * PixelsPerUnit);
                // Vertex order is top-left, top-right, bottom-left, bottom-right, and the UVs and
                // indices below depend on this order.
                points.Add(new Vector3(glyphCornerOrigin.X, glyphOrigin.Y, 0f) * PixelsPerUnit);
                points.Add(new Vector3(glyphOrigin.X, glyphCornerOrigin.Y, 0f) * PixelsPerUnit);
                points.Add(new Vector3(glyphCornerOrigin.X, glyphCornerOrigin.Y, 0f) * PixelsPerUnit);

                // The UVs follow the same corner order, with the top edge of the bounds matched to
                // the top vertices.
                uvs.Add(new Vector2(uvW * glyph.BoundsInTexture.Left, uvH * glyph.BoundsInTexture.Top));
                uvs.Add(new Vector2(uvW * glyph.BoundsInTexture.Right, uvH * glyph.BoundsInTexture.Top));
                uvs.Add(new Vector2(uvW * glyph.BoundsInTexture.Left, uvH * (glyph.BoundsInTexture.Bottom)));
                uvs.Add(new Vector2(uvW * glyph.BoundsInTexture.Right, uvH * (glyph.BoundsInTexture.Bottom)));

                // Every vertex is white, so any tint must come from elsewhere at draw time.
                colors.Add(Color.White);
                colors.Add(Color.White);
                colors.Add(Color.White);
                colors.Add(Color.White);

                // Two triangles, (0,1,2) and (2,1,3), share the 1–2 diagonal; for the fourth
                // glyph, base 12, the indices are 12, 13, 14, 14, 13, 15.
                indicesList.Add((short)((currentCharCount * 4)));
                indicesList.Add((short)((currentCharCount * 4) + 1));
                indicesList.Add((short)((currentCharCount * 4) + 2));
                indicesList.Add((short)((currentCharCount * 4) + 2));
                indicesList.Add((short)((currentCharCount * 4) + 1));
                indicesList.Add((short)((currentCharCount * 4) + 3));

                // Advances past the glyph body and its right bearing; the next glyph's Spacing and
                // left bearing are added at the start of its own iteration.
                currentPosition.X += glyph.Width + glyph.RightSideBearing;

                currentCharCount++;
            }

            // Each character that is not a line break contributes exactly four entries to every
            // array, so points, colors and uvs stay index-aligned.
            verts = VertexArray.ConstructFromArrays(points.ToArray(), colors.ToArray(), uvs.ToArray(), BufferUsage.None, systemProvider);
            indices = IndexArray.IndexArrayFromData(IndexElementSize.SixteenBits, indicesList.ToArray(), BufferUsage.None, systemProvider);
        }

        /// <summary>
        /// Returns the unscaled size in the same units that CalculateQuads uses, but with lines
        /// counted in positive Y. A string of only "\r" gives (0, LineSpacing), and "\n" alone
        /// gives (0, 2 × LineSpacing).
        /// </summary>
        public void MeasureString(string text, out Vector2 size)
        {
            if (text.Length == 0)
            {
                size = Vector2.Zero;
                return;
            }

            float fWidth = 0.0f;
            // Holds the height of the current line only and is reset at each line feed. Earlier
            // lines each add exactly LineSpacing, so only glyphs on the last line can raise the
            // total past that.
            float fHeight = LineSpacing;

            TextureFontGlyph? defaultGlyph = null;
            if (DefaultCharacter != null)
                defaultGlyph = _glyphs[this.DefaultCharacter.Value];

            TextureFontGlyph glyph = TextureFontGlyph.Empty;
            Vector2 currentPos = Vector2.Zero;
            bool IsNewLine = true;

            for (int i = 0; i < text.Length; i++)
            {
                char character = text[i];

                // Is this a carriage return?
                if (character == '\r')
                    continue;

                // Is this a line feed?
                if (character == '\n')
                {
                    fHeight = LineSpacing;
                    currentPos.X = 0;
                    currentPos.Y += LineSpacing;
                    IsNewLine = true;
                    continue;
                }

                //Check if we need to use the default glyph
                if (!_glyphs.TryGetValue(character, out glyph))
                {
                    if (defaultGlyph == null)
                        throw new ArgumentException("The font doesn't support character " + character, "text");

                    glyph = defaultGlyph.Value;
                }

                //If this is the start of a new line, only use the left side bearing.
                if (IsNewLine)
                {
                    // The same clamp as in CalculateQuads keeps the measured pen in step with
                    // where the quads are placed.
                    currentPos.X = Math.Max(glyph.LeftSideBearing, 0);
                    IsNewLine = false;
                }
                else
                {
                    //Adjust the width, to accomodate the kerning
                    currentPos.X += Spacing + glyph.LeftSideBearing;
                }

                //Calculate the width without bearings, but not the RightBearing, as this will be added only if needed, such as on the laststring iteration
                currentPos.X += glyph.Width;

                // Only a positive right bearing widens the text. For example, with the pen at 30
                // after the glyph body, a bearing of 3 gives a candidate of 33, while a bearing of
                // -2 gives 30.
                float fW = currentPos.X + Math.Max(glyph.RightSideBearing, 0);
                // fWidth is the widest line seen, not the width of the last line.
                if (fW > fWidth)
                    fWidth = fW;

                //Add RightSideBearing
                currentPos.X += glyph.RightSideBearing;

                //Reset max Height if needed
                if (glyph.Cropping.Height > fHeight)
                    fHeight = glyph.Cropping.Height;
            }

            // Width is the longest line, independent of how many lines there are.
            size.X = fWidth;
            // For example, with "ab\ncd", LineSpacing 20 and glyphs no taller than 20, Y is 20
            // from the line feed plus 20 for the last line, which gives 40.
            size.Y = currentPos.Y + fHeight;
        }

        #endregion

        #region Multiline & Word Wrap

        /// <summary>
        /// sizeToFit is in scaled units and is divided by PixelsPerUnit before measuring. The
        /// measurement's boolean result is not checked, so quads are built from wordPositions even
        /// when the text does not fit.
        /// </summary>
        public void CalculateQuadsToSizeWithMultiline(string text, float PixelsPerUnit, Vector2 origin, Vector2 sizeToFit, bool flippedHorz, bool flippedVert, out VertexArray verts, out IndexArray indices, ISystemProvider systemProvider)
        {

            Vector2 textOrigin = Vector2.Zero;
            Vector2 localScaling = Vector2.One;

            List<WordWrappedWord> wordPositions = null;

            Vector2 actualSize;
            // When the text does not fit, actualSize comes back as zero, so the origin fraction
            // below scales to zero.
            TryMeasureTextToSizeWithMultiline(text, sizeToFit / PixelsPerUnit, out actualSize, out wordPositions);

            if (flippedVert || flippedHorz || !origin.Equals(Vector2.Zero))
            {
                // Unlike CalculateQuads, this uses the wrapped block's extent from
                // TryMeasureTextToSizeWithMultiline instead of MeasureString.
                origin = origin * actualSize;

                if (flippedHorz)
                {
                    localScaling.X *= -1f;
                    textOrigin.X = -actualSize.X;
                }

                if (flippedVert)
                {
                    localScaling.Y *= -1f;
                    textOrigin.Y = LineSpacing - actualSize.Y;
                }
            }

            TextureFontGlyph? defaultGlyph = null;
            if (DefaultCharacter != null)
            {
                defaultGlyph = _glyphs[DefaultCharacter.Value];
            }

            TextureFontGlyph glyph = TextureFontGlyph.Empty;

            bool isFirstOnLine = true;
            List<Vector3> points = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<Color> colors = new List<Color>();
            List<short> indicesList = new List<short>();

            // Distance field bounds stuff
            float uvW = 1f / FontTexture.Ref.Width;
            float uvH = 1f / FontTexture.Ref.Height;

            int currentCharCount = 0;

            for (int i = 0; i < wordPositions.Count; i++)
            {
                WordWrappedWord word = wordPositions[i];
                // Word start positions count Y downward as positive; negating Y moves them into
                // the quad space, where lower rows are more negative.
                Vector2 currentPosition = new Vector2(word.StartPosition.X, -word.StartPosition.Y);

                for (int j = 0; j < word.Glyphs.Count; j++)
                {

                    glyph = word.Glyphs[j];
                    // The relative X already contains the glyph's left bearing and the Spacing
                    // before it, so no pen is advanced here; the relative Y is always zero.
                    Vector2 glyphRelativePos = word.GlyphRelataivePositions[j];

                    // Calculate this glyph's translation
                    Vector2 globalPosition = currentPosition + new Vector2(glyphRelativePos.X, -glyphRelativePos.Y);

                    // The cropping, corner, origin and flip steps from here on match
                    // CalculateQuads glyph for glyph.
                    globalPosition.X += glyph.Cropping.X;
                    globalPosition.Y -= glyph.Cropping.Y;

                    // Origin

                    Vector2 glyphOrigin = new Vector2(globalPosition.X, globalPosition.Y);
                    Vector2 glyphCornerOrigin = new Vector2(globalPosition.X + glyph.BoundsInTexture.Width, globalPosition.Y - glyph.BoundsInTexture.Height);

                    // Translate the origins by the intended origin

                    glyphOrigin = Vector2.Transform(glyphOrigin, Matrix.CreateTranslation(-origin.X, origin.Y, 0f));
                    // origin is the same for every glyph, so the whole block shifts together.
                    glyphCornerOrigin = Vector2.Transform(glyphCornerOrigin, Matrix.CreateTranslation(-origin.X, origin.Y, 0f));

                    // Flipped Scale

                    glyphOrigin = Vector2.Transform(glyphOrigin, Matrix.CreateScale(localScaling.X, localScaling.Y, 1f));
                    glyphCornerOrigin = Vector2.Transform(glyphCornerOrigin, Matrix.CreateScale(localScaling.X, localScaling.Y, 1f));

                    // Points
                    points.Add(new Vector3(glyphOrigin.X, glyphOrigin.Y, 0f) * PixelsPerUnit);
                    points.Add(new Vector3(glyphCornerOrigin.X, glyphOrigin.Y, 0f) * PixelsPerUnit);
                    points.Add(new Vector3(glyphOrigin.X, glyphCornerOrigin.Y, 0f) * PixelsPerUnit);
                    points.Add(new Vector3(glyphCornerOrigin.X, glyphCornerOrigin.Y, 0f) * PixelsPerUnit);

                    uvs.Add(new Vector2(uvW * glyph.BoundsInTexture.Left, uvH * glyph.BoundsInTexture.Top));
                    uvs.Add(new Vector2(uvW * glyph.BoundsInTexture.Right, uvH * glyph.BoundsInTexture.Top));
                    uvs.Add(new Vector2(uvW * glyph.BoundsInTexture.Left, uvH * (glyph.BoundsInTexture.Bottom)));
                    uvs.Add(new Vector2(uvW * glyph.BoundsInTexture.Right, uvH * (glyph.BoundsInTexture.Bottom)));

                    colors.Add(Color.White);
                    colors.Add(Color.White);
                    colors.Add(Color.White);
                    colors.Add(Color.White);

                    indicesList.Add((short)((currentCharCount * 4)));
                    indicesList.Add((short)((currentCharCount * 4) + 1));
                    indicesList.Add((short)((currentCharCount * 4) + 2));
                    indicesList.Add((short)((currentCharCount * 4) + 2));
                    indicesList.Add((short)((currentCharCount * 4) + 1));
                    indicesList.Add((short)((currentCharCount * 4) + 3));

                    // Whitespace entries also produce quads, so currentCharCount counts spaces
                    // too, and the 16-bit index range applies the same way.
                    currentCharCount++;
                }
            }

            verts = VertexArray.ConstructFromArrays(points.ToArray(), colors.ToArray(), uvs.ToArray(), BufferUsage.None, systemProvider);
            indices = IndexArray.IndexArrayFromData(IndexElementSize.SixteenBits, indicesList.ToArray(), BufferUsage.None, systemProvider);
        }

        /// <summary>
        /// Two passes. The first splits the text at '\n' into lines and each line into entries:
        /// runs of non-whitespace glyphs, or single whitespace glyphs. The second places entries
        /// from left to right, wrapping to a new row when an entry would pass size.X. Returns false
        /// if the total height exceeds size.Y or if any entry was too wide for an empty row;
        /// wordPositions is filled either way.
        /// </summary>
        public bool TryMeasureTextToSizeWithMultiline(string text, Vector2 size, out Vector2 actualSize, out List<WordWrappedWord> wordPositions)
        {
            // actualSize is only overwritten on success, so it stays zero when the method returns
            // false.
            actualSize = Vector2.Zero;

            TextureFontGlyph? defaultGlyph = null;
            if (DefaultCharacter != null)
                defaultGlyph = _glyphs[this.DefaultCharacter.Value];

            Vector2 currentPosition = Vector2.Zero;

            //Populate the list of word wrapped words
            List<List<WordWrappedWord>> wordWrappedWords = new List<List<WordWrappedWord>>();
            List<WordWrappedWord> currentLine = new List<WordWrappedWord>();
            WordWrappedWord currentWord = null;
            wordPositions = new List<WordWrappedWord>();

            // The first line is added before the loop, so text without line feeds still has one
            // line, and empty text gives one empty line.
            wordWrappedWords.Add(currentLine);

            TextureFontGlyph glyph = TextureFontGlyph.Empty;
            // 1st pass, populate the word wrapped words list

            for (int i = 0; i < text.Length; i++)
            {

                char character = text[i];

                // Is this a carriage return?
                if (character == '\r')
                {
                    continue;
                }

                // Is this a line feed?
                if (character == '\n')
                {
                    //Add a new line
                    currentWord = null;
                    // currentWord is cleared so a word never continues across a line feed.
                    currentLine = new List<WordWrappedWord>();
                    wordWrappedWords.Add(currentLine);
                    continue;
                }
                // Sets the glyph for the character
                if (!_glyphs.TryGetValue(character, out glyph))
                {
                    if (!defaultGlyph.HasValue)
                    {
                        throw new ArgumentException("The font doesn't support character " + character, "text");
                    }

                    glyph = defaultGlyph.Value;
                }

                // The test uses the glyph's character, so a missing character replaced by the
                // default glyph is treated as whitespace or not according to the default
                // character.
                if (char.IsWhiteSpace(glyph.Character))
                {
                    currentWord = null;
                    // Whitespace entries are never stored in currentWord, so consecutive spaces
                    // become separate entries and a row can wrap at any of them.
                    currentLine.Add(new WordWrappedWord(glyph, Spacing));
                }
                else if (currentWord == null)
                {
                    currentWord = new WordWrappedWord(glyph, Spacing);
                    currentLine.Add(currentWord);
                }
                else
                {
                    // Consecutive non-whitespace glyphs join the same entry, so a word is placed,
                    // and wrapped, as one unit.
                    currentWord.AddCharacter(glyph, Spacing);
                }

            }

            // 2nd pass, calculate positions and see if we're within the wanted size
            float currLineMaxY = LineSpacing;

            // X is the pen within the row; Y is the top of the current row and collects row
            // heights across lines and wraps.
            Vector2 currentLinePos = Vector2.Zero;
            bool atStartOfNewLine = true;

            // Once set, the method returns false, even though every entry is still placed.
            bool requiredNewLine = false;

            // Holds the largest pen X and Y reached, and becomes actualSize on success.
            Vector2 maximumPos = Vector2.Zero;

            for (int x = 0; x < wordWrappedWords.Count; x++)
            {
                // Reset to the beginning of a new line
                List<WordWrappedWord> line = wordWrappedWords[x];

                // Each text line starts a new row at X 0, below the previous one.
                currentLinePos.X = 0;
                atStartOfNewLine = true;

                // A row is at least LineSpacing tall and grows to its tallest entry.
                currLineMaxY = LineSpacing;

                for (int y = 0; y < line.Count; y++)
                {

                    WordWrappedWord currentWordThingy = line[y];

                    //Check if we can fit it
                    float wordWidthWithSpace = Spacing + currentWordThingy.Dimensions.X;
                    // Every entry, including the first in a row, costs Spacing.
                    // wordWidthWithoutOffsetSpace is the distance from the pen to where the entry
                    // starts; wordWidthWithSpace also includes the entry's width.
                    float wordWidthWithoutOffsetSpace = Spacing;

                    if (atStartOfNewLine)
                    {
                        // At row start a negative first-glyph bearing is cancelled out. For
                        // example, with the pen at 0, Spacing 1, bearing -2 and width 10, the
                        // entry starts at 3, its first glyph is drawn at 1, and the pen moves to
                        // 13.
                        wordWidthWithSpace += currentWordThingy.LeftSideOffset;
                        wordWidthWithoutOffsetSpace += currentWordThingy.LeftSideOffset;
                    }

                    // Only width is tested per entry; height is checked once at the end against
                    // the summed rows.
                    if (currentLinePos.X + wordWidthWithSpace > size.X) // We can't fit, yikes
                    {
                        // An entry too wide even for an empty row is placed anyway, running past
                        // size.X, and the result is marked as not fitting.
                        if (atStartOfNewLine) // We have to break a single line anyway
                        {
                            requiredNewLine = true;
                            atStartOfNewLine = false;

                            currentWordThingy.StartPosition = currentLinePos + new Vector2(wordWidthWithoutOffsetSpace, 0);
                            currentLinePos = currentLinePos + new Vector2(wordWidthWithSpace, 0);

                            currLineMaxY = Math.Max(currLineMaxY, currentWordThingy.Dimensions.Y);

                            wordPositions.Add(currentWordThingy);
                        }
                        else // We can just move down and start a new line w/ this word
                        {
                            // Moves down by the tallest entry in the row and retries the same
                            // entry; with atStartOfNewLine now true, the retry is placed in one
                            // branch or the other, so it cannot loop forever.
                            currentLinePos.Y += currLineMaxY;
                            currLineMaxY = LineSpacing;
                            currentLinePos.X = 0;
                            atStartOfNewLine = true;
                            // A space that does not fit also wraps, so it begins the next row.
                            y--; // whoaaaa
                            continue;
                        }
                    }
                    else // Sweet, we have space
                    {
                        atStartOfNewLine = false;

                        // Add in the left side offset, if any, which will land us exactly at the left side bearing
                        currentWordThingy.StartPosition = currentLinePos + new Vector2(wordWidthWithoutOffsetSpace, 0);
                        currentLinePos = currentLinePos + new Vector2(wordWidthWithSpace, 0);

                        // The row height is updated after placement so the next wrap or line
                        // advance moves down by the tallest entry.
                        currLineMaxY = Math.Max(currLineMaxY, currentWordThingy.Dimensions.Y);

                        // wordPositions is in placement order, which is the text order with line
                        // feeds dropped.
                        wordPositions.Add(currentWordThingy); //Again, this isn't a guarantee that these will wind up in... a rational order, good lord.
                    }

                    //See if this is our new max for x and y
                    maximumPos.X = Math.Max(maximumPos.X, currentLinePos.X);
                    // Y here is the top of the current row and does not include that row's height;
                    // the update after the row loop adds it.
                    maximumPos.Y = Math.Max(maximumPos.Y, currentLinePos.Y);
                }

                //Drop to the next line when we move to another one
                currentLinePos.Y += currLineMaxY;

                //See if this is our new max for x and y
                maximumPos.X = Math.Max(maximumPos.X, currentLinePos.X);
                // After a text line, Y includes that line's last row, so maximumPos.Y ends as the
                // total height; for example, two single-row lines with LineSpacing 20 give 40.
                maximumPos.Y = Math.Max(maximumPos.Y, currentLinePos.Y);
            }

            // currentLinePos.Y is the bottom of the last row at this point, so the whole block's
            // height is compared against size.Y.
            if (currentLinePos.Y > size.Y || requiredNewLine)
            {
                return false;
            }
            else
            {
                // maximumPos.X includes the Spacing placed before each entry, so it can be wider
                // than the sum of the glyphs themselves.
                actualSize = maximumPos;
                return true;
            }
        }

        /// <summary>
        /// One run of glyphs placed as a unit. Glyph offsets are relative to StartPosition, which
        /// only TryMeasureTextToSizeWithMultiline assigns.
        /// </summary>
        public class WordWrappedWord
        {

            public string Word { get; set; }
            public List<TextureFontGlyph> Glyphs { get; set; }

            /// <summary>
            /// Holds one entry per glyph in Glyphs, in the same order. X includes the glyph's left
            /// bearing and the Spacing before it; Y is always zero.
            /// </summary>
            public List<Vector2> GlyphRelataivePositions { get; set; }

            /// <summary>
            /// X runs from the word start to the end of the last glyph, counting only a positive
            /// right bearing; Y is the tallest cropping height.
            /// </summary>
            public Vector2 Dimensions { get; set; }

            /// <summary>
            /// The amount a negative first-glyph bearing reaches left of the start; the wrap pass
            /// adds it at row start.
            /// </summary>
            public float LeftSideOffset { get; set; }

            public Vector2 StartPosition { get; set; }

            public WordWrappedWord(TextureFontGlyph startingGlyph, float spacing)
            {
                Word = startingGlyph.Character + "";
                StartPosition = Vector2.Zero;
                Glyphs = new List<TextureFontGlyph>();
                Glyphs.Add(startingGlyph);

                GlyphRelataivePositions = new List<Vector2>();
                // For example, a bearing of -2, width 8 and right bearing 1 give X 7; a right
                // bearing of -1 would give 6.
                Dimensions = new Vector2(startingGlyph.LeftSideBearing + startingGlyph.Width + Math.Max(startingGlyph.RightSideBearing, 0), startingGlyph.Cropping.Height);

                // If we have a left side offset, then that becomes our real left bearing for the width calculation
                LeftSideOffset = 0;
                if (startingGlyph.LeftSideBearing < 0)
                {
                    LeftSideOffset = -startingGlyph.LeftSideBearing;
                }

                float currXPos = startingGlyph.LeftSideBearing;
                float currYPos = 0;

                // The first offset equals the left bearing, so after LeftSideOffset is added, a
                // negative bearing lands the glyph exactly on the start.
                GlyphRelataivePositions.Add(new Vector2(currXPos, currYPos));
            }

            /// <summary>
            /// Places the glyph after the previous one's positive right bearing: Dimensions.X
            /// before this update marks that edge. A negative right bearing on the previous glyph
            /// does not pull this one left, unlike in CalculateQuads.
            /// </summary>
            public void AddCharacter(TextureFontGlyph glyph, float spacing)
            {
                Word += glyph.Character + "";

                // For example, with Dimensions.X 7, spacing 1 and bearing 0.5, the offset is 8.5;
                // a width of 6 and right bearing -1 then raise X to 14.5.
                float currXPos = Dimensions.X + spacing + glyph.LeftSideBearing;
                float currYPos = 0;

                GlyphRelataivePositions.Add(new Vector2(currXPos, currYPos));
                Glyphs.Add(glyph);

                Dimensions += new Vector2(spacing + glyph.LeftSideBearing, 0);
                Dimensions += new Vector2(glyph.Width, 0);
                // Never allow negative bearings to effect our dimensions. This should only matter for positioning glyphs
                Dimensions += new Vector2(Math.Max(glyph.RightSideBearing,0), 0);


                // The height only ever grows, to the tallest glyph added so far.
                Dimensions = new Vector2(Dimensions.X, Math.Max(Dimensions.Y, glyph.Cropping.Height));
            }
        }

        #endregion

        public SurrogateTextureFontSize TransformToSerializableTyped(StraySerializationContext serializationContext)
        {
            // Builds the surrogate from this instance and the context; the non-generic overload
            // below returns the same object.
            return new SurrogateTextureFontSize(this, serializationContext);
        }

        public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext)
        {
            // Satisfies the untyped interface by delegating to the typed version.
            return TransformToSerializableTyped(serializationContext);
        }

        public void Load(ISystemProvider systemProvider)
        {
            // Load has no effect; loaded state is driven only through actualLoad.
            return;
        }

        private void actualLoad(ISystemProvider systemProvider)
        {
            // HasLoaded is set before the event is raised, so handlers see the font as loaded.
            HasLoaded = true;
            ObjectLoaded?.Invoke(this, new EventArgs());
        }

        public void Unload(ISystemProvider systemProvider)
        {
            // Only state and the event change here; the texture is gathered separately through
            // AssembleUnloadGroup.
            HasLoaded = false;
            ObjectUnloaded?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// The font texture is unloaded with the font: it is made for this size alone.
        /// </summary>
        public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
        {
            // An invalid or null handle is skipped, since there is no Ref to add.
            if (FontTexture != null && FontTexture.ReferenceIsValid)
                allToUnload.Add(FontTexture.Ref);
        }

        public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
            // The handle is added even when its reference is not valid, unlike in
            // AssembleUnloadGroup.
            if (FontTexture != null)
                allHandlesOwned.Add(FontTexture);
        }

        /// <summary>
        /// The texture handle is disposed by the asset cache; nothing else is held.
        /// </summary>
        public void HandleAssetUnloaded()
        {
        }

        /// <summary>
        /// Equality is plain char comparison; the hash copies the 16-bit char into both halves of
        /// the int, so each distinct char has its own hash.
        /// </summary>
        private class CharComparer : IEqualityComparer<char>
        {
            /// <summary>
            /// Shared, stateless instance used by the first constructor's dictionary.
            /// </summary>
            public static readonly CharComparer Default = new CharComparer();

            public bool Equals(char x, char y)
            {
                return x == y;
            }

            public int GetHashCode(char b)
            {
                return b | (b << 16);
            }
        }
    }

}
