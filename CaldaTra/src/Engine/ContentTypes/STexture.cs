using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using System;
using System.Linq;
using CaldaTra.Engine.Referencing;

namespace CaldaTra.Engine.ContentTypes
{
    /// <summary>
    /// Main class of the texture object. Is used to load and unload textures.
    /// </summary>
    public class STexture : ISerializableReferenceAsset, ILoadable, ISerializableTransformSource<SurrogateSTexture>, ISerializableTransformSource
    {
        private Color[] pixels;
        private TextureSamplerKey samplerKey;
        private ILogSystem Log;
        private ISystemProvider systemProvider;
        public string Name { get; private set; }
        public Texture2D Texture { get; private set; }
        public int Width { get; }
        public int Height { get; }
        public SamplerState TextureSampler { get; private set; }

        /// <summary>
        /// The preferred texture <see cref="TextureFilter"/> (<see cref="TextureSampler"/> is managed on a loaded STexture basis, meaning it is not a global case for some reason).<br/>
        /// In-engine sampler-states are also stored by SGraphics, meaning special samplerstates that are cached are recreated identically.
        /// </summary>
        public TextureFilter Filter { get { return samplerKey.Filter; } }

        /// <summary>
        /// The preferred texture <see cref="TextureAddressMode"/> for the U-axis (<see cref="TextureSampler"/> is managed on a loaded STexture basis, meaning it is not a global case for some reason).<br/>
        /// In-engine sampler-states are also stored by SGraphics, meaning special samplerstates that are cached are recreated identically.
        /// </summary>
        public TextureAddressMode AddressU { get { return samplerKey.AddressU; } }

        /// <summary>
        /// The preferred texture <see cref="TextureAddressMode"/> for the V-axis (<see cref="TextureSampler"/> is managed on a loaded STexture basis, meaning it is not a global case for some reason).<br/>
        /// In-engine sampler-states are also stored by SGraphics, meaning special samplerstates that are cached are recreated identically.
        /// </summary>
        public TextureAddressMode AddressV { get { return samplerKey.AddressV; } }

        /// <summary>
        /// The preferred texture <see cref="TextureAddressMode"/> for the W-axis (<see cref="TextureSampler"/> is managed on a loaded STexture basis, meaning it is not a global case for some reason).<br/>
        /// In-engine sampler-states are also stored by SGraphics, meaning special samplerstates that are cached are recreated identically.
        /// </summary>
        public TextureAddressMode AddressW { get { return samplerKey.AddressW; } }

        /// <summary>
        /// The serialized id the texture can be found with currently.<br/>
        /// Serialized by a master container controlling location of serializations.
        /// </summary>
        public ulong SerializedAssetId { get; set; }

        /// <summary>
        /// SystemProvider the initial Texture was created by
        /// </summary>
        public ISystemProvider OriginSystemProvider { get { return systemProvider; } }
        public bool HasLoaded { get; private set; }


        public event EventHandler ObjectLoaded;
        public event EventHandler ObjectUnloaded;
        /* Create STexture without Texture, load from memory to save RAM */
        internal STexture(string name, int width, int height, Color[] pixels, TextureSamplerKey sampler, ISystemProvider systemProvider, bool doLoad = true)
        {
            Name = name;
            Width = width;
            Height = height;

            this.pixels = pixels;
            this.systemProvider = systemProvider;

            this.samplerKey = sampler;
            Log = systemProvider.GetSystem<ILogSystem>();

            // When doLoad is false, only the CPU pixels exist. Texture and TextureSampler stay
            // null until Load is called.
            if (doLoad)
                Load(systemProvider);
        }

        /* Create STexture with direct Texture saved */
        internal STexture(string name, Texture2D textureToUse, Color[] pixels, TextureSamplerKey sampler, ISystemProvider systemProvider)
        {
            Name = name;
            Texture = textureToUse;
            Width = textureToUse.Width;
            Height = textureToUse.Height;
            this.pixels = pixels;
            this.samplerKey = sampler;
            // The sampler comes from SGraphics using samplerKey, so textures with the same key get
            // an identically built sampler state.
            TextureSampler = SGraphics.GetSamplerState(samplerKey, systemProvider.GetSystem<IGraphicsSystem>().Graphics);
            this.systemProvider = systemProvider;
            Log = systemProvider.GetSystem<ILogSystem>();

            HasLoaded = true;

            ObjectLoaded?.Invoke(this, new EventArgs());
        }

        /* Load to GPU */
        public void Load(ISystemProvider systemProvider)
        {
            // The error is only logged. Loading continues, and a new texture replaces the current
            // one.
            if (HasLoaded)
                Log.LogErrorSource("Attempting to Load STexture {0} when it's already been loaded", "Assets", Name);

            // A new texture of Width x Height is created, so pixels must hold exactly Width*Height
            // entries for SetData to accept it.
            Texture = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<NativeAssetFactory>().CreateTemporaryTexture(Width, Height);
            Texture.SetData(pixels);
            TextureSampler = SGraphics.GetSamplerState(samplerKey, systemProvider.GetSystem<IGraphicsSystem>().Graphics);
            HasLoaded = true;

            ObjectLoaded?.Invoke(this, new EventArgs());
        }

