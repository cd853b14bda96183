using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.UI;
using CaldaTra.UI.UIRendering;
using CaldaTra.UI.Widgets.Complex;
using PocketGameDeveloper.src.GameObjects;

namespace PocketGameDeveloper.src.LoadedGameModels
{
    /// <summary>
    /// Owns the game being edited: a separate engine instance (LoadedGameEngine) holding the game's
    /// assets, apart from the app's own. It loads an existing game folder, or makes a new one from a
    /// game template pack that TemplateGameTypeBuilder built into the app's package, and backs the
    /// game up.
    /// </summary>
    public class LoadedGameManagerModel
    {
        /// <summary>
        /// The backup scenario of a game as it was loaded; GameLoadFailedScreen restores from it.
        /// </summary>
        public const string InitialLoadBackupScenario = "INL";

        private ISystemProvider systemProvider;

        public ISystemProvider LoadedGameEngine { get; private set; }
        public LoadedGameBL LoadedGameBusinessLayer { get; private set; }

        /// <summary>
        /// The type grouping of the template the game was made from (e.g. "EndlessRunnerGameType"),
        /// or null when the game metadata does not hold one.
        /// </summary>
        public string GameTemplateType
        {
            get
            {
                if (LoadedGameEngine.GetSystem<IGameMetadataSystem>().TryGetMetadataValue("GameTemplateType", out string templateType) && !string.IsNullOrWhiteSpace(templateType))
                {
                    return templateType;
                }
                return null;
            }
        }

        public LoadedGameManagerModel(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
        }

        /// <summary>
        /// Loads the game folder at pathToGame into a new engine instance. Unless overrideConvert
        /// is set, an older game is converted to the current version as it loads.
        /// </summary>
        public void LoadExistingGame(string pathToGame, bool overrideConvert)
        {
            LoadedGameEngine = systemProvider.GetSystem<IEngineSystem>().Engine.CreateNewInstance();
            // The folder is given as a full path, which the combine with the default game location
            // inside LoadGame keeps as it is.
            LoadedGameEngine.GetSystem<IAssetCacheSystem>().LoadGame(pathToGame, false, new FileDriveTypeDefinition(FileDriveType.Base), overrideConvert);
            CreateBusinessLayer();
        }

