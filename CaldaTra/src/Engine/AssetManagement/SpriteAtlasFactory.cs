/*
 * Builds SpriteAtlas assets over an existing texture, either as a whole-texture sprite, as a
 * single source rectangle, or as a grid of equally sized frames cut from a sprite sheet. Each path
 * constructs the atlas and requests its source rectangles before handing it to the asset cache. It
 * then registers the atlas, asks the cache to load its native resources, logs the new id and
 * returns the handle. Initialize must be called first to capture the provider, cache and log.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Referencing;

namespace CaldaTra.Engine.AssetManagement
{
    public class SpriteAtlasFactory : AssetFactoryBase
    {
        IAssetCacheSystem assetCache;
        ISystemProvider systemProvider;
        ILogSystem Log;

        public override string EmptyAssetName => "<NO-NAME SPRITE>";

        public override void Initialize(ISystemProvider systemProvider)
        {
            base.Initialize(systemProvider);

            this.systemProvider = systemProvider;
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            Log = systemProvider.GetSystem<ILogSystem>();
        }

        /// <summary>
        /// No source rectangle is requested here, unlike the other creation methods.
        /// </summary>
        public ObjectHandle<SpriteAtlas> CreateSprite(ObjectHandle<STexture> texture, Vector2 InGameDimensions)
        {
            var instance = new SpriteAtlas(texture, InGameDimensions, systemProvider);
            var instanceHandle = assetCache.RequestHandleForAsset(instance);
            assetCache.LoadNativeResources(instanceHandle);

            Log.LogInfoSource("Created Sprite {0} referencing texture {1}", "Assets", instance.SerializedAssetId, texture.SerializedReferenceId);

            return instanceHandle;
        }

        public ObjectHandle<SpriteAtlas> CreateSprite(ObjectHandle<STexture> texture, Vector2 inGameDimensions, Rectangle source)
        {
            var instance = new SpriteAtlas(texture, inGameDimensions, systemProvider);
            instance.RequestSpecificSpriteImage(source);

            var instanceHandle = assetCache.RequestHandleForAsset(instance);
            assetCache.LoadNativeResources(instanceHandle);

            Log.LogInfoSource("Created Sprite {0} referencing texture {1}", "Assets", instance.SerializedAssetId, texture.SerializedReferenceId);

            return instanceHandle;
        }

        public ObjectHandle<SpriteAtlas> CreateSpriteSheet(ObjectHandle<STexture> texture, Vector2 inGameDimensions, Point textureDimensions, Point frameDimensions)
            => CreateSpriteSheet(texture, inGameDimensions, textureDimensions, frameDimensions, Point.Zero);

        /// <summary>
        /// Walks the texture row by row, left to right. Example: a 64x32 texture with 16x16 frames
        /// and no spacing gives x = 0, 16, 32 and 48 on rows y = 0 and 16, so 8 rectangles. With
        /// spacing 2 the step is 18, so x stops at 36 because 54 + 16 exceeds 64. The second row at
        /// y = 18 is then dropped because 18 + 16 exceeds 32, which leaves 3 rectangles.
        /// </summary>
        public ObjectHandle<SpriteAtlas> CreateSpriteSheet(ObjectHandle<STexture> texture, Vector2 inGameDimensions, Point textureDimensions, Point frameDimensions, Point spacing)
        {
            List<Rectangle> frames = new List<Rectangle>();

            int currentX = 0;
            int currentY = 0;

            int dx = frameDimensions.X + spacing.X;
            int dy = frameDimensions.Y + spacing.Y;

            while (true)
            {
                // The first rectangle is added before any bounds check, so at least one frame is
                // produced even when a frame is larger than the texture.
                frames.Add(new Rectangle(currentX, currentY, frameDimensions.X, frameDimensions.Y));

                currentX += dx;

                if (currentX + frameDimensions.X > textureDimensions.X)
                {
                    currentX = 0;

                    currentY += dy;

                    if (currentY + frameDimensions.Y > textureDimensions.Y)
                        break;
                }
            }

            var atlas = new SpriteAtlas(texture, inGameDimensions, systemProvider);

            for (int i = 0; i < frames.Count; i++)
            {
                // Rectangles are requested in the order the loop produced them, that is row-major.
                atlas.RequestSpecificSpriteImage(frames[i]);
            }

            var instanceHandle = assetCache.RequestHandleForAsset(atlas);
            assetCache.LoadNativeResources(instanceHandle);

            Log.LogInfoSource("Created SpriteSheet with ID {0} referencing texture {1} and frame dimensions {2}", "Assets", atlas.SerializedAssetId, texture.SerializedReferenceId, frameDimensions);

            return instanceHandle;
        }
    }
}
