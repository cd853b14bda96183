/*
 * Creates STexture assets from four sources: compiled content loaded through the
 * NativeAssetFactory, PNG bytes decoded with BigGustave, a solid fill colour, or a new render
 * target. Each path builds a Color array in row-major order, wraps it in an STexture and registers
 * it with the asset cache. Only the content path also asks the cache to load native resources. The
 * shorter overloads supply a default TextureSamplerKey and, for CreateTexture, white. Initialize
 * must run first to capture the native factory, cache, log and provider.
 */
using System.IO;
using BigGustave;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Color = Microsoft.Xna.Framework.Color;
using Point = Microsoft.Xna.Framework.Point;

namespace CaldaTra.Engine.AssetManagement
{
    public class TextureFactory : AssetFactoryBase
    {
        NativeAssetFactory nativeAssetFactory;
        IAssetCacheSystem assetCache;
        ISystemProvider systemProvider;

        ILogSystem Log;

        public override string EmptyAssetName => "<NO-NAME TEXTURE>";

        public override void Initialize(ISystemProvider systemProvider)
        {
            base.Initialize(systemProvider);

            nativeAssetFactory = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<NativeAssetFactory>();
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            Log = systemProvider.GetSystem<ILogSystem>();
            this.systemProvider = systemProvider;
        }


        public ObjectHandle<STexture> CreateTextureFromContent(string textureContentNameName)
        {
            return CreateTextureFromContent(textureContentNameName, new TextureSamplerKey());
        }

        public ObjectHandle<STexture> CreateTextureFromContent(string textureContentNameName, TextureSamplerKey sampler)
        {
            // The pixels are copied into a managed array before the native content is unloaded by
            // its name, so the STexture is built from that copy rather than from the loaded
            // Texture2D.
            var xnaTexture = nativeAssetFactory.Load<Texture2D>(textureContentNameName);
            Color[] colors = new Color[xnaTexture.Width * xnaTexture.Height];
            xnaTexture.GetData(colors);

            var texture = new STexture(textureContentNameName, xnaTexture.Width, xnaTexture.Height, colors, sampler, systemProvider, true);

            nativeAssetFactory.Unload(xnaTexture.Name);
            var textureHandle = assetCache.RequestHandleForAsset(texture);
            assetCache.LoadNativeResources(textureHandle);

            Log.LogInfoSource("Created Texture with ID {0} from xnb file {1}", "Assets", texture.SerializedAssetId, textureContentNameName);

            return textureHandle;
        }

        /// <summary>
        /// Returns pixels without creating an asset. The array is row-major: pixel (x, y) goes to
        /// index x + width * y, so in a 4-pixel-wide image pixel (1, 2) goes to index 9.
        /// </summary>
        public static Color[] DecodePngData(byte[] png)
        {
            using (var pngStream = new MemoryStream(png))
            {
                Png image = Png.Open(pngStream);
                
                var width = image.Width;
                var height = image.Height;
                var colorData = new Color[width * height];
                
                for(int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        var index = x + width * y;

                        var pixel = image.GetPixel(x, y);
                        colorData[index] = new Color(pixel.R, pixel.G, pixel.B, pixel.A);
                    }
                }

                return colorData;
            }
        }

        /// <summary>
        /// Decodes in the same way as DecodePngData, then registers the texture under the name
        /// Programmatic. This path neither loads native resources nor writes a log entry.
        /// </summary>
        public ObjectHandle<STexture> CreateTextureFromPNG(byte[] png, TextureSamplerKey samplerKey)
        {
            using (var pngStream = new MemoryStream(png))
            {
                Png image = Png.Open(pngStream);
                
                var width = image.Width;
                var height = image.Height;
                var colorData = new Color[width * height];
                
                for(int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        var index = x + width * y;

                        var pixel = image.GetPixel(x, y);
                        colorData[index] = new Color(pixel.R, pixel.G, pixel.B, pixel.A);
                    }
                }

                var textureAsset = new STexture("Programmatic", width, height, colorData, samplerKey, systemProvider, true);
                return assetCache.RequestHandleForAsset(textureAsset);
            }
        }

        public ObjectHandle<STexture> CreateTexture(int Width, int Height)
        {
            return CreateTexture(Width, Height, new TextureSamplerKey());
        }

        public ObjectHandle<STexture> CreateTexture(int Width, int Height, TextureSamplerKey samplerKey)
        {
            return CreateTexture(Width, Height, samplerKey, Color.White);
        }

        /// <summary>
        /// Every pixel gets defaultColor; for example, a 2x3 texture gets a 6-element array with
        /// every element set to that colour.
        /// </summary>
        public ObjectHandle<STexture> CreateTexture(int Width, int Height, TextureSamplerKey samplerKey, Color defaultColor)
        {
            Color[] colorData = new Color[Width * Height];

            for (int i = 0; i < colorData.Length; i++)
                colorData[i] = defaultColor;

            var textureAsset = new STexture("Programmatic", Width, Height, colorData, samplerKey, systemProvider, true);
            
            var textureHandle = assetCache.RequestHandleForAsset(textureAsset);

            Log.LogInfoSource("Programmatically created Texture with ID {0}", "Assets", textureAsset.SerializedAssetId);

            return textureHandle;
        }

        /// <summary>
        /// The native render target is created first. The STexture receives it together with a
        /// width * height array of default Color values, which are transparent black.
        /// </summary>
        public ObjectHandle<STexture> CreateRenderTarget(int width, int height, SurfaceFormat surfaceFormat, DepthFormat depthFormat, TextureSamplerKey samplerKey)
        {
            var target = nativeAssetFactory.CreateRenderTarget(width, height, surfaceFormat, depthFormat);

            var asset = new STexture("RenderTarget", target, new Color[width * height], samplerKey, systemProvider);

            var assetHandle = assetCache.RequestHandleForAsset(asset);

            Log.LogInfoSource("Programmatically RenderTarget Texture with ID {0}", "Assets", asset.SerializedAssetId);

            return assetHandle;
        }
    }
}