        /* Unload from GPU */
        public void Unload(ISystemProvider systemProvider)
        {
            // The texture is released through the asset factory by its Texture.Name, not by this
            // object.
            systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<NativeAssetFactory>().Unload(this.Texture.Name);
            HasLoaded = false;

            ObjectUnloaded?.Invoke(this, new EventArgs());
        }
        #region Modification
        /// <summary>
        /// Copies the given colors into the pixel data and uploads it.
        /// </summary>
        public void SetColor(params Color[] Colors)
        {
            /* if same object, the copy is skipped since the pixel data already holds the given colors. */
            if (Colors != pixels) {
                // The loop runs over pixels.Length, so Colors must hold at least that many
                // entries. Any extra entries are ignored.
                for (int i = 0; i < pixels.Length; i++) {
                    pixels[i] = Colors[i];
                }
            }
            // The upload also runs when Colors is the pixel array itself. This lets a caller edit
            // the array from GetColorArrayReference in place and then push it to the GPU.
            Texture.SetData(pixels);
        }

        /// <summary>
        /// Provided Color Point Array has to be the exact same length Color Array, otherwise an error of kind IndexOutOfRange will be thrown!
        /// </summary>
        public void SetColors(Point[] pixelsToSet, Color[] colors)
        {
            bool issetter = false;
            /* set if dirty */
            for (int i = 0; i < pixelsToSet.Length; i++) {
                int x = pixelsToSet[i].X;
                int y = pixelsToSet[i].Y;

                // Pixels are stored row by row, so point (3,2) in a texture 10 wide maps to index
                // 2*10+3 = 23. X must stay below Width and Y below Height for the index to address
                // the intended pixel.
                int index = (y * this.Width) + x;

                // Only a changed pixel marks the data dirty. If every given color already matches,
                // no upload happens at all.
                if (pixels[index] != colors[i]) {
                    issetter = true;
                    pixels[index] = colors[i];
                }
            }
            // The whole array is uploaded once after the loop rather than once per changed pixel.
            if (issetter)
                Texture.SetData(pixels);
        }

        /// <summary>
        /// Individually Sets given Pixels on their respective point. 
        /// </summary>
        /// <param name="pos">Texture2D Point at which to set given pixel</param>
        /// <param name="col">The Color of the individual Pixels</param>
        public void SetSinglePixel(Point pos, Color col)
        {
            // Same row-major index as SetColors: (3,2) with Width 10 gives 23.
            var colorPosition = (pos.Y * Width) + pos.X;

            /* Texture2D Set Color Dirty Check */
            if (pixels[colorPosition] != col) {
                pixels[colorPosition] = col;

                // Only the one element at colorPosition is sent, so the GPU copy is updated
                // without resending the whole array.
                Texture.SetData(0, new Rectangle(pos.X, pos.Y, 1, 1), new Color[1] { col }, 0, 1);
            }
        }

        /// <summary>
        /// Individually Sets Multiple Pixels on their respective points.<br/>
        /// Both parameters are required to have the same length.
        /// </summary>
        /// <param name="points">Array of Texture2D Points at which to set given pixels: SetSinglePixel(Point[0], Color[0])</param>
        /// <param name="cols">Array of Colors of the individual Pixels -> SetSinglePixel(new Point[] { new Point(0,0) }, new Color[] { Color.Red })</param>
        public void SetSinglePixels(Point[] points, Color[] cols)
        {
            // Each point is checked and uploaded on its own. The cols array must be at least as
            // long as points.
            for (int i = 0; i < points.Length; i++) {
                SetSinglePixel(points[i], cols[i]);
            }
        }

        /// <summary>
        /// Don't modify wrongly, could cause CPU, GPU sync mismatches.
        /// </summary>
        public Color[] GetColorCopy()
        {
            // ToArray returns an independent copy, so edits to it never reach the texture.
            return pixels.ToArray(); 
        }
        //Get Color of given Image 
        public Color[] GetColorArrayReference()
        {
            // This returns the live array. Writes to it change the CPU data, but the GPU texture
            // only changes after SetColor or another setter uploads.
            return pixels;
        }
        #endregion
        #region StaticUtility
        //Copy Pixels of given Area to new Pixel Array
        public static Color[] GetImageData(Color[] colorData, int width, Rectangle rectangle)
        {
            // The result is row-major with the rectangle width as its stride. A 2x3 rectangle
            // gives 6 entries, and (x=1,y=2) lands at index 1+2*2 = 5.
            Color[] color = new Color[rectangle.Width * rectangle.Height];
            //Specific Area to Cut
            for (int x = 0; x < rectangle.Width; x++)
            {
                for (int y = 0; y < rectangle.Height; y++)
                {
                    // The source index is shifted by the rectangle origin and uses the full image
                    // width as its stride. The rectangle must lie inside the image.
                    color[x + y * rectangle.Width] = colorData[x + rectangle.X + (y + rectangle.Y) * width];
                }
            }
            return color;
        }
        #endregion

        public SurrogateSTexture TransformToSerializableTyped(StraySerializationContext serializationContext)
        {
            // The surrogate is built from this texture and the context and stands in for it during
            // serialization.
            return new SurrogateSTexture(this, serializationContext);
        }

        public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext)
        {
            return TransformToSerializableTyped(serializationContext);
        }

        /// <summary>
        /// A texture references no other asset and owns no handles; its GPU copy is released by
        /// Unload.
        /// </summary>
        public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
        {
        }

        public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
        }

        public void HandleAssetUnloaded()
        {
        }
    }
}
