/*
 * Packs same-size sprite images into shared atlas textures for one asset and keeps those atlases
 * saved. Register must run first to fetch the asset cache, file path and log systems.
 * SetEditorData must then supply the SpriteAtlasToolData before any image is created or listed.
 * CreateSpriteImageForAsset asks that data for a free slot, and builds and saves a new atlas when
 * the newest atlas of that size is full; CopyToImage writes pixels into a slot that already
 * exists. Atlas handles are kept in a per-tool cache, and each resave either goes straight to the
 * asset cache or waits in a set while saving is paused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;

namespace CaldaTra.Engine.EditorTools
{
    public class SpriteAtlasTool : IEditorTool
    {
        public const string SpriteAtlasToolName = "SpriteAtlasTool";
        
        private ISystemProvider systemProvider;
        private IAssetCacheSystem assetCache;
        private IFilePathSystem filePath;
        private ILogSystem logSystem;
        
        private SpriteAtlasToolData assetState;

        /// <summary>
        /// Atlas handles keyed by atlas id, filled by both CreateNewSpriteAtlas and
        /// GetAtlasFromCache, so an id already present is never loaded again.
        /// </summary>
        private Dictionary<ulong,ObjectHandle<SpriteAtlas>> atlasHandleCache;
        /// <summary>
        /// Ids of atlases whose resave was deferred while paused; because it is a set, an atlas
        /// edited many times is resaved once on unpause.
        /// </summary>
        private HashSet<ulong> atlasesModifiedDuringPause;

        private bool assetSavingIsPaused;
        
        public event EventHandler<ToolPersistRequiredEventArgs> OnPersistStateRequired;
        public event EventHandler<ToolDisposedEventArgs> OnToolDisposed;

        public string ToolName
        {
            get { return SpriteAtlasToolName; }
        }

        public int EditorToolTypeId
        {
            get { return 50; }
        }

        public Type EditorDataType
        {
            get { return typeof (SpriteAtlasToolData); }
        }

        public BaseEditorToolData ToolData
        {
            get { return assetState; }
        }

        public SpriteAtlasTool()
        {
            atlasHandleCache = new Dictionary<ulong, ObjectHandle<SpriteAtlas>>();
            atlasesModifiedDuringPause = new HashSet<ulong>();
        }

        public void Register(IEditorToolsSystem editorTools, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            this.filePath = systemProvider.GetSystem<IFilePathSystem>();
            this.logSystem = systemProvider.GetSystem<ILogSystem>();
        }

        public List<ulong> AllSpriteAtlasesForThisAsset()
        {
            return assetState.AllSpriteAtlasIds();
        }

        /// <summary>
        /// Copies the sourceRec region of pixelsToCopy, an image oldColorsImageWidth pixels wide,
        /// into the slot that imageToCopyTo occupies in its atlas. The atlas color array is the
        /// destination, is written back to the texture with SetColor, and the atlas is then
        /// resaved, or queued if saving is paused.
        /// </summary>
        public void CopyToImage(SpriteImage imageToCopyTo, Color[] pixelsToCopy, int oldColorsImageWidth, Rectangle sourceRec, bool resaveGame = true )
        {
            var textureHandleFromSpriteAtlasHandle = GetAtlasFromCache(imageToCopyTo.SourceAtlas.SerializedAssetId);
            var textureDataBackingShared = textureHandleFromSpriteAtlasHandle.Ref.Texture.Ref.GetColorArrayReference();

            SpriteAnimationExporterImporter.CopyFromSourceToDest(   pixelsToCopy,
                                                                    textureDataBackingShared,
                                                                    oldColorsImageWidth,
                                                                    textureHandleFromSpriteAtlasHandle.Ref.Texture.Ref.Width,
                                                                    sourceRec,
                                                                    imageToCopyTo.SourceRectangle
                                                                 );
            
            //Not necessary for skeletal animation but necessary for sprite atlases in general - to create new animations and store them
            textureHandleFromSpriteAtlasHandle.Ref.Texture.Ref.SetColor( textureDataBackingShared );

           QueueResaveOfAtlas(textureHandleFromSpriteAtlasHandle.Ref, resaveGame);
        }

        /// <summary>
        /// Returns a handle to a new spriteImageSize-square image. When the newest atlas of that
        /// size has no free slot, a new atlas is created, registered and saved under a fresh name;
        /// otherwise the existing atlas goes through QueueResaveOfAtlas. Tool data is persisted on
        /// every call because a slot has been consumed.
        /// </summary>
        public ObjectHandle<SpriteImage> CreateSpriteImageForAsset(int spriteImageSize, bool resaveGame = true)
        {
            ObjectHandle<SpriteImage> newImageHandle    = null;
            ObjectHandle<SpriteAtlas> newAtlasHandle    = null;

            var newSpriteAtlasCreated = false;
            if (!assetState.CurrentSpriteAtlasHasRoom(spriteImageSize))
            {
                newAtlasHandle = CreateNewSpriteAtlas(spriteImageSize);
                assetState.RegisterNewEmptySpriteAtlas(newAtlasHandle.Ref, spriteImageSize);
                newSpriteAtlasCreated = true;
            }

            //Get the new atlasId belonging to the current asset
            ulong atlasIdOwningNewImageOnAssetLoad;
            Rectangle imageDestination;
            // Consumes the next free slot, advancing that atlas's free index, and reports the
            // atlas id and the pixel rectangle of the slot.
            assetState.GetNewImageInSpriteAtlas(spriteImageSize, out atlasIdOwningNewImageOnAssetLoad, out imageDestination);
        
            //Still have to load if newAtlas wasn't created
            if (newAtlasHandle == null)
            {
                newAtlasHandle = GetAtlasFromCache(atlasIdOwningNewImageOnAssetLoad);
            }
            else if (atlasIdOwningNewImageOnAssetLoad != newAtlasHandle.SerializedReferenceId)
            {
                // Raised when the slot came from an atlas other than the one just created, for
                // example an earlier atlas of the same size that still had a free index.
                throw new InvalidOperationException("HOW DOES THIS NOT EQUAL THE SAME THING " + atlasIdOwningNewImageOnAssetLoad + " " + newAtlasHandle.SerializedReferenceId);
            }
        
            //Return the new spriteimagewith the assetState
            var image = newAtlasHandle.Ref.RequestSpecificSpriteImage(imageDestination);

            //Resave the atlas with the image in it
            var numberOfAtlasesForThisSize = assetState.NumberOfAtlasesForSize(spriteImageSize);
            if (newSpriteAtlasCreated)
            {
                // The atlas count is read after registering, so the first atlas of a size gets
                // suffix 1; owner 7, size 32 and two atlases give SpriteAtlasFor_7_32_2.
                assetCache.SaveAssetToDisk(
                    newAtlasHandle.Ref,
                    filePath.CreateAssetFileLocation<SpriteAtlas>(GetNameForSpriteAtlas(assetState.OwningAssetIdOfThisState, spriteImageSize, numberOfAtlasesForThisSize)));
                // With resaveGame false the atlas file is still written but the game save is
                // skipped.
                if(resaveGame)
                    assetCache.SaveGame();//only save if we made a new one
            }
            else
            {
                QueueResaveOfAtlas(newAtlasHandle.Ref, resaveGame);
            }
            
            PersistStateChanges();
            return assetCache.RequestHandleForAsset(image);
        }

        /// <summary>
        /// Builds a square transparent texture sixteen slots wide and high, with point filtering
        /// and clamped addressing; an imageSize of 32 gives 512 by 512 pixels holding 256 slots.
        /// The handle is cached so the following slot lookup does not load it again.
        /// </summary>
        private ObjectHandle<SpriteAtlas> CreateNewSpriteAtlas(int imageSize)
        {
            var atlasSize = imageSize * 16;
            var atlasWidth = atlasSize;
            var atlasHeight = atlasSize;
            
            var texture = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<TextureFactory>().CreateTexture(atlasWidth, atlasHeight, new TextureSamplerKey(TextureFilter.Point, TextureAddressMode.Clamp), Color.Transparent);
            var atlas = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<SpriteAtlasFactory>().CreateSprite(texture, Vector2.One);
            atlasHandleCache[atlas.SerializedReferenceId] = atlas;

            return atlas;
        }

        private ObjectHandle<SpriteAtlas> GetAtlasFromCache(ulong atlasId)
        {
            ObjectHandle<SpriteAtlas> result = null;
            if (!atlasHandleCache.TryGetValue(atlasId, out result))
            {
                result = assetCache.LoadObject<SpriteAtlas>(atlasId);
                atlasHandleCache[atlasId] = result;
            }
            return result;
        }

        public string GetNameForSpriteAtlas(ulong owningAssetId, int imageFrameSize, int atlasNumberInBucket)
        {
            return "SpriteAtlasFor_" + owningAssetId + "_" + imageFrameSize + "_" + atlasNumberInBucket;
        }

        /// <summary>
        /// Raises OnPersistStateRequired with the current tool data; nothing happens when no
        /// handler is attached.
        /// </summary>
        public void PersistStateChanges()
        {
            if (OnPersistStateRequired != null)
                OnPersistStateRequired(this, new ToolPersistRequiredEventArgs(this, assetState));
        }

        public BaseEditorToolData CreateEmptyData()
        {
            return new SpriteAtlasToolData();
        }

        /// <summary>
        /// Both overloads ignore their second argument; data of any other type throws
        /// InvalidCastException.
        /// </summary>
        public void SetEditorData(BaseEditorToolData data, ISerializableReferenceAsset asset)
        {
            this.assetState = (SpriteAtlasToolData)data;
        }
        
        //Use this for editor savers that don't have assets
        public void SetEditorData(BaseEditorToolData data, ulong assetId)
        {
            this.assetState = (SpriteAtlasToolData)data;
        }

        /// <summary>
        /// Resaves immediately, passing resaveGame through, or records the atlas id so
        /// UnPauseAssetSaving writes it later.
        /// </summary>
        private void QueueResaveOfAtlas(SpriteAtlas atlas, bool resaveGame)
        {
            if (assetSavingIsPaused)
            {
                atlasesModifiedDuringPause.Add(atlas.SerializedAssetId);
            }
            else
            {
                assetCache.ResaveAsset(atlas, resaveGame);
            }
        }
        
        /// <summary>
        /// All atlases that are modified while saving is paused won't be modified until you unpause, and unpausing stores all of the saved changes
        /// </summary>
        public void PauseAssetSaving()
        {
            assetSavingIsPaused = true;
        }

        public void UnPauseAssetSaving(bool saveGame)
        {
            assetSavingIsPaused = false;
            SaveAllAssetsModifiedDuringPause(saveGame);
        }

        /// <summary>
        /// The id set is copied to a list, each atlas is resaved with the game save suppressed, and
        /// the game is then saved once if saveGame is true.
        /// </summary>
        private void SaveAllAssetsModifiedDuringPause(bool saveGame)
        {
            var atlasesModified = atlasesModifiedDuringPause.ToList();
            foreach (var atlasId in atlasesModified )
            {
                var atlas = GetAtlasFromCache(atlasId);
                assetCache.ResaveAsset(atlas.Ref, false);
            }

            if (saveGame)
            {
                assetCache.SaveGame();
            }
        }

        /// <summary>
        /// If saving is still paused, logs a critical message and unpauses with a game save, so
        /// deferred atlases are written before OnToolDisposed fires.
        /// </summary>
        public void DisposeTool()
        {
            if(assetSavingIsPaused)
            {
                logSystem.LogCriticalSource( "WHY ARE YOU TRYING TO DISPOSE OF A TOOL WHILE IT'S STILL PAUSED YOU IDIOT" , "Tools_SpriteAtlas" );
                UnPauseAssetSaving( true );
            }
            if (OnToolDisposed != null) 
                OnToolDisposed(this, new ToolDisposedEventArgs(this));
        }
    }
}
