/*
 * Runs a level editor on top of a game loaded into its own engine instance. The editor can load an
 * existing game or create one, pick or build a starting scene, add an editor camera, and load
 * scenes into that engine. It turns clicks and drags into placed or erased prefab instances and
 * camera moves, and it keeps the prefab list and quick toolbar in step with the game's assets. The
 * loading and switching methods push a token onto updatePauseMonitor at the start and pop it at
 * the end, both inside synchronized actions. While any token is present, HandleGameUpdate runs
 * only a pre-update and HandleGameDraw draws nothing. Changes reach the view through the
 * PropertyChanged_* events.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PocketGameDeveloper.src.LevelPlacementHelpers;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.Cameras;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.Structures;
using CaldaTra.Threading;
using CaldaTra.UI;
using CaldaTra.UI.Widgets.Complex;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{


    public class LevelEditorBehaviorModel : BasePropertyChangeNotifier
    {

        /// <summary>
        /// Each load or create method replaces this with a new manager. FindDefaultEditorScene, the
        /// recovery scene and the UI edit scene all reach the loaded engine through it.
        /// </summary>
        public PocketGameDeveloper.src.LoadedGameModels.LoadedGameManagerModel loadedGame;

        private readonly ScreenManager screenManager;
        private readonly LevelEditorVM levelEditorVM;
        private readonly IAssetCacheSystem assetCache;
        private readonly ISystemProvider systemProvider;
        private readonly IThreadingSyncSystem threadingSyncSystem;

        /// <summary>
        /// Works as a pause counter. Only its Count matters, and the pushed value is always true.
        /// The loading methods push and pop inside synchronized actions, while PushUpdatePause and
        /// PopUpdatePause push and pop directly, so nested pauses stack: two pushes need two pops
        /// before updating and drawing start again.
        /// </summary>
        private readonly ConcurrentStack<bool> updatePauseMonitor;


        /// <summary>
        /// Set by the load and create methods from loadedGame. Most members dereference it without
        /// a null check, so they must run only after a game is loaded.
        /// </summary>
        private ISystemProvider loadedGameEngine;//content loaded independently of the actual editor game
        private ObjectHandle<Scene> currentScene;
        private AvailableEntityVM selectedAvailableEntity;
        private LevelEditorBrushType brushType;
        /// <summary>
        /// Starts at 20 in the constructor and is changed by setMax. AddEntityToQuickBar and
        /// updateAvailableEntities enforce it.
        /// </summary>
        private int maxQuickToolbarItems;
        /// <summary>
        /// Set to true by each scene edit and cleared by SaveSceneAsync. It changes only through
        /// setSceneDirty, which raises PropertyChanged_SceneDirty.
        /// </summary>
        private bool sceneDirty;

        public LoadedGameEngineRenderStateManager GameEngineRenderStateManager { get; set; }

        /// <summary>
        /// The setter raises NotifyPropertyChange with the property name as its string argument.
        /// </summary>
        public ISystemProvider LoadedGameEngine
        {
            get { return loadedGameEngine; }
            set
            {
                this.loadedGameEngine = value;
                NotifyPropertyChange("LoadedGameEngine");
            }
        }

        public ObjectHandle<Scene> CurrentScene
        {
            get { return currentScene; }
            private set { currentScene = value; }
        }

        public List<AvailableEntityVM> AvailableEntities { get; private set; }
        public ObjectHandle<STexture> RenderTargetTexture { get; private set; }

        /// <summary>
        /// The id the tool's graphics system returned when the render target was registered.
        /// HandleGameDraw copies it into the render state manager on every frame it draws.
        /// </summary>
        public int RenderTargetId { get; private set; }

        /// <summary>
        /// Created by AddEditorCamera. LoadAndDisplaySceneAsync registers it with the engine and
        /// recentres it on each scene load, and every camera method checks that its reference is
        /// valid first.
        /// </summary>
        public ObjectHandle<Camera2D> EditorCamera { get; private set; }

        public ILevelPlacementHelper PlacementHelper { get; private set; } //used to place entities in 3d space, and objects

        public AvailableEntityVM SelectedAvailableEntity
        {
            get { return selectedAvailableEntity; }
            private set { selectedAvailableEntity = value; }
        }

        public LevelEditorBrushType BrushType
        {
            get { return brushType; }
            private set { brushType = value; }
        }

        public bool isPrefabs { get; set; }

        public int MaxQuickToolbarItems
        {
            get { return maxQuickToolbarItems; }
            private set { maxQuickToolbarItems = value; }
        }

        /// <summary>
        /// A read-only view of sceneDirty.
        /// </summary>
        public bool sceneDirtyState { get { return sceneDirty; } }
        public bool EnableFrameByFrame { get; set; }

        public bool loadNextSceneForUIEdit { get; set; }

        public bool currentSceneUIEditor { get; set; }//checks if the current scene is a UI editor scene

        public QuickAccessEntityVM quickmodel;

        public event System.EventHandler PropertyChanged_CurrentScene;
        public event System.EventHandler PropertyChanged_AvailableEntities;
        public event System.EventHandler PropertyChanged_ToolbarEntities;
        public event System.EventHandler PropertyChanged_SelectedAvailableEntity;
        public event System.EventHandler PropertyChanged_BrushType;
        public event System.EventHandler PropertyChanged_SceneDirty;

        /// <summary>
        /// Built the first time GetUIEditScruffScene is called and reused after that.
        /// UnloadLoadedScenesAsync keeps it cached so every UI screen edit shares it.
        /// </summary>
        private ObjectHandle<Scene> uiEditingScene;
        /// <summary>
        /// Set on each scene load. When true, SaveSceneAsync does nothing and
        /// ReloadCurrentSceneOnReturnFromPlayAsync reloads the UI edit scene rather than a normal
        /// scene.
        /// </summary>
        private bool currentSceneIsUIScrubScene;
        /// <summary>
        /// The serialized id of the UIScreen last shown in the UI edit scene. It is recorded so the
        /// same screen can be reloaded after play mode.
        /// </summary>
        private ulong idOfScreenInUIScrubScene;

        /// <summary>
        /// Gets the threading and asset cache systems from the tool's provider, then creates the
        /// render target once at the tool's current screen size. It starts with the Draw brush and
        /// a 20-item toolbar cap, and creates the quick access model shared with each
        /// AvailableEntityVM.
        /// </summary>
        public LevelEditorBehaviorModel(LevelEditorVM levelEditorVM, ScreenManager screenManager, ISystemProvider systemProvider)
        {
            this.screenManager = screenManager;
            this.levelEditorVM = levelEditorVM;
            this.systemProvider = systemProvider;

            this.threadingSyncSystem = systemProvider.GetSystem<IThreadingSyncSystem>();

            this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            updatePauseMonitor = new ConcurrentStack<bool>();

            this.AvailableEntities = new List<AvailableEntityVM>();
            ConstructRenderTarget();
            this.BrushType = LevelEditorBrushType.Draw;
            this.MaxQuickToolbarItems = 20;
            this.quickmodel = new QuickAccessEntityVM(levelEditorVM, systemProvider);
        }

        /// <summary>
        /// Does nothing if a render target already exists. The size comes from the tool engine's
        /// screen. If either side is 0 or less, both sides are taken from the back buffer, and each
        /// side is then clamped to at least 1. For example, an engine size of 0x0 with a 1280x720
        /// back buffer gives 1280x720, and a back buffer that is also 0x0 gives 1x1.
        /// </summary>
        private void ConstructRenderTarget()
        {
            if (this.RenderTargetTexture == null)
            {
                int w = this.systemProvider.GetSystem<IEngineSystem>().Engine.ScreenWidth;
                int h = this.systemProvider.GetSystem<IEngineSystem>().Engine.ScreenHeight;
                if (w <= 0 || h <= 0)
                {
                    GraphicsDevice gd = this.systemProvider.GetSystem<IGraphicsSystem>().Graphics;
                    w = gd.PresentationParameters.BackBufferWidth;
                    h = gd.PresentationParameters.BackBufferHeight;
                }

                w = System.Math.Max(1, w);
                h = System.Math.Max(1, h);

                // A colour target with a 24-bit depth buffer, sampled with point filtering and
                // clamp addressing.
                RenderTargetTexture = this.systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<TextureFactory>().CreateRenderTarget(
                    w, h, SurfaceFormat.Color, DepthFormat.Depth24, new CaldaTra.Graphics.TextureSamplerKey(TextureFilter.Point, TextureAddressMode.Clamp));
                this.RenderTargetId = this.systemProvider.GetSystem<IGraphicsSystem>().RegisterRenderTarget(this.RenderTargetTexture.Ref.Texture as RenderTarget2D);
            }
        }

        /// <summary>
        /// Keeps the loaded game's engine resolution in sync with the editor render target.
        /// </summary>
        public void SyncLoadedEngineResolutionToRenderTarget()
        {
            // Returns quietly when there is no loaded engine or the render target handle is no
            // longer valid. Otherwise it sizes the loaded engine to the render target, so the game
            // renders at the target's pixel size.
            if (this.LoadedGameEngine == null || this.RenderTargetTexture == null || !this.RenderTargetTexture.ReferenceIsValid) { return; }

            EngineInstance engine = this.LoadedGameEngine.GetSystem<IEngineSystem>().Engine;
            if (engine == null) { return; }

            engine.SetScreenResolution(this.RenderTargetTexture.Ref.Width, this.RenderTargetTexture.Ref.Height);
        }

        /// <param name="gameFolderName">The full name of the game folder as it appears in '%AppData%/GameDeveloperLauncher/Games/'</param>
        public async Task LoadGameAndScenePicker(string gameFolderName, ITaskReportingContext reporting)
        {
            reporting.PushNewTaskLayer("Loading Into Editor", 2);

            // The token is pushed on the synchronized thread before any loading starts, so the
            // update loop stops advancing the engine that is about to be replaced.
            await this.threadingSyncSystem.AwaitSynchronizedAction(new ThreadedActionSimpleAction(() =>
            {
                this.updatePauseMonitor.Push(true);
            }));

            // Only the game and its engine are loaded here. No render state manager, camera or
            // scene is created, unlike in LoadGameAndDefaultScene.
            this.loadedGame = new PocketGameDeveloper.src.LoadedGameModels.LoadedGameManagerModel(this.systemProvider);
            this.loadedGame.LoadExistingGame(gameFolderName, false);
            this.LoadedGameEngine = this.loadedGame.LoadedGameEngine;
            SyncLoadedEngineResolutionToRenderTarget();

            // This pop matches the push above. A failed TryPop on an empty stack is ignored.
            await this.threadingSyncSystem.AwaitSynchronizedAction(new ThreadedActionSimpleAction(() =>
            {
                bool v;
                this.updatePauseMonitor.TryPop(out v);
            }));

            reporting.PopTaskLayer();
        }

        /// <summary>
        /// Loads an existing game into the editor behavior model. This is meant to happen once the editor scene has loaded and initialized
        /// </summary>
        /// <param name="gameFolderName">The full name of the game folder as it appears in '%AppData%/GameDeveloperLauncher/Games/'</param>
        public async Task LoadGameAndDefaultScene(string gameFolderName, ITaskReportingContext reporting)
        {
            reporting.PushNewTaskLayer("Loading Into Editor", 2);

            // Order matters here: pause, load the game, size its engine, create the edit-mode
            // render state manager, choose the starting scene, add the camera, display the scene,
            // back up the game, then unpause.
            await this.threadingSyncSystem.AwaitSynchronizedAction(new ThreadedActionSimpleAction(() =>
            {
                this.updatePauseMonitor.Push(true);
            }));

            this.loadedGame = new PocketGameDeveloper.src.LoadedGameModels.LoadedGameManagerModel(this.systemProvider);
            this.loadedGame.LoadExistingGame(gameFolderName, false);
            this.LoadedGameEngine = this.loadedGame.LoadedGameEngine;
            SyncLoadedEngineResolutionToRenderTarget();

            this.GameEngineRenderStateManager = new LoadedGameEngineRenderStateManager(this.systemProvider, loadedGame.LoadedGameEngine,
                LoadedGameEngineRenderStateManager.GameMode.EditMode);
            // This may create and save a recovery scene when the game has no scene that loads.
            ulong startingSceneId = this.FindDefaultEditorScene();

            // LoadAndDisplaySceneAsync dereferences EditorCamera, so the camera must exist before
            // any scene is displayed.
            AddEditorCamera();//need a view into the world to render the scene

            await LoadAndDisplaySceneAsync(startingSceneId, reporting);
            await loadedGame.BackupGame();
            reporting.StartSimpleTask("Making Backup");

            await this.threadingSyncSystem.AwaitSynchronizedAction(new ThreadedActionSimpleAction(() =>
            {
                // The brush is reset and the pause token popped in the same synchronized action,
                // so the first unpaused frame already uses the Draw brush.
                this.ChangeBrush(LevelEditorBrushType.Draw);
                bool v;
                this.updatePauseMonitor.TryPop(out v);
            }));

            reporting.PopTaskLayer();
        }

        public async Task CreateAndLoadNewGameFromGameTemplate(string newGameFolderName, AssetPackageItem gameTemplate, ITaskReportingContext reporting)
        {
            reporting.PushNewTaskLayer("Creating New Game", 3);

            await this.threadingSyncSystem.AwaitSynchronizedAction(new ThreadedActionSimpleAction(() =>
            {
                this.updatePauseMonitor.Push(true);
            }));

            this.loadedGame = new PocketGameDeveloper.src.LoadedGameModels.LoadedGameManagerModel(this.systemProvider);
            // The game is created from the template rather than loaded.
            // SyncLoadedEngineResolutionToRenderTarget is not called in this method.
            // LoadAndDisplaySceneAsync sets the engine's resolution from the tool's screen size
            // instead.
            await this.loadedGame.CreateGameAsync(gameTemplate, newGameFolderName, reporting);
            this.LoadedGameEngine = this.loadedGame.LoadedGameEngine;

            reporting.StartSimpleTask("Creating Game");

            this.GameEngineRenderStateManager = new LoadedGameEngineRenderStateManager(this.systemProvider, loadedGame.LoadedGameEngine,
                LoadedGameEngineRenderStateManager.GameMode.EditMode);
            // From here on the sequence matches LoadGameAndDefaultScene: render state manager,
            // starting scene, camera, display, backup, then the brush reset and unpause.
            ulong startingSceneId = this.FindDefaultEditorScene();

            AddEditorCamera();//need a view into the world to render the scene

            await LoadAndDisplaySceneAsync(startingSceneId, reporting);
            reporting.StartSimpleTask("Loading Scene");
            await loadedGame.BackupGame();
            reporting.StartSimpleTask("Making Backup");

            await this.threadingSyncSystem.AwaitSynchronizedAction(new ThreadedActionSimpleAction(() =>
            {
                this.ChangeBrush(LevelEditorBrushType.Draw);
                bool v;
                this.updatePauseMonitor.TryPop(out v);
            }));

            reporting.PopTaskLayer();
        }

        public async Task CreateAndLoadNewGameFromImport(AssetPackageItem gameTemplate, ITaskReportingContext reporting)
        {
            reporting.PushNewTaskLayer("Creating New Game", 2);

            await this.threadingSyncSystem.AwaitSynchronizedAction(new ThreadedActionSimpleAction(() =>
            {
                this.updatePauseMonitor.Push(true);
            }));

            this.loadedGame = new PocketGameDeveloper.src.LoadedGameModels.LoadedGameManagerModel(this.systemProvider);
            // No folder name is passed. The import call sets up the game from the package item
            // alone.
            await this.loadedGame.CreateGameAsImportAsync(gameTemplate, reporting);
            this.LoadedGameEngine = this.loadedGame.LoadedGameEngine;

            reporting.StartSimpleTask("Creating Game");

            this.GameEngineRenderStateManager = new LoadedGameEngineRenderStateManager(this.systemProvider, loadedGame.LoadedGameEngine,
                LoadedGameEngineRenderStateManager.GameMode.EditMode);
            // Same starting-scene, camera and display sequence as the template path.
            ulong startingSceneId = this.FindDefaultEditorScene();

            AddEditorCamera();//need a view into the world to render the scene

            await LoadAndDisplaySceneAsync(startingSceneId, reporting);
            reporting.StartSimpleTask("Loading Scene");
            await loadedGame.BackupGame();
            reporting.StartSimpleTask("Making Backup");

            await this.threadingSyncSystem.AwaitSynchronizedAction(new ThreadedActionSimpleAction(() =>
            {
                this.ChangeBrush(LevelEditorBrushType.Draw);
                bool v;
                this.updatePauseMonitor.TryPop(out v);
            }));

            reporting.PopTaskLayer();
        }

        /// <summary>
        /// Does nothing while no game engine is loaded, and leaves EditorCamera unchanged in that
        /// case. The camera entity starts at z 11 with a 20 by 9 Camera2D and a CMove3D component.
        /// It is added straight to the engine, and its camera handle comes from the loaded game's
        /// asset cache.
        /// </summary>
        private void AddEditorCamera()
        {
            if (this.LoadedGameEngine != null)
            {
                EntityBase e = new EntityBase("EditorCamera", this.LoadedGameEngine);
                e.AddComponent(new CTransform(new Vector3(0, 0, 11), this.LoadedGameEngine));
                this.EditorCamera = this.LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(new Camera2D(20, 9, this.LoadedGameEngine));
                e.AddComponent(this.EditorCamera);
                e.AddComponent(new CMove3D(this.LoadedGameEngine));

                this.LoadedGameEngine.GetSystem<IEngineSystem>().Engine.AddEntity(this.LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(e));
            }
        }

        /// <summary>
        /// Picks the scene to open. First choice is the StartingScene metadata value, if it parses
        /// as ulong, is not 1000, is in the game's scene list and loads. Otherwise it takes the
        /// first listed scene other than 1000 that loads, and writes it to metadata only when no
        /// parsable key existed. If nothing loads, a recovery scene is made.
        /// </summary>
        private ulong FindDefaultEditorScene()
        {
            IAssetCacheSystem assetCache = this.loadedGame.LoadedGameEngine.GetSystem<IAssetCacheSystem>();
            IGameMetadataSystem metadataSystem = this.loadedGame.LoadedGameEngine.GetSystem<IGameMetadataSystem>();

            List<ulong> availableSceneIds = this.loadedGame.getAllSceneIdsForGame();

            bool startingSceneMetaDataKeyExists = false;
            if (metadataSystem.TryGetMetadataValue("StartingScene", out string startingSceneIdString) &&
                ulong.TryParse(startingSceneIdString, out ulong startingSceneId))
            {
                // This flag is set even when the stored scene fails the checks below. A stale id
                // is therefore left in metadata. For example, with "42" stored, scenes [7, 42]
                // listed and 42 failing to load, scene 7 is returned and "42" stays.
                startingSceneMetaDataKeyExists = true;
                // Only whether TryLoadObject succeeds matters. The handle it returns is discarded.
                if (startingSceneId != 1000ul && availableSceneIds.Contains(startingSceneId) && assetCache.TryLoadObject(startingSceneId, out ObjectHandle _))
                {
                    return startingSceneId;
                }
            }

            foreach (ulong sceneId in availableSceneIds)
            {
                if (sceneId != 1000ul && assetCache.TryLoadObject(sceneId, out ObjectHandle _))
                {
                    if (!startingSceneMetaDataKeyExists)
                    {
                        metadataSystem.SetMetadataValue("StartingScene", sceneId.ToString());
                    }

                    return sceneId;
                }
            }

            return this.CreateRecoverySceneAndSetAsStartingScene();
        }

        /// <summary>
        /// Creates an empty scene and saves it under the first free name RecoveredScene_0,
        /// RecoveredScene_1 and so on. It then writes its serialized id to StartingScene and
        /// returns that id. For example, if files _0 and _1 exist, the scene is saved as
        /// RecoveredScene_2.
        /// </summary>
        private ulong CreateRecoverySceneAndSetAsStartingScene()
        {
            IAssetCacheSystem assetCache = this.loadedGame.LoadedGameEngine.GetSystem<IAssetCacheSystem>();
            IFilePathSystem filePathSystem = this.loadedGame.LoadedGameEngine.GetSystem<IFilePathSystem>();
            IGameMetadataSystem metadataSystem = this.loadedGame.LoadedGameEngine.GetSystem<IGameMetadataSystem>();

            ObjectHandle<Scene> rescueHandle = assetCache.RequestHandleForAsset(new Scene("RecoveredScene", LoadedGameEngine));
            int tryIndex = 0;
            string trySaveName = $"RecoveredScene_0";
            SerializedFileLocation trySaveLocation = filePathSystem.CreateAssetFileLocation(trySaveName, typeof(Scene));
            while (assetCache.FileExistsAtLocation(trySaveLocation))
            {
                tryIndex++;
                trySaveName = $"RecoveredScene_{tryIndex}";
                trySaveLocation = filePathSystem.CreateAssetFileLocation(trySaveName, typeof(Scene));
            }

            // The name is set to the free name before saving, so the scene's name matches its
            // file.
            rescueHandle.Ref.Name = trySaveName;
            assetCache.SaveAssetToDisk(rescueHandle, trySaveLocation);

            metadataSystem.SetMetadataValue("StartingScene", rescueHandle.SerializedReferenceId.ToString());
            return rescueHandle.SerializedReferenceId;
        }

        /// <summary>
        /// Rebuilds the editor view after play mode. It captures the ids of the current scene and
        /// UI screen before unloading, because unloading can dispose and null CurrentScene. It then
        /// reloads whichever kind of scene was open and switches the render state back to edit
        /// mode. It pops one pause token but pushes none, so a push has to be made before this is
        /// called.
        /// </summary>
        public async Task ReloadCurrentSceneOnReturnFromPlayAsync(ITaskReportingContext reporting)
        {
            reporting.PushNewTaskLayer("Returning to Editor", 2);
            // CurrentScene must be non-null here.
            ulong curSceneId = this.CurrentScene.SerializedReferenceId;
            ulong curScreenId = this.idOfScreenInUIScrubScene;

            await UnloadLoadedScenesAsync(reporting);
            reporting.StartSimpleTask("Unloading all scenes");

            if (this.currentSceneIsUIScrubScene)
            {
                await LoadAndDisplayUIEditScene(curScreenId, reporting);
            }
            else
            {
                await LoadAndDisplaySceneAsync(curSceneId, reporting);
            }

            reporting.StartSimpleTask("Loading editor scene");

            await this.threadingSyncSystem.AwaitSynchronizedAction(new ThreadedActionSimpleAction(() =>
            {
                // The mode change and the pop share one synchronized action, so updates resume
                // only once edit mode is set again.
                this.GameEngineRenderStateManager.SetGameMode(LoadedGameEngineRenderStateManager.GameMode.EditMode, false);

                bool v;
                this.updatePauseMonitor.TryPop(out v);
            }));
        }

        /// <summary>
        /// Unloads every scene the loaded cache holds in memory, except id 1000. It removes each
        /// scene from the engine by name and force-unloads it and its group from the cache, keeping
        /// only the UI edit scene, which stays cached for reuse. It then unloads each loaded
        /// UIScreen group once. Finally, on the synchronized thread, it disposes and clears
        /// CurrentScene unless that is the UI edit scene.
        /// </summary>
        public async Task UnloadLoadedScenesAsync(ITaskReportingContext reporting)
        {
            IAssetCacheSystem assetCache = this.LoadedGameEngine.GetSystem<IAssetCacheSystem>();
            HashSet<ulong> allCachedSceneIds = assetCache.AllAssetIdsOfType<Scene>();
            // Ids are gathered first so the progress layer below can be sized with their count.
            List<ulong> loadedCachedSceneIds = new List<ulong>();
            foreach (ulong sceneId in allCachedSceneIds)
            {
                if (sceneId != 1000ul && assetCache.IsLoadedAndCachedInMemory(sceneId))
                {
                    loadedCachedSceneIds.Add(sceneId);
                }
            }

            reporting.PushNewTaskLayer("Unloading All Loaded Scenes", loadedCachedSceneIds.Count);

            // This call builds the UI edit scene if it does not exist yet, so an unload can create
            // it.
            ObjectHandle<Scene> screenScuff = this.GetUIEditScruffScene();

            foreach (ulong sceneId in loadedCachedSceneIds)
            {
                ObjectHandle<Scene> scene = assetCache.LoadObject<Scene>(sceneId);
                this.LoadedGameEngine.GetSystem<IEngineSystem>().Engine.UnloadScene(scene.Ref.Name);
                if(scene.Ref != screenScuff.Ref)
                {
                    assetCache.ForceUnloadAssetAndGroup(scene.Ref);
                }
                reporting.StartSimpleTask("Unloading Scene");
            }

            //gotta clear all the screens so it doesn't hold onto tetures/meshes when the atlas/mesh cache is cleared
            //only remove if the asset group is loaded
            List<ulong> cachedScreenIdOnlyOnce = new List<ulong>();
            // Only a screen that is first in its asset group is queued, so each group is unloaded
            // once. For example, for a group [12, 15] where both screens are loaded, only 12 is
            // queued.
            HashSet<ulong> allCachedScreenIds = assetCache.AllAssetIdsOfType<UIScreen>();
            foreach (ulong screenId in allCachedScreenIds)
            {
                if (assetCache.IsLoadedAndCachedInMemory(screenId) && assetCache.AssetHasGroup(screenId))
                {
                    List<ulong> group = assetCache.AssetsInAssetGroup(assetCache.AssetGroupIdForAsset(screenId));
                    if (group.Count > 0 && group[0] == screenId)
                    {
                        cachedScreenIdOnlyOnce.Add(screenId);
                    }
                }
            }

            foreach (ulong screenId in cachedScreenIdOnlyOnce)
            {
                assetCache.ForceUnloadAssetAndGroup(screenId);
            }

            await this.threadingSyncSystem.AwaitSynchronizedAction(new ThreadedActionSimpleAction(() =>
            {
                // After this, CurrentScene is null for normal scenes. SaveSceneAsync and the edit
                // methods need a scene loaded again before they are used.
                if(this.CurrentScene != null && this.CurrentScene.Ref != screenScuff.Ref)
                {
                    this.CurrentScene.DisposeHandle();
                    this.CurrentScene = null;
                }
            }));

            reporting.PopTaskLayer();
        }

        /// <summary>
        /// Loads the UIScreen asset, then shows the shared UI edit scene with that screen placed in
        /// it.
        /// </summary>
        public async Task LoadAndDisplayUIEditScene(ulong screenId, ITaskReportingContext reporting)
        {
            IAssetCacheSystem assetCache = LoadedGameEngine.GetSystem<IAssetCacheSystem>();
            ObjectHandle<UIScreen> scrubScreen = await assetCache.LoadObjectAsync<UIScreen>(screenId);

            await LoadAndDisplaySceneAsync(GetUIEditScruffScene(), isUIScrub: true, screenToLoadIntoScrub: scrubScreen, reporting);
        }

        /// <summary>
        /// Loads the scene asset by id and shows it as a normal, non-UI scene.
        /// </summary>
        public async Task LoadAndDisplaySceneAsync(ulong sceneId, ITaskReportingContext reporting)
        {
            IAssetCacheSystem assetCache = LoadedGameEngine.GetSystem<IAssetCacheSystem>();
            ObjectHandle<Scene> nextSceneToLoad = await assetCache.LoadObjectAsync<Scene>(sceneId);
            await LoadAndDisplaySceneAsync(nextSceneToLoad, false, null, reporting);
        }

        /// <summary>
        /// Shared by normal and UI edit loads. The scene is added to the engine under its name and
        /// the engine processes once, before the component lookups below. Every change that the
        /// editor's view and input read is then applied together on the synchronized thread.
        /// </summary>
        private async Task LoadAndDisplaySceneAsync(ObjectHandle<Scene> sceneToLoad, bool isUIScrub,
            ObjectHandle<UIScreen> screenToLoadIntoScrub, ITaskReportingContext reporting)
        {
            reporting.PushNewTaskLayer("Loading Scene Into Editor", 3);

            IThreadingSyncSystem threadingSyncSystem = this.systemProvider.GetSystem<IThreadingSyncSystem>();
            EngineInstance engine = LoadedGameEngine.GetSystem<IEngineSystem>().Engine;

            ObjectHandle<Scene> nextScene = sceneToLoad;
            engine.AddScene(nextScene.Ref.Name, nextScene);
            engine.Process();

            if (isUIScrub)
            {
                // The UI edit scene's UI manager rebuilds its root draw command for the screen now
                // added to the engine.
                engine.FindComponent<CUIManager>().Ref.RecreateRootDrawCommand();
            }

            reporting.StartSimpleTask("Loading Scene");

            // The loaded engine is sized to the tool's own screen here. HandleGameDraw later
            // matches it to the viewport.
            await threadingSyncSystem.AwaitSynchronizedAction(new ThreadedActionSimpleAction(() =>
            {
                engine.SetScreenResolution(this.systemProvider.GetSystem<IEngineSystem>().Engine.ScreenWidth,
                    this.systemProvider.GetSystem<IEngineSystem>().Engine.ScreenHeight);
                //the following needs to be run on main because OpenGL. The game engine may or may not use OpenGL or even run on another thread.

                this.CurrentScene = nextScene;
                this.currentSceneIsUIScrubScene = isUIScrub;
                if (!isUIScrub)
                {
                    // Only normal scenes get a new grid placement helper, built on the engine's
                    // CTileMap, working on layer 1. They also get a fresh prefab list.
                    PlacementHelper = new GridLevelPlacementHelper(LoadedGameEngine.GetSystem<IEngineSystem>().Engine.FindComponent<CTileMap>(), this.systemProvider);
                    GridLevelPlacementHelper gridPlacementHelper = (GridLevelPlacementHelper)this.PlacementHelper;
                    gridPlacementHelper.SetLayerIndex(1);
                    this.updateAvailableEntities();
                }

                // The editor camera is registered on each load because the scene was just
                // replaced.
                LoadedGameEngine.GetSystem<IEngineSystem>().Engine.RegisterCamera(this.EditorCamera.Ref);

                Vector3 prevPos = this.EditorCamera.Ref.EntityHandle.Ref.Transform.Ref.Position;
                // The camera is recentred on x and y. Its z, which sets how far it stands from the
                // level, is kept.
                this.EditorCamera.Ref.EntityHandle.Ref.Transform.Ref.Position = new Vector3(0, 0, prevPos.Z);

                if (isUIScrub)
                {
                    // The screen id is stored for the return from play, and the overlay state
                    // manager is given the screen to show.
                    this.idOfScreenInUIScrubScene = screenToLoadIntoScrub.SerializedReferenceId;
                    engine.FindComponent<CaldaTra.TEMP_POCKET_STUFF.CGameOverlayStateManager>().Ref.ManagedUIScreen = screenToLoadIntoScrub;
                }
                if (this.PropertyChanged_CurrentScene != null) this.PropertyChanged_CurrentScene(this, null);

                string sceneTypeString = "none";
                // The scene type is read through a SceneTool and recorded as a crash string. The
                // tool is disposed right after use. currentSceneUIEditor is true only when the
                // type is "UIScreenType"; a scene with no type counts as "none".
                SceneTool tool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SceneTool>(nextScene.Ref.SerializedAssetId);
                if (tool.SceneHasType())
                {
                    sceneTypeString = tool.GetSceneType();
                    systemProvider.GetSystem<IAnalyticsSystem>().CrashSetString("LastLoadedSceneType", sceneTypeString);
                }
                tool.DisposeTool();
                this.currentSceneUIEditor = sceneTypeString == "UIScreenType";
                }));

            reporting.PopTaskLayer();
        }

        /// <summary>
        /// Pauses, saves the current scene, unloads all scenes, opens the UI edit scene for the
        /// given screen, then unpauses. Saving has to come before unloading, because unloading
        /// disposes CurrentScene.
        /// </summary>
        public async Task SwitchToUIEditSceneForScreen(ulong screenId, ITaskReportingContext reporting)
        {
            reporting.PushNewTaskLayer("Switching Scenes", 3);

            await this.threadingSyncSystem.AwaitSynchronizedAction(new ThreadedActionSimpleAction(() =>
                {
                    this.updatePauseMonitor.Push(true);
                }));

            await this.SaveSceneAsync(reporting);
            reporting.StartSimpleTask("Saving current scene");

            await this.UnloadLoadedScenesAsync(reporting);
            reporting.StartSimpleTask("Unloading old scene");

            await this.LoadAndDisplayUIEditScene(screenId, reporting);
            reporting.StartSimpleTask("Loading new scene");

            await this.threadingSyncSystem.AwaitSynchronizedAction(new ThreadedActionSimpleAction(() =>
                {
                    bool v;
                    this.updatePauseMonitor.TryPop(out v);
                }));

            reporting.PopTaskLayer();
        }

        /// <summary>
        /// Same sequence as SwitchToUIEditSceneForScreen, but it opens a normal scene by id. If the
        /// current scene is the UI edit scene, the save step does nothing.
        /// </summary>
        public async Task SwitchToNewSceneAsync(ulong newSceneId, ITaskReportingContext reporting)
        {
            reporting.PushNewTaskLayer("Switching Scenes", 3);

            await this.threadingSyncSystem.AwaitSynchronizedAction(new ThreadedActionSimpleAction(() =>
                {
                    this.updatePauseMonitor.Push(true);
                }));

            await this.SaveSceneAsync(reporting);
            reporting.StartSimpleTask("Saving current scene");

            await this.UnloadLoadedScenesAsync(reporting);
            reporting.StartSimpleTask("Unloading old scene");

            await this.LoadAndDisplaySceneAsync(newSceneId, reporting);
            reporting.StartSimpleTask("Loading new scene");

            await this.threadingSyncSystem.AwaitSynchronizedAction(new ThreadedActionSimpleAction(() =>
            {
                bool v;
                this.updatePauseMonitor.TryPop(out v);
            }));
            reporting.PopTaskLayer();
        }

        /// <summary>
        /// Stores the selection and raises PropertyChanged_SelectedAvailableEntity.
        /// </summary>
        public void setSelectedAvailableEntity(AvailableEntityVM toSet)
        {
            this.SelectedAvailableEntity = toSet;
            if (this.PropertyChanged_SelectedAvailableEntity != null) this.PropertyChanged_SelectedAvailableEntity(this, null);
        }

        /// <summary>
        /// Stores the brush and raises PropertyChanged_BrushType.
        /// </summary>
        public void setSelectedBrush(LevelEditorBrushType brushType)
        {
            this.BrushType = brushType;
            if (this.PropertyChanged_BrushType != null) this.PropertyChanged_BrushType(this, null);
        }

        /// <summary>
        /// Returns null when the placement helper is missing or has no layers. Otherwise it moves
        /// to the next layer and returns that layer's name.
        /// </summary>
        public string MoveNextLayer()
        {
            ILevelLayerProvider gridPlacementHelper = this.PlacementHelper as ILevelLayerProvider;
            if (gridPlacementHelper == null)
            {
                return null;
            }

            gridPlacementHelper.MoveNextLayer();
            return gridPlacementHelper.CurrentLayerName;
        }

        /// <summary>
        /// Replaces the whole quick toolbar with the folder's entities, then notifies the view.
        /// </summary>
        public void AddAllEntitiesInFolderToQuickbar(List<AvailableEntityVM> folderentities)
        {
            quickmodel.Entities.Clear();
            quickmodel.Entities.AddRange(folderentities);
            if (this.PropertyChanged_ToolbarEntities != null) this.PropertyChanged_ToolbarEntities(this, null);
        }

        /// <summary>
        /// An index at or past the end appends the entity. With overwrite, any entry with the same
        /// serialized id is removed before inserting at the index. Without overwrite, an entry that
        /// is already present is moved: the index counts slots before removal. For example, moving
        /// A to index 2 in [A,B,C] removes A, inserts at 1, and gives [B,A,C]. The list is then
        /// trimmed from the end to the cap.
        /// </summary>
        public void AddEntityToQuickBar(AvailableEntityVM toAddToToolbar, int index, bool overwrite)
        {
            if (index >= this.quickmodel.Entities.Count)
            {
                this.quickmodel.Entities.Add(toAddToToolbar);
            }
            else
            {
                if (overwrite)
                {
                    AvailableEntityVM toRemove = null;
                    foreach (AvailableEntityVM entity in this.quickmodel.Entities)
                    {
                        // If the same id appears more than once, the last match is the one
                        // removed.
                        if (entity.Entity.SerializedReferenceId == toAddToToolbar.Entity.SerializedReferenceId)
                        {
                            toRemove = entity;
                        }
                    }
                    if (toRemove != null)
                    {
                        this.quickmodel.Entities.Remove(toRemove);
                    }
                    this.quickmodel.Entities.Insert(index, toAddToToolbar);
                }
                else
                {
                    if (this.quickmodel.Entities.Contains(toAddToToolbar))
                    {
                        int oldIndex = this.quickmodel.Entities.IndexOf(toAddToToolbar);
                        this.quickmodel.Entities.Remove(toAddToToolbar);
                        this.quickmodel.Entities.Insert(oldIndex < index? index-1 : index, toAddToToolbar);
                    }
                    else
                    {
                        this.quickmodel.Entities.Insert(index, toAddToToolbar);
                    }
                }

            }
            // Extra entries are dropped from the end. For example, with the cap at 20, a 21st
            // entry pushes out the last one.
            while (this.quickmodel.Entities.Count > this.MaxQuickToolbarItems)
            {
                this.quickmodel.Entities.RemoveAt(this.quickmodel.Entities.Count - 1);
            }

            if (this.quickmodel.Entities.Count > 0)
            {
                // After each add, the selection moves to the first toolbar entry.
                this.setSelectedAvailableEntity(this.quickmodel.Entities[0]);
            }
            if (this.PropertyChanged_ToolbarEntities != null) this.PropertyChanged_ToolbarEntities(this, null);
        }

        /// <summary>
        /// Removes the last entry whose entity has this serialized id. The event is raised only
        /// when something was removed.
        /// </summary>
        public void removeEntityFromQuickbar(ulong entityID)
        {
            AvailableEntityVM toRemove = null;
            foreach (AvailableEntityVM entity in this.quickmodel.Entities)
            {
                if (entity.Entity.SerializedReferenceId == entityID)
                {
                    toRemove = entity;
                }
            }
            if (toRemove != null)
            {
                this.quickmodel.Entities.Remove(toRemove);
                if (this.PropertyChanged_ToolbarEntities != null) this.PropertyChanged_ToolbarEntities(this, null);
            }
        }

        /// <summary>
        /// Rebuilds AvailableEntities from the loaded game's root prefabs, skipping those in the
        /// deleted-assets folder. Existing view models are reused when their prefab is equal, so
        /// entries keep their identity. The toolbar is cleared and refilled only when it held fewer
        /// than the cap. For example, with 5 of 20 it is refilled with the first 20 listed prefabs,
        /// while a full toolbar is left alone.
        /// </summary>
        private void updateAvailableEntities()
        {
            List<AvailableEntityVM> old = new List<AvailableEntityVM>(this.AvailableEntities);
            this.AvailableEntities.Clear();
            bool beganEmpty = false;
            if(this.quickmodel.Entities.Count < this.MaxQuickToolbarItems)
            {
                beganEmpty = true;
                this.quickmodel.Entities.Clear();
            }
            // With no engine loaded, the list and possibly the toolbar stay empty, and no events
            // are raised.
            if (this.LoadedGameEngine == null)
            {
                return;
            }
            List<ObjectHandle<PrefabWrapper>> entityPrefabs = this.loadAllPrefabs();
            GamePrefabTool prefabStateTool = this.loadedGame.LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithStateForGame<GamePrefabTool>();
            // The deleted-assets folder is fetched or created, and the tool is disposed at once.
            // Only its asset id set is kept.
            FolderToolMetaDataModel deletedFolder = prefabStateTool.getOrMakeDeletedAssetsFolder();
            prefabStateTool.DisposeTool();
            HashSet<ulong> deletedSet = deletedFolder.assetlist;
            foreach (ObjectHandle<PrefabWrapper> pref in entityPrefabs)
            {
                if (!deletedSet.Contains((pref.Ref.WrappedObject.BaseRef.SerializedAssetId)))
                {
                    AvailableEntityVM toAdd = old.Find((AvailableEntityVM a) => { return a.EntityPrefab.Ref.Equals(pref.Ref); });
                    if (toAdd != null)
                    {
                        this.AvailableEntities.Add(toAdd);
                        if (beganEmpty && quickmodel.Entities.Count < this.MaxQuickToolbarItems)
                        {
                            this.quickmodel.Entities.Add(toAdd);
                        }
                    }
                    else
                    {
                        AvailableEntityVM newAvailableEntityRef = new AvailableEntityVM(pref, this.quickmodel, this.LoadedGameEngine);
                        this.AvailableEntities.Add(newAvailableEntityRef);
                        if (beganEmpty && quickmodel.Entities.Count < this.MaxQuickToolbarItems)
                        {
                            this.quickmodel.Entities.Add(newAvailableEntityRef);
                        }
                    }
                }
            }
            if (this.PropertyChanged_AvailableEntities != null) this.PropertyChanged_AvailableEntities(this, null);
            if (this.PropertyChanged_ToolbarEntities != null) this.PropertyChanged_ToolbarEntities(this, null);
        }

        /// <summary>
        /// Returns only prefabs that come first in their asset group. Prefabs that sit inside
        /// another asset's group are left out.
        /// </summary>
        private List<ObjectHandle<PrefabWrapper>> loadAllPrefabs()
        {
            IAssetCacheSystem assetCache = LoadedGameEngine.GetSystem<IAssetCacheSystem>();
            HashSet<ulong> prefabSet = assetCache.AllAssetIdsOfType<PrefabWrapper>();
            List<ObjectHandle<PrefabWrapper>> returnList = new List<ObjectHandle<PrefabWrapper>>();
            foreach (ulong prefabId in prefabSet)
            {
                ulong group = assetCache.AssetGroupIdForAsset(prefabId);
                List<ulong> list = assetCache.AssetsInAssetGroup(group);
                if (list.IndexOf(prefabId) == 0)
                {
                    returnList.Add(assetCache.LoadObject<PrefabWrapper>(prefabId));
                }
            }
            return returnList;
        }

        /// <summary>
        /// Does nothing for the UI edit scene. Otherwise it resaves the current scene through the
        /// loaded cache and clears the dirty flag on the synchronized thread. CurrentScene must be
        /// set before this is called.
        /// </summary>
        public async Task SaveSceneAsync(ITaskReportingContext reporting)
        {
            if (this.currentSceneIsUIScrubScene) { return; }
            reporting.PushNewTaskLayer("Save Scene", 1);

            this.LoadedGameEngine.GetSystem<IAssetCacheSystem>().ResaveAsset(CurrentScene.Ref, true);

            await this.systemProvider.GetSystem<IThreadingSyncSystem>().AwaitSynchronizedAction(new ThreadedActionSimpleAction(()=> { setSceneDirty(false); }));

            reporting.StartSimpleTask("Saving");
            reporting.PopTaskLayer();
        }

        /// <summary>
        /// Copies an asset package item from the tool's own cache into the loaded game. The root
        /// and supporting items are exported as a serialized pack and imported into the loaded
        /// cache, which gives them new ids. The first asset of each group is then saved under a
        /// free name, groups in ascending id order. After saving the game, the editor tool data is
        /// remapped to the new ids and the prefab list is rebuilt. The last prefab is selected and
        /// given the package's filter key as its entity type.
        /// </summary>
        public void CreateObjectTemplate(AssetPackageItem toCopy)
        {
            string groupName = (string)toCopy.Identifiers["AssetPackFilterKey"];

            IAssetCacheSystem assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            ITypeManifestSystem manifestSystem = systemProvider.GetSystem<ITypeManifestSystem>();
            IAssetCacheSystem assetCacheLoaded = LoadedGameEngine.GetSystem<IAssetCacheSystem>();
            IFilePathSystem filePathLoaded = LoadedGameEngine.GetSystem<IFilePathSystem>();

            List<ObjectHandle> refsInPackageItem = new List<ObjectHandle>() { toCopy.RootItem };
            refsInPackageItem.AddRange(toCopy.SupportingItems);
            assetCache.ExportAssetAsPack(refsInPackageItem, out List<byte[]> serializedAssets, out List<ulong> rootAssetIds,
                out List<List<ulong>> assetGroups, out Dictionary<ulong, EditorToolDataCollectionForAsset> editorToolDataPerAsset);
            DeserializedPackageToRegister packInfo = assetCacheLoaded.ImportAssetPackageItem(serializedAssets, rootAssetIds, assetGroups, manifestSystem);

            List<ulong> sortedGroupIds = packInfo.AssetsPerGroup.Keys.ToList();
            sortedGroupIds.Sort();
            for (int i = 0; i < sortedGroupIds.Count; i++)
            {
                ulong group = sortedGroupIds[i];
                List<ISerializableReferenceAsset> assetsInGroup = packInfo.AssetsPerGroup[group];

                ISerializableReferenceAsset rootAssetInGroup = assetsInGroup[0];
                ObjectHandle assetRefInGroup = assetCacheLoaded.RequestHandleForAsset(rootAssetInGroup);

                int copyOfIndex = 0;
                Type assetType = assetRefInGroup.BaseRef.GetType();
                string asType;
                // SpriteAnimation and PrefabWrapper get fixed labels. Other types use their class
                // name, so names read like Prefab_0 or SpriteAnimation_3.
                if (assetType.Equals(typeof(SpriteAnimation)))
                {
                    asType = "SpriteAnimation";
                }
                else if (assetType.Equals(typeof(PrefabWrapper)))
                {
                    asType = "Prefab";
                }
                else
                {
                    asType = assetType.Name;//default
                }
                string saveNameTemplate = "{0}_{1}";
                string trySaveName = string.Format(saveNameTemplate, asType, copyOfIndex);
                SerializedFileLocation trySaveLocation = filePathLoaded.CreateAssetFileLocation(trySaveName, assetRefInGroup.BaseRef.GetType());
                // Probing continues until no file exists. For example, if Prefab_0 and Prefab_1
                // are taken, the asset is saved as Prefab_2.
                while (assetCacheLoaded.FileExistsAtLocation(trySaveLocation))
                {
                    copyOfIndex++;
                    trySaveName = string.Format(saveNameTemplate, asType, copyOfIndex);
                    trySaveLocation = filePathLoaded.CreateAssetFileLocation(trySaveName, assetRefInGroup.BaseRef.GetType());
                }

                assetCacheLoaded.SaveAssetToDisk(assetRefInGroup, filePathLoaded.CreateAssetFileLocation(trySaveName, assetRefInGroup.BaseRef.GetType()));
            }

            assetCacheLoaded.SaveGame();

            // The tool data exported with the pack is keyed by the old ids, so it is remapped
            // through the import's old-to-new table.
            LoadedGameEngine.GetSystem<IEditorToolsSystem>().ImportAndRemapIdsForEditorToolData(editorToolDataPerAsset, packInfo.OldToNewAssetIdRemapping);
            updateAvailableEntities();
            this.setSelectedAvailableEntity(AvailableEntities.Last());
            EntityPrefabTool entityStateTool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<EntityPrefabTool>(this.AvailableEntities.Last().Entity.BaseRef.SerializedAssetId);
            entityStateTool.SetEntityType(groupName);
        }

        /// <summary>
        /// Applies the current brush at a screen point, using only its x and y in world space.
        /// Erase removes the instance only when an entity is found there and the helper clears the
        /// cell. Draw asks the helper whether the selected prefab fits. It clones an instance and
        /// adds it to the scene only if the helper places it. Any other brush does nothing here.
        /// </summary>
        public void LevelInteractionClick(Vector2 clickedLocation)
        {
            AvailableEntityVM selectedAvailable = SelectedAvailableEntity;

            if (BrushType == LevelEditorBrushType.Erase)
            {
                Vector3 positionInLoadedEngine = get3DPositionInLoadedEngineOfClick(clickedLocation);
                Vector2 pos = new Vector2(positionInLoadedEngine.X,
                    positionInLoadedEngine.Y);//ain't doing depth stuff lmao
                ObjectHandle<EntityBase> hitEntity = PlacementHelper.EntityAt(pos, LoadedGameEngine);
                // PlaceEntity is called with a null entity, which asks the helper to clear that
                // cell before the instance is removed from the scene.
                if (hitEntity != null && PlacementHelper.PlaceEntity(pos, null, LoadedGameEngine))
                {
                    this.CurrentScene.Ref.RemovePrefabInstance(hitEntity.Ref);
                    setSceneDirty(true);
                }
            }
            else if (BrushType == LevelEditorBrushType.Draw && selectedAvailable != null)
            {
                Vector3 positionInLoadedEngine = get3DPositionInLoadedEngineOfClick(clickedLocation);
                Vector2 pos = new Vector2(positionInLoadedEngine.X, positionInLoadedEngine.Y);
                Vector3 actualEntityPositionToPlaceAt = Vector3.Zero;
                bool canPlaceEntityWithHelper = false;
                PlacementHelper.CalculatePlacement(pos, selectedAvailable.Entity, LoadedGameEngine, out actualEntityPositionToPlaceAt, out canPlaceEntityWithHelper);
                if (canPlaceEntityWithHelper)
                {
                    PrefabWrapper prefab = null;
                    ObjectHandle<EntityBase> instanceClone = selectedAvailable.CreateEntityInstance(out prefab);
                    if (PlacementHelper.PlaceEntity(pos, instanceClone, LoadedGameEngine))
                    {
                        this.CurrentScene.Ref.AddPrefabInstance(prefab, instanceClone.Ref);
                        setSceneDirty(true);
                        // The warning opens only when a placement brings the count to exactly 100,
                        // not on each placement after that.
                        if(this.CurrentScene.Ref.Entities.Count == 100)
                        {
                            GenericPopupWindow gernericPopUp = new GenericPopupWindow("Careful! You are hitting memory limits."
                                + System.Environment.NewLine + System.Environment.NewLine
                                + "Things may start to lag. You should think about breaking this into two levels.",
                                "speedometer",
                                Color.Red, this.systemProvider);
                            this.screenManager.TransitionToNewScreenForControl(gernericPopUp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the camera by the direction times 0.1, or 0.5 when scrolling fast, and keeps z.
        /// For example, (1,0) with fast scrolling moves it 0.5 along x.
        /// </summary>
        public void EditorCameraKeyboardMove(Vector2 direction, bool scrollFast)
        {
            if (this.EditorCamera != null && this.EditorCamera.ReferenceIsValid)
            {
                float vel = scrollFast ? 0.5f : 0.1f;
                this.EditorCamera.Ref.EntityHandle.Ref.Transform.Ref.Position += new Vector3(direction.X, direction.Y, 0) * vel;
            }
        }

        /// <summary>
        /// Works only with the Move brush. Both ends are turned into world points before the camera
        /// moves, and the camera shifts by the opposite of their difference, so the dragged point
        /// follows the pointer.
        /// </summary>
        public void EditorCameraDragged(Vector2 dragStart, Vector2 dragEnd)
        {
            if (this.EditorCamera != null && this.EditorCamera.ReferenceIsValid && BrushType == LevelEditorBrushType.Move)
            {
                Vector3 posOfStart = get3DPositionInLoadedEngineOfClick(dragStart);
                Vector3 posOfEnd = get3DPositionInLoadedEngineOfClick(dragEnd);
                Vector3 posDif = posOfEnd - posOfStart;
                this.EditorCamera.Ref.EntityHandle.Ref.Transform.Ref.Position -= posDif;
            }
        }

        /// <summary>
        /// Like EditorCameraDragged, but with no brush check and half the movement. For example, a
        /// 4-unit world drag moves the camera 2 units.
        /// </summary>
        public void EditorCameraDraggedGuesture(Vector2 dragStart, Vector2 dragEnd)
        {
            if (this.EditorCamera != null && this.EditorCamera.ReferenceIsValid)
            {
                    Vector3 posOfStart = get3DPositionInLoadedEngineOfClick(dragStart);
                    Vector3 posOfEnd = get3DPositionInLoadedEngineOfClick(dragEnd);
                    Vector3 posDif = posOfEnd - posOfStart;
                    this.EditorCamera.Ref.EntityHandle.Ref.Transform.Ref.Position -= posDif/2;
            }
        }

        public void SetEditorCameraZoom(float zoomLevel)
        {
            if (this.EditorCamera != null && this.EditorCamera.ReferenceIsValid)
            {
                this.EditorCamera.Ref.zoom(zoomLevel);
            }
        }

        /// <summary>
        /// Goes through setSelectedBrush, so PropertyChanged_BrushType is raised.
        /// </summary>
        public void ChangeBrush(LevelEditorBrushType changeTo)
        {
            this.setSelectedBrush(changeTo);
        }
        /// <summary>
        /// Only stores the cap. The toolbar is trimmed to it on the next add or rebuild.
        /// </summary>
        public void setMax(int num)
        {
            this.MaxQuickToolbarItems = num;
        }

        /// <summary>
        /// Does nothing without a current scene. Otherwise the colour change marks the scene dirty.
        /// </summary>
        public void SetSceneBackgroundColor(Color color)
        {
            if (this.CurrentScene == null)
            {
                return;
            }

            this.CurrentScene.Ref.BackgroundColor = color;
            setSceneDirty(true);
        }

        /// <summary>
        /// Projects through the loaded engine's active camera at depth 0.1, then sets z to 0 so
        /// points lie on the level plane. Returns Vector3.Zero while no editor camera exists.
        /// </summary>
        private Vector3 get3DPositionInLoadedEngineOfClick(Vector2 pos)
        {
            if (EditorCamera != null)
            {
                IEngineSystem system = LoadedGameEngine.GetSystem<IEngineSystem>();
                Vector3 clickPos = system.Engine.Camera.ScreenToWorldSpace(MouseObject.MousePositionToHomogenousScreenPosition(pos, system.Engine), 0.1f);
                clickPos.Z = 0;
                return clickPos;
            }
            else
            {
                return Vector3.Zero;
            }
        }

        /// <summary>
        /// Raises PropertyChanged_SceneDirty on every call, even when the value does not change.
        /// </summary>
        private void setSceneDirty(bool setValue)
        {
            sceneDirty = setValue;
            if (this.PropertyChanged_SceneDirty != null) this.PropertyChanged_SceneDirty(this, null);
        }

        /// <summary>
        /// Builds the UI edit scene once. It holds a following camera at z 11 and a UI manager
        /// entity whose 32 by 18 UI area is scaled by 0.5 to 16 by 9 world units. That entity sits
        /// at (-8, 4.5, 4.5): -(32/2)*0.5, (18/2)*0.5 and 9*0.5. The overlay state manager starts
        /// with no screen, and LoadAndDisplaySceneAsync assigns one later.
        /// </summary>
        private ObjectHandle<Scene> GetUIEditScruffScene()
        {
            if (uiEditingScene == null)
            {

                IAssetCacheSystem assetCache = loadedGame.LoadedGameEngine.GetSystem<IAssetCacheSystem>();

                uiEditingScene = assetCache.RequestHandleForAsset(new Scene("UIEdit", this.loadedGame.LoadedGameEngine));

                EntityBase cameraEntity = new EntityBase("UIEditorSceneCamera", loadedGame.LoadedGameEngine);
                cameraEntity.AddComponent(new CTransform(new Vector3(0, 0, 11), loadedGame.LoadedGameEngine));
                Camera2D cameraComponent = new Camera2D(20, 9, loadedGame.LoadedGameEngine);
                cameraEntity.AddComponent(cameraComponent);
                cameraEntity.AddComponent(new CaldaTra.TEMP_POCKET_STUFF.C2DFollowingCamera(loadedGame.LoadedGameEngine));
                uiEditingScene.Ref.AddEntity(assetCache.RequestHandleForAsset(cameraEntity));

                int uiWidth = 32;
                int uiHeight = 18;
                float scale = 0.5f;

                EntityBase uiManagementEntity = new EntityBase(loadedGame.LoadedGameEngine);
                uiManagementEntity.AddComponent(new CTransform(
                    new Vector3(-(uiWidth / 2f), uiHeight / 2f, 9) * scale,
                    Quaternion.Identity,
                    Vector3.One * scale,
                    loadedGame.LoadedGameEngine
                ));
                CUIManager cUIManager = new CUIManager(uiWidth, uiHeight, null, loadedGame.LoadedGameEngine);
                // The theme is set only when the UIThemeID metadata exists and parses as ulong.
                // Otherwise no theme is set here and the scene is still built.
                if (loadedGame.LoadedGameEngine.GetSystem<IGameMetadataSystem>().TryGetMetadataValue("UIThemeID", out string uiThemeId) &&
                    ulong.TryParse(uiThemeId, out ulong uiThemeAssetId))
                {
                    cUIManager.ScreenManager.Ref.CurrentTheme = assetCache.LoadObject<CaldaTra.UI.UIRendering.UITheme>(uiThemeAssetId);
                }
                uiManagementEntity.AddComponent(cUIManager);

                uiManagementEntity.AddComponent(new CaldaTra.TEMP_POCKET_STUFF.CGameOverlayStateManager(cUIManager.ScreenManager.Ref, null, loadedGame.LoadedGameEngine));

                uiEditingScene.Ref.AddEntity(assetCache.RequestHandleForAsset(uiManagementEntity));
            }

            return uiEditingScene;
        }

        /// <summary>
        /// Adds a pause token directly, not on the synchronized thread. Each call needs a matching
        /// PopUpdatePause.
        /// </summary>
        public void PushUpdatePause()
        {
            this.updatePauseMonitor.Push(true);
        }

        /// <summary>
        /// Removes one pause token. On an empty stack it does nothing.
        /// </summary>
        public void PopUpdatePause()
        {
            bool v;
            this.updatePauseMonitor.TryPop(out v);
        }

        /// <summary>
        /// Does nothing until a render state manager exists. While any pause token is present, it
        /// runs only the pre-update. Otherwise it copies the frame-by-frame flag, sets EmptyUpdate
        /// to true and runs a full update.
        /// </summary>
        public void HandleGameUpdate(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if(this.GameEngineRenderStateManager != null)
            {
                if(this.updatePauseMonitor.Count == 0)
                {
                    this.GameEngineRenderStateManager.EnableFrameByFrame = this.EnableFrameByFrame;
                    this.GameEngineRenderStateManager.EmptyUpdate = true;
                    this.GameEngineRenderStateManager.Update(gameTime);
                }
                else
                {
                    GameEngineRenderStateManager.DoJustPreUpate(gameTime);
                }
            }
        }

        /// <summary>
        /// Draws nothing while paused or without an engine. Otherwise it resizes the loaded engine
        /// to the tool's current viewport when the sizes differ; for example, a 1920x1080 engine in
        /// a 1280x720 viewport is set to 1280x720. It then builds draw commands into the editor's
        /// render target through the editor camera.
        /// </summary>
        public void HandleGameDraw(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (this.GameEngineRenderStateManager != null)
            {
                EngineInstance engine = this.LoadedGameEngine.GetSystem<IEngineSystem>().Engine;
                if(engine != null && this.updatePauseMonitor.Count == 0)
                {
                    GraphicsDevice toolGraphicsDevice = systemProvider.GetSystem<IGraphicsSystem>().Graphics;

                    Viewport viewport = toolGraphicsDevice.Viewport;
                    if (engine.ScreenWidth != viewport.Width || engine.ScreenHeight != viewport.Height)
                    {
                        engine.SetScreenResolution(viewport.Width, viewport.Height);
                    }
                    this.GameEngineRenderStateManager.RenderTargetId = this.RenderTargetId;
                    this.GameEngineRenderStateManager.EnableFrameByFrame = this.EnableFrameByFrame;
                    this.GameEngineRenderStateManager.UseEditorCamera = true;
                    this.GameEngineRenderStateManager.CalculateDrawCommands(gameTime);
                }
            }
        }
    }
}