        /// <summary>
        /// Makes the folder newGameFolderName in the default game location and fills it from the
        /// game template: the UI theme and the template's level, which becomes the starting scene.
        /// </summary>
        public Task CreateGameAsync(AssetPackageItem gameTemplate, string newGameFolderName, ITaskReportingContext reporting)
        {
            reporting.PushNewTaskLayer("Making Game Files", 2);
            CreateGameFromTemplate(gameTemplate, newGameFolderName);
            reporting.StartSimpleTask("Copying Template");

            LoadedGameEngine.GetSystem<IAssetCacheSystem>().SaveGame();
            CreateBusinessLayer();
            reporting.StartSimpleTask("Saving Game");
            reporting.PopTaskLayer();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Makes a new "Game N" folder like CreateGameAsync, then imports the default objects: the
        /// starter object packs whose type groupings fit the template.
        /// </summary>
        public Task CreateGameAsImportAsync(AssetPackageItem gameTemplate, ITaskReportingContext reporting)
        {
            reporting.PushNewTaskLayer("Making Game Files", 3);
            string gamesFolder = systemProvider.GetSystem<IFileSystemAccessor>().DefaultGameLocation(FileDriveType.Base);
            CreateGameFromTemplate(gameTemplate, GetDupeSafeGameName(gamesFolder, "Game"));
            reporting.StartSimpleTask("Copying Template");

            IAssetCacheSystem assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            IEditorToolsSystem editorTools = LoadedGameEngine.GetSystem<IEditorToolsSystem>();
            foreach (ulong packId in assetCache.AllAssetIdsOfType<AssetPackageItem>())
            {
                AssetPackageItem pack = assetCache.LoadObject<AssetPackageItem>(packId).Ref;
                if (pack.AssetPackageType != AssetPackageItem.PackageType.EntityTemplate || !pack.AssetPackageTypeGroupings.Overlaps(gameTemplate.AssetPackageTypeGroupings))
                {
                    continue;
                }

                List<ObjectHandle> packItems = new List<ObjectHandle>() { pack.RootItem };
                packItems.AddRange(pack.SupportingItems);
                DeserializedPackageToRegister packInfo = ImportIntoLoadedGame(packItems);

                // The object is filed under its pack's group, as an object made from the New
                // Object screen is.
                if (pack.Identifiers.TryGetValue("AssetPackFilterKey", out object groupName) &&
                    packInfo.OldToNewAssetIdRemapping.TryGetValue(pack.RootItem.SerializedReferenceId, out ulong objectId))
                {
                    EntityPrefabTool entityTool = editorTools.GetToolWithAssetState<EntityPrefabTool>(LoadedGameEngine.GetSystem<IAssetCacheSystem>().LoadObject<PrefabWrapper>(objectId).Ref.WrappedObject.BaseRef.SerializedAssetId);
                    entityTool.SetEntityType((string)groupName);
                }
            }
            reporting.StartSimpleTask("Adding Default Objects");

            LoadedGameEngine.GetSystem<IAssetCacheSystem>().SaveGame();
            CreateBusinessLayer();
            reporting.StartSimpleTask("Saving Game");
            reporting.PopTaskLayer();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Zips the loaded game into its initial-load backup, replacing the previous one.
        /// </summary>
        public async Task BackupGame()
        {
            string pathToGame = LoadedGameEngine.GetSystem<IFilePathSystem>().GameDirectory();
            IBackupSystem backupSystem = systemProvider.GetSystem<IBackupSystem>();
            await Task.Run(() => backupSystem.CreateBackup(InitialLoadBackupScenario, pathToGame));
        }

        public List<ulong> getAllSceneIdsForGame()
        {
            return LoadedGameBusinessLayer.AllScenesInGame.Select(a => a.SceneId).ToList();
        }

        /// <summary>
        /// Adds a level of the given template type: a copy of the level of the game template with
        /// that type grouping, saved into the game.
        /// </summary>
        public ObjectHandle<Scene> AddNewScene(string templateType)
        {
            HorribleTemplateData templateData = HorribleTemplateStaticClassOfDespair.GameTemplates.First(a => a.TypeGroupings.Contains(templateType));
            AssetPackageItem gameTemplate = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<AssetPackageItem>(templateData.PackFriendlyName).Ref;

            ObjectHandle<Scene> newScene = ImportTemplateScene(gameTemplate, templateType);
            LoadedGameEngine.GetSystem<IAssetCacheSystem>().SaveGame();
            return newScene;
        }

        private void CreateGameFromTemplate(AssetPackageItem gameTemplate, string newGameFolderName)
        {
            LoadedGameEngine = systemProvider.GetSystem<IEngineSystem>().Engine.CreateNewInstance();
            LoadedGameEngine.GetSystem<IAssetCacheSystem>().LoadGame(newGameFolderName, true, new FileDriveTypeDefinition(FileDriveType.Base));

            IAssetCacheSystem assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            IGameMetadataSystem metadataSystem = LoadedGameEngine.GetSystem<IGameMetadataSystem>();
            metadataSystem.SetMetadataValue("GameName", newGameFolderName);

            // The game screens are drawn with the theme the builder made for games.
            ObjectHandle<UITheme> theme = assetCache.LoadAssetBySpecialName<UITheme>("default_game_uiTheme");
            DeserializedPackageToRegister themeInfo = ImportIntoLoadedGame(new List<ObjectHandle>() { theme });
            metadataSystem.SetMetadataValue("UIThemeID", themeInfo.OldToNewAssetIdRemapping[theme.SerializedReferenceId].ToString());

            // The game's overlay screens, which CGameOverlayStateManager and GenericGameLifeCycle
            // load by these ids when a level starts or the game ends.
            var screens = new Dictionary<string, string>()
            {
                { GameMetadataSystem.MetadataUIDefaultPlatformerAndOtherScreenAssetID, TemplateGameTypeBuilder.allOverlayName },
                { GameMetadataSystem.MetadataUIDefaultTowerDefenseScreenAssetId, TemplateGameTypeBuilder.towerOverlayName },
                { GameMetadataSystem.MetadataUIDefaultRunnerScreenAssetId, TemplateGameTypeBuilder.runnerOverlayName },
                { GameMetadataSystem.MetaDataUIGameOverAssetID, "default_gameover" },
            };
            foreach (var screen in screens)
            {
                ObjectHandle<UIScreen> appScreen = assetCache.LoadAssetBySpecialName<UIScreen>(screen.Value);
                DeserializedPackageToRegister screenInfo = ImportIntoLoadedGame(new List<ObjectHandle>() { appScreen });
                metadataSystem.SetMetadataValue(screen.Key, screenInfo.OldToNewAssetIdRemapping[appScreen.SerializedReferenceId].ToString());
            }

            string templateType = gameTemplate.AssetPackageTypeGroupings.FirstOrDefault() ?? string.Empty;
            metadataSystem.SetMetadataValue("GameTemplateType", templateType);

            ObjectHandle<Scene> startingScene = ImportTemplateScene(gameTemplate, templateType);
            metadataSystem.SetMetadataValue("StartingScene", startingScene.SerializedReferenceId.ToString());
        }

        private ObjectHandle<Scene> ImportTemplateScene(AssetPackageItem gameTemplate, string templateType)
        {
            List<ObjectHandle> templateItems = new List<ObjectHandle>() { gameTemplate.RootItem };
            templateItems.AddRange(gameTemplate.SupportingItems);
            DeserializedPackageToRegister packInfo = ImportIntoLoadedGame(templateItems);

            ulong sceneId = packInfo.OldToNewAssetIdRemapping[gameTemplate.RootItem.SerializedReferenceId];
            SceneTool sceneTool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SceneTool>(sceneId);
            sceneTool.SetSceneType(templateType);
            sceneTool.DisposeTool();

            return LoadedGameEngine.GetSystem<IAssetCacheSystem>().LoadObject<Scene>(sceneId);
        }

        /// <summary>
        /// Copies assets of the app's package into the loaded game with new ids, saves each group
        /// under the first free "Type_N" name and carries their editor tool data over.
        /// </summary>
        private DeserializedPackageToRegister ImportIntoLoadedGame(List<ObjectHandle> appAssets)
        {
            IAssetCacheSystem assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            ITypeManifestSystem manifestSystem = systemProvider.GetSystem<ITypeManifestSystem>();
            IAssetCacheSystem assetCacheLoaded = LoadedGameEngine.GetSystem<IAssetCacheSystem>();
            IFilePathSystem filePathLoaded = LoadedGameEngine.GetSystem<IFilePathSystem>();

            assetCache.ExportAssetAsPack(appAssets, out List<byte[]> serializedAssets, out List<ulong> rootAssetIds,
                out List<List<ulong>> assetGroups, out Dictionary<ulong, EditorToolDataCollectionForAsset> editorToolDataPerAsset);
            DeserializedPackageToRegister packInfo = assetCacheLoaded.ImportAssetPackageItem(serializedAssets, rootAssetIds, assetGroups, manifestSystem);

            List<ulong> sortedGroupIds = packInfo.AssetsPerGroup.Keys.ToList();
            sortedGroupIds.Sort();
            foreach (ulong group in sortedGroupIds)
            {
                ObjectHandle assetRefInGroup = assetCacheLoaded.RequestHandleForAsset(packInfo.AssetsPerGroup[group][0]);
                System.Type assetType = assetRefInGroup.BaseRef.GetType();
                string asType = assetType.Equals(typeof(PrefabWrapper)) ? "Prefab" : assetType.Name;

                int copyOfIndex = 0;
                SerializedFileLocation trySaveLocation = filePathLoaded.CreateAssetFileLocation(asType + "_" + copyOfIndex, assetType);
                while (assetCacheLoaded.FileExistsAtLocation(trySaveLocation))
                {
                    copyOfIndex++;
                    trySaveLocation = filePathLoaded.CreateAssetFileLocation(asType + "_" + copyOfIndex, assetType);
                }
                assetCacheLoaded.SaveAssetToDisk(assetRefInGroup, trySaveLocation);
            }

            LoadedGameEngine.GetSystem<IEditorToolsSystem>().ImportAndRemapIdsForEditorToolData(editorToolDataPerAsset, packInfo.OldToNewAssetIdRemapping);
            return packInfo;
        }

        private void CreateBusinessLayer()
        {
            string pathToGame = LoadedGameEngine.GetSystem<IFilePathSystem>().GameDirectory();
            LoadedGameBusinessLayer = new LoadedGameBL(new GameMetadataBL(pathToGame, systemProvider), LoadedGameEngine, systemProvider);
        }

        /// <summary>
        /// The first "Game N" (N from 1) with no folder of that name in pathToFolder.
        /// </summary>
        private string GetDupeSafeGameName(string pathToFolder, string proposedGameName)
        {
            IFileSystemAccessor fileSystemAccessor = systemProvider.GetSystem<IFileSystemAccessor>();
            int iter = 1;
            while (fileSystemAccessor.DirectoryExists(Path.Combine(pathToFolder, proposedGameName + " " + iter.ToString())))
            {
                ++iter;
            }
            return proposedGameName + " " + iter.ToString();
        }
    }
}
