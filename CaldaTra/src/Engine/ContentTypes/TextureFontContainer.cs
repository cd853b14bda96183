/*
 * Holds a set of texture font sizes, picks the largest size whose rendered text fits a given box,
 * and has that size build the vertex and index arrays for drawing. The constructor passes
 * actualLoad to a dependent-handle definition along with the input handles. Load itself does
 * nothing, so FontsBySize and sortedFontSizes stay null until actualLoad runs, and the text
 * methods must not be called before then. Both text methods walk the sizes from largest to
 * smallest and fall back to the smallest size when none fits. Unloading puts the owned font sizes
 * in the same unload group as the container.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;

namespace CaldaTra.Engine.ContentTypes
{
    public class TextureFontContainer : ISerializableReferenceAsset, IFontAsset, ILoadable, ISerializableTransformSource<SurrogateTextureFontContainer>, ISerializableTransformSource
    {

        #region Fields

        /// <summary>
        /// Passed to every quad calculation and exposed through OriginSystemProvider.
        /// </summary>
        private ISystemProvider systemProvider;

        /// <summary>
        /// The fonts keyed by pixel size.
        /// </summary>
        public Dictionary<int, ObjectHandle<TextureFontSize>> FontsBySize { get; private set; }

        /// <summary>
        /// Keeps the constructor's handles in their given order; actualLoad, AssembleUnloadGroup
        /// and RetrieveAllHandles all read from it.
        /// </summary>
        private List<ObjectHandle<TextureFontSize>> initialFonts;

        /// <summary>
        /// Pixel sizes in ascending order after actualLoad, used as keys into FontsBySize.
        /// </summary>
        private List<int> sortedFontSizes;

        public event EventHandler ObjectLoaded;

        public bool HasLoaded { get; private set; }

        public event EventHandler ObjectUnloaded;

        public ulong SerializedAssetId { get; set; }

        public ISystemProvider OriginSystemProvider
        {
            get
            {
                return systemProvider;
            }
        }

        #endregion

        #region Admin

        internal TextureFontContainer(List<ObjectHandle<TextureFontSize>> inputFontsBySize, ISystemProvider systemProvider)
        {
            // Copies the list, so later changes to the caller's list do not alter the fonts this
            // container owns.
            initialFonts = new List<ObjectHandle<TextureFontSize>>(inputFontsBySize);

            this.systemProvider = systemProvider;

            // Hands over actualLoad with the same handles, so the size tables can be built only
            // once those font sizes are available.
            DependentHandleMethodDefinition method = new DependentHandleMethodDefinition(inputFontsBySize, actualLoad, true, true, systemProvider);
        }

        #endregion

        #region Font Methods

        public void GetVerticesForText(string text, Vector2 origin, Vector2 maxDimensions, out VertexArray verts, out IndexArray indices, out ObjectHandle<STexture> fontTexture, out Vector2 textSize)
        {
            GetVerticesForText(text, origin, maxDimensions, false, false, out verts, out indices, out fontTexture, out textSize);
        }

        public void GetVerticesForText(string text, Vector2 origin, Vector2 maxDimensions, bool flippedHorizontal, bool flippedVertical, out VertexArray verts, out IndexArray indices, out ObjectHandle<STexture> fontTexture, out Vector2 textSize)
        {
            // The default of 0.01 means 100 font pixels measure as 1 unit.
            GetVerticesForText(text, origin, maxDimensions, flippedHorizontal, flippedVertical, 0.01f, out verts, out indices, out fontTexture, out textSize);
        }

        public void GetVerticesForText(string text, Vector2 origin, Vector2 maxDimensions, bool flippedHorizontal, bool flippedVertical, float pixelsPerUnit, out VertexArray verts, out IndexArray indices, out ObjectHandle<STexture> fontTexture, out Vector2 textSize)
        {
            // Example: sizes [12, 24, 48], maxDimensions (2, 1), pixelsPerUnit 0.01. Size 48
            // measures 300x60 px, which is 3x0.6 units and fails on X. Size 24 measures 150x30 px,
            // which is 1.5x0.3 units and fits, so it is chosen.
            for (int i = sortedFontSizes.Count - 1; i >= 0; i--)
            {
                Vector2 thisTextSize;
                FontsBySize[sortedFontSizes[i]].Ref.MeasureString(text, out thisTextSize);
                thisTextSize *= pixelsPerUnit;

                // Both comparisons are strict. When i is 0 the smallest size is used even if it
                // overflows, so the returned textSize can exceed maxDimensions.
                if ((thisTextSize.X < maxDimensions.X && thisTextSize.Y < maxDimensions.Y) || i == 0)
                {
                    FontsBySize[sortedFontSizes[i]].Ref.CalculateQuads(text, pixelsPerUnit, origin, flippedHorizontal, flippedVertical, out verts, out indices, systemProvider);
                    fontTexture = FontsBySize[sortedFontSizes[i]].Ref.FontTexture;

                    textSize = thisTextSize;
                    return;
                }
            }
            // Reached only when no font sizes were loaded, so every output is empty.
            verts = null;
            indices = null;
            fontTexture = null;
            textSize = Vector2.Zero;
        }

        public void GetVerticesForMultilineText(string text, Vector2 origin, Vector2 maxDimensions, out VertexArray verts, out IndexArray indices, out ObjectHandle<STexture> fontTexture, out Vector2 textSize)
        {
            GetVerticesForMultilineText(text, origin, maxDimensions, false, false, out verts, out indices, out fontTexture, out textSize);
        }

        public void GetVerticesForMultilineText(string text, Vector2 origin, Vector2 maxDimensions, bool flippedHorizontal, bool flippedVertical, out VertexArray verts, out IndexArray indices, out ObjectHandle<STexture> fontTexture, out Vector2 textSize)
        {
            GetVerticesForMultilineText(text, origin, maxDimensions, flippedHorizontal, flippedVertical, 0.01f, out verts, out indices, out fontTexture, out textSize);
        }

        public void GetVerticesForMultilineText(string text, Vector2 origin, Vector2 maxDimensions, bool flippedHorizontal, bool flippedVertical, float pixelsPerUnit, out VertexArray verts, out IndexArray indices, out ObjectHandle<STexture> fontTexture, out Vector2 textSize)
        {
            for (int i = sortedFontSizes.Count - 1; i >= 0; i--)
            {
                Vector2 thisTextSize;
                List<TextureFontSize.WordWrappedWord> processedText;
                // Dividing converts the box from units to font pixels before measuring, e.g. 2
                // units at 0.01 becomes 200 pixels. The measured size therefore comes back in
                // pixels.
                bool fits = FontsBySize[sortedFontSizes[i]].Ref.TryMeasureTextToSizeWithMultiline(text, maxDimensions / pixelsPerUnit, out thisTextSize, out processedText);

                if (fits || i == 0)
                {
                    // Receives the unscaled maxDimensions together with pixelsPerUnit, unlike the
                    // measuring call above.
                    FontsBySize[sortedFontSizes[i]].Ref.CalculateQuadsToSizeWithMultiline(text, pixelsPerUnit, origin, maxDimensions, flippedHorizontal, flippedVertical, out verts, out indices, systemProvider);
                    fontTexture = FontsBySize[sortedFontSizes[i]].Ref.FontTexture;

                    // Scales the pixel measurement back into units so it matches the single-line
                    // method's output.
                    textSize = thisTextSize * pixelsPerUnit;
                    return;
                }
            }
            verts = null;
            indices = null;
            fontTexture = null;

            textSize = Vector2.Zero;
        }

        #endregion

        #region Serialization

        public SurrogateTextureFontContainer TransformToSerializableTyped(StraySerializationContext serializationContext)
        {
            return new SurrogateTextureFontContainer(this, serializationContext);
        }

        public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext)
        {
            return TransformToSerializableTyped(serializationContext);
        }

        #endregion

        #region Loading/Unloading

        public void Load(ISystemProvider systemProvider)
        {
            return; //Loading happens once the dependencies are ready, so calling Load does nothing
        }

        /// <summary>
        /// Builds the size lookup from initialFonts. Two fonts with the same FontSize make
        /// Dictionary.Add throw, which leaves HasLoaded false and skips the ObjectLoaded event.
        /// </summary>
        private void actualLoad(ISystemProvider systemProvider)
        {
            //now unravel
            FontsBySize = new Dictionary<int, ObjectHandle<TextureFontSize>>();
            sortedFontSizes = new List<int>();
            for (int i = 0; i < initialFonts.Count; i++)
            {
                sortedFontSizes.Add(initialFonts[i].Ref.FontSize);
                FontsBySize.Add(initialFonts[i].Ref.FontSize, initialFonts[i]);
            }
            // Sorting makes the reverse loops in the text methods try the largest size first,
            // whatever order the fonts were given in.
            sortedFontSizes.Sort();

            // Set before the event is raised, so handlers already see the container as loaded.
            HasLoaded = true;

            if (ObjectLoaded != null)
            {
                ObjectLoaded(this, new EventArgs());
            }
        }

        public void Unload(ISystemProvider systemProvider)
        {
            // Only clears the flag and notifies listeners; FontsBySize and sortedFontSizes are
            // left in place.
            HasLoaded = false;

            if (ObjectUnloaded != null)
            {
                ObjectUnloaded(this, new EventArgs());
            }
        }

        /// <summary>
        /// The font sizes are unloaded with the container: they are built for it alone.
        /// </summary>
        public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
        {
            for (int i = 0; i < initialFonts.Count; i++)
            {
                // Null handles and handles whose reference is no longer valid are skipped rather
                // than added.
                if (initialFonts[i] != null && initialFonts[i].ReferenceIsValid)
                {
                    allToUnload.Add(initialFonts[i].Ref);
                }
            }
        }

        public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
            // Unlike AssembleUnloadGroup, this adds every stored handle without filtering.
            allHandlesOwned.AddRange(initialFonts);
        }

        /// <summary>
        /// The font handles are disposed by the asset cache; nothing else is held.
        /// </summary>
        public void HandleAssetUnloaded()
        {
        }

        #endregion

    }
}
