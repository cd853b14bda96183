using System;
using System.Collections.Generic;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Graphics;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.UI;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.AssetManagement;
using System.Linq;

namespace PocketGameDeveloper.src.LoadedGameModels
{
    /// <summary>
    /// Wraps a loaded game. The scene and UI screen lists are rebuilt from the asset cache each
    /// time either list property is read.
    /// </summary>
    public class LoadedGameBL
    {
        public ISystemProvider LoadedGameSystemProvider { get; private set; }
        public GameMetadataBL LoadedGameMetadata { get; private set; }

        public string GameFriendlyName { get { return LoadedGameMetadata.GameFriendlyName; } }
        public string PathToGame { get { return LoadedGameMetadata.PathToGameFolder; } }
        public string GameFolderName { get { return LoadedGameMetadata.GameFolderName; } }
        public string GameDeveloperName { get { return LoadedGameMetadata.GameDeveloperName; } }
        public ulong StartingSceneID { get { return LoadedGameMetadata.StartingSceneID; } }


        //Scenes
        private List<SceneMetadataBL> allScenesInGame;
        public List<SceneMetadataBL> AllScenesInGame
        {
            get
            {
                // Reading either list refreshes both, which scans the whole asset cache; copy the
                // list if you need it more than once.
                PopulateGameMetadata();
                return allScenesInGame;
            }
        }

        //UI
        private List<UIScreenMetaDataBL> allUIScreensInGame;
        public List<UIScreenMetaDataBL> AllUIScreensInGame
        {
            get
            {
                PopulateGameMetadata();
                return allUIScreensInGame;
            }
        }
        private ISystemProvider systemProvider;
        public LoadedGameBL(GameMetadataBL metadata, ISystemProvider loadedGameSystemProvider, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            this.LoadedGameMetadata = metadata;
            this.LoadedGameSystemProvider = loadedGameSystemProvider;
            allScenesInGame = new List<SceneMetadataBL>();
            allUIScreensInGame = new List<UIScreenMetaDataBL>();
        }
        /// <summary>
        /// Syncs both lists with the cache. Entries already held are kept, so the existing objects
        /// and their bindings survive; new qualifying assets are added and entries whose ids left
        /// the cache are dropped.
        /// </summary>
        private void PopulateGameMetadata()
        {
            IAssetCacheSystem assetCache = LoadedGameSystemProvider.GetSystem<IAssetCacheSystem>();

            #region Scenes
            //start with all scenes cached in the game
            HashSet<ulong> AllSceneInAssetCache = assetCache.AllAssetIdsOfType<Scene>();
            // Starts as a copy of every entry held; whatever the cache still has gets struck off,
            // and what is left is removed after the loop.
            List<SceneMetadataBL> removeableSceneIds = new List<SceneMetadataBL>(allScenesInGame);

            //assets only appear in the cache when they are loaded or used so we need just check if the game actually contains other assets.
            foreach(ulong sceneId in AllSceneInAssetCache)
            {
                //if we contain it then we need to remove it from our removable list
                var ScenesWithID = allScenesInGame.Where(a => a.SceneId == sceneId);
                if(ScenesWithID.Count() > 0)
                {
                    SceneMetadataBL scene = ScenesWithID.ElementAt(0);
                    removeableSceneIds.Remove(scene);
                    continue;
                }
                
                //if we don't contain it then we need to see if we should add it - should we add it?
                //ignore our system assets
                if (sceneId == 1000ul)
                    continue;
                if (sceneId == 0ul)
                    continue;

                // Only assets with a group whose first member is this asset are counted as real
                // scenes, so a group holding many assets yields at most one entry.
                if (assetCache.AssetHasGroup(sceneId) == false)
                    continue;

                //get collection data the only real ones are where they are the first
                List<ulong> collection = assetCache.AssetsInAssetGroup(assetCache.AssetGroupIdForAsset(sceneId));
                if (collection.Count == 0)
                    continue;
                if (collection[0] != sceneId)
                    continue;
                //we need to add it to the model in code/on file - asset being in asset cache and having a group missing from file - but what about streams/textures which have lots of assets?

                //to resolve this we need to get all assets in that file - and if their not in the cache we ignore them.
                allScenesInGame.Add(new SceneMetadataBL(sceneId, this, systemProvider));
            }
            //remove all the ulongs we contain but shouldn't, isn't in cache because it was deleted since being loaded.
            foreach(SceneMetadataBL exScene in removeableSceneIds)
            {
                //actuall remove them
                allScenesInGame.Remove(exScene);
            }
            #endregion

            //UI
            //start with all screens cached in the game
            HashSet<ulong> AllUIScreenInAssetCache = assetCache.AllAssetIdsOfType<UIScreen>();
            // Same steps as for scenes above; any change to the rules should be made in both
            // places.
            List<UIScreenMetaDataBL> removeableScreenIds = new List<UIScreenMetaDataBL>(allUIScreensInGame);

            //assets only appear in the cache when they are loaded or used so we need just check if the game actually contains other assets.
            foreach (ulong screenId in AllUIScreenInAssetCache)
            {
                //if we contain it then we need to remove it from our removable list
                var ScreensWithID = allUIScreensInGame.Where(a => a.SceneId == screenId);
                if (ScreensWithID.Count() > 0)
                {
                    UIScreenMetaDataBL screen = ScreensWithID.ElementAt(0);
                    removeableScreenIds.Remove(screen);
                    continue;
                }

                //if we don't contain it then we need to see if we should add it - should we add it?
                //ignore our system assets
                if (screenId == 1000ul)
                    continue;
                if (screenId == 0ul)
                    continue;

                if (assetCache.AssetHasGroup(screenId) == false)
                    continue;

                //get collection data the only real ones are where they are the first
                List<ulong> collection = assetCache.AssetsInAssetGroup(assetCache.AssetGroupIdForAsset(screenId));
                if (collection.Count == 0)
                    continue;
                if (collection[0] != screenId)
                    continue;
                //we need to add it to the model in code/on file - asset being in asset cache and having a group missing from file - but what about streams/textures which have lots of assets?

                //to resolve this we need to get all assets in that file - and if their not in the cache we ignore them.
                allUIScreensInGame.Add(new UIScreenMetaDataBL(screenId, this, systemProvider));
            }
            //remove all the ulongs we contain but shouldn't, isn't in cache because it was deleted since being loaded.
            foreach (UIScreenMetaDataBL exUIScreen in removeableScreenIds)
            {
                //actuall remove them
                allUIScreensInGame.Remove(exUIScreen);
            }
        }
    }
}
