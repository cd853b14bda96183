/*
 * Hosts the engine inside the game loop and sets up the opening user interface. The constructor
 * only stores the platform services it is given and sets graphics options. LoadContent builds the
 * engine from those services and sets the Log field; only after that does CreatePocketEntrypoint
 * run. CreatePocketEntrypoint loads the game content and builds a root UI scene with a camera, the
 * UI manager, the opening screen and, when no privacy choice is stored, a privacy popup. Each
 * Update first syncs the engine's resolution with the preferred back-buffer size, then Update and
 * Draw hand the frame to the engine.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using CaldaTra.Platform;
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Serialization;
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Cameras;
using CaldaTra.Engine.ContentTypes;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Performance;
using CaldaTra.Extended.Cloud.Common.Ads;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.UI;
using CaldaTra.Engine.Referencing;
using CaldaTra.Structures;
using Microsoft.Xna.Framework.Input.Touch;
using PocketGameDeveloper.src.UI.Screens;
using CaldaTra.UI.UIRendering;
using CaldaTra.UI.Widgets;
using CaldaTra.Engine.AssetManagement;
using PocketGameDeveloper.src.UI.Themes;
using CaldaTra.Extended.GoogleIAP.Android;
using ProtoBuf.Meta;

#endregion

namespace PocketGameDeveloper
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Game
    {
        GraphicsDeviceManager graphics;
        IAnalyticsSystem analyticsSystem;
        EngineInstance _engine;
        /// <summary>
        /// Set in LoadContent from the engine's log system and null before that, which is why
        /// LogLifecycleChange checks it before use.
        /// </summary>
        ILogSystem Log;
        IFileSystemAccessor fileAccessor;
        IUserSettingsSystem userSettings;
        ICloudServiceSystem cloudServiceSystem;
        IAdManagerSystem adManagerSystem;
        IScreenKeyboardSystem screenKeyboard;
        IProfilerControlSystem profilerControl;
        ILogWriter[] logOutputs;
        TypeModel serializationTypeModel;
        ITouchObject touchObject;
        bool useMouse;
        /// <summary>
        /// Set by constructRootUIScene, which runs before the purchase handler is subscribed, so
        /// the handler can rely on it being non-null.
        /// </summary>
        CUIManager uiManager;

        /// <summary>
        /// Sends the same message to the log and to the analytics crash log. Each target is skipped
        /// if it is null, so this can be called before LoadContent has created the engine.
        /// </summary>
        public void LogLifecycleChange(string lifecycleChange)
        {
            string msg = "Lifecycle: " + lifecycleChange;
            if (Log != null)
                Log.LogInfo(msg);
            if (analyticsSystem != null)
                analyticsSystem.CrashLog(msg);
        }

        /// <summary>
        /// The UI is laid out on a 32 by 18 unit grid; with the 0.5 scene scale in
        /// constructRootUIScene it spans 16 by 9, the same numbers given to the Camera2D.
        /// </summary>
        public const int ScreenUnitWidth = 32;
        public const int ScreenUnitHeight = 18;
        public const string MainEntrySceneName = "MainEntryScene";


        /// <summary>
        /// Only stores services and sets graphics options. The engine needs the GraphicsDevice,
        /// which XNA-style games get in LoadContent, so it is built there and not here.
        /// </summary>
        public Game1(
            IFileSystemAccessor fileAccessor,
            IAnalyticsSystem analyticsSystem,
            IUserSettingsSystem userSettings,
            ICloudServiceSystem cloudServiceSystem,
            IAdManagerSystem adManagerSystem,
            IScreenKeyboardSystem screenKeyboard,
            IProfilerControlSystem profilerControl,
            ILogWriter[] logOutputs,
            TypeModel serializationTypeModel)
        {

            graphics = new GraphicsDeviceManager(this);
            useMouse = true;
            // useMouse ends up false. It is set twice here and not read anywhere in this class.
            // On a phone the game fills the screen; on the desktop its window plays the phone's
            // screen, at the preferred back-buffer size.
            graphics.IsFullScreen = OperatingSystem.IsAndroid();
            useMouse = false;
            IsMouseVisible = true;
            // With no fixed time step and no vertical sync, Update and Draw run back to back as
            // fast as possible, and gameTime carries the variable elapsed time.
            IsFixedTimeStep = false;
            graphics.SynchronizeWithVerticalRetrace = false;
  
            // Relative to the app's content location; the ContentManager set up here is handed to
            // the engine through the Context in LoadContent.
            Content.RootDirectory = "Content";

            this.fileAccessor = fileAccessor;
            this.logOutputs = logOutputs;
            this.serializationTypeModel = serializationTypeModel;
            this.analyticsSystem = analyticsSystem;
            this.userSettings = userSettings;
            this.cloudServiceSystem = cloudServiceSystem;
            this.adManagerSystem = adManagerSystem;
            this.screenKeyboard = screenKeyboard;
            this.profilerControl = profilerControl;
            
        }
        
        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }
        

        /// <summary>
        /// Timing run with 20,000 bare entities. It creates them into a fresh scene, saves the
        /// scene to the user drive and loads a copy back. It prints the milliseconds for each of
        /// the three phases to the console.
        /// </summary>
        void DoPerfScenario()
        {
            //first delete old files
            if (System.IO.Directory.Exists("TestGame"))
                System.IO.Directory.Delete("TestGame", true);

            // The directory deleted above makes this load start from an empty TestGame.
            var assetCache = _engine.GetSystem<IAssetCacheSystem>();
            assetCache.LoadGame("TestGame", true, false);

            //create a big entity group
            var tex = _engine.GetSystem<IAssetFactorySystem>().AssetFactory<TextureFactory>().CreateTexture(5, 5);
            var sprite = _engine.GetSystem<IAssetFactorySystem>().AssetFactory<SpriteAtlasFactory>().CreateSprite(tex, Vector2.One);
            assetCache.SaveAssetToDisk(sprite, new SerializedFileLocation(new FileDriveTypeDefinition(FileDriveType.User), "testSprite"));



            var scene = _engine.GetSystem<IAssetFactorySystem>().AssetFactory<SceneFactory>().CreateEmptyScene("TEST_SCENE");


            System.Diagnostics.Stopwatch creationPerfStopwatch = new System.Diagnostics.Stopwatch();
            creationPerfStopwatch.Start();
            for (int i = 0; i < 20000; i++)
            {
                var e = new EntityBase(_engine);

                scene.Ref.AddEntity(assetCache.RequestHandleForAsset(e));
            }
            creationPerfStopwatch.Stop();
            Console.WriteLine("Creation took " + creationPerfStopwatch.ElapsedMilliseconds + " ms");


            System.Diagnostics.Stopwatch savingPerfStopwatch = new System.Diagnostics.Stopwatch();
            savingPerfStopwatch.Start();

            assetCache.SaveAssetToDisk(scene, new SerializedFileLocation(new FileDriveTypeDefinition(FileDriveType.User), "Test_Scene"));

            savingPerfStopwatch.Stop();
            Console.WriteLine("Saving took " + savingPerfStopwatch.ElapsedMilliseconds + " ms");

            System.Diagnostics.Stopwatch loadingPerfStopwatch = new System.Diagnostics.Stopwatch();
            loadingPerfStopwatch.Start();

            // The copy is loaded by the scene's serialized reference id. Only the elapsed time is
            // reported; the returned handle is not used afterwards.
            assetCache.TryLoadCopyOfObject(((ObjectHandle)scene).SerializedReferenceId, out ObjectHandle ms);

            loadingPerfStopwatch.Stop();
            Console.WriteLine("Loading took " + loadingPerfStopwatch.ElapsedMilliseconds + " ms");

        }

        /// <summary>
        /// Builds a renderable grid of 150 by 150 = 22,500 sprite entities plus a camera and
        /// registers it as the scene "stuff". Unlike DoPerfScenario, it times nothing.
        /// </summary>
        void DoRealPerfScenario()
        {
            //first delete old files
            if (System.IO.Directory.Exists("TestGame"))
                System.IO.Directory.Delete("TestGame", true);

            var assetCache = _engine.GetSystem<IAssetCacheSystem>();
            assetCache.LoadGame("TestGame", true, false);

            //create a big entity group
            var tex = _engine.GetSystem<IAssetFactorySystem>().AssetFactory<TextureFactory>().CreateTexture(5, 5);
            // 25 colours for the 5 by 5 texture, one per pixel.
            tex.Ref.SetColor(Color.Red, Color.Pink, Color.Blue, Color.BlueViolet, Color.Black, Color.White, Color.GhostWhite, Color.Orange, Color.Purple, Color.Yellow, Color.YellowGreen, Color.Green, Color.AntiqueWhite, Color.Aquamarine, Color.Azure, Color.Bisque, Color.BlanchedAlmond, Color.BurlyWood, Color.Chocolate, Color.Coral, Color.Crimson, Color.Cyan, Color.DarkGoldenrod, Color.DarkOliveGreen, Color.DarkSalmon);

            var sprite = _engine.GetSystem<IAssetFactorySystem>().AssetFactory<SpriteAtlasFactory>().CreateSprite(tex, Vector2.One);
            // Requests an image covering the whole texture, (0, 0, 5, 5); SpriteImages[0] is read
            // for every entity below.
            sprite.Ref.RequestSpecificSpriteImage(new Rectangle(0, 0, tex.Ref.Width, tex.Ref.Height));
            assetCache.SaveAssetToDisk(sprite, new SerializedFileLocation(new FileDriveTypeDefinition(FileDriveType.User), "testSprite"));

            var scene = _engine.GetSystem<IAssetFactorySystem>().AssetFactory<SceneFactory>().CreateEmptyScene("TEST_SCENE");

            var engine = _engine as ISystemProvider;
            // This local Log shadows the field of the same name inside this method.
            var Log = engine.GetSystem<ILogSystem>();
            var assetCacheThing = engine.GetSystem<IAssetCacheSystem>();

            int length = 150;
            int width = 150;

            int totalCount = 0;

            for (int x = 0; x < length; x++)
            {
                for (int y = 0; y < width; y++)
                {
                    var e = new EntityBase(_engine);
                    // Each entity sits at its grid cell (x, y) on the z = 0 plane, so the grid
                    // spans 0..149 on both axes.
                    e.AddComponent<CTransform>(new CTransform(new Vector3(x, y, 0), engine));
                    e.AddComponent<CSpriteRender>(new CSpriteRender(sprite.Ref.SpriteImages[0], engine));

                    scene.Ref.AddEntity(_engine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(e));
                    // Logs every tenth entity (0, 10, 20, …), so 2,250 messages for the full grid.
                    if (totalCount % 10 == 0)
                        Log.LogCritical("working on {0}", totalCount);
                    totalCount++;
                }
            }

            var cam = new EntityBase("MainCam", engine);
            cam.AddComponent<CTransform>(new CTransform(new Vector3(0, 0, 11), engine));
            cam.AddComponent<Camera2D>(new Camera2D(16, 9, engine));
            scene.Ref.AddEntity(assetCacheThing.RequestHandleForAsset(cam));

            _engine.AddScene("stuff", scene);
        }

        /// <summary>
        /// The order matters. Content is loaded first, then the UI scene is built and added. The
        /// purchase handler is hooked only after uiManager exists, and Process runs before the
        /// window events are wired and the starting resolution is set.
        /// </summary>
        void CreatePocketEntrypoint()
        {
            // Loads the game's own content from the "PocketGameDeveloper.Android" drive
            // definition.
            _engine.GetSystem<IAssetCacheSystem>().LoadGame("PocketGameDeveloper", false, new FileDriveTypeDefinition("PocketGameDeveloper.Android"), true);

            //Now let's load up ui stuff.
            var rootUIScene = constructRootUIScene(_engine);
            _engine.AddScene("RootUIScene", rootUIScene);


            _engine.GetSystem<ICloudServiceSystem>().InAppPurchasing.OnOutOfBandPurchaseResolved += Game1_OnOutOfBandPurchaseResolved;

            ///need to call process to add the scene
            _engine.Process();

            // Both events push the preferred back-buffer size into the engine. Update also checks
            // it every frame, so a missed event is corrected on the next frame.
            this.Window.ClientSizeChanged += Window_ClientSizeChanged;
            this.Window.OrientationChanged += Window_OrientationChanged;

            // The first resolution comes from the live viewport; later changes use the preferred
            // back-buffer size.
            Log.LogCritical("SETTING SCREEN RESOLUTION OF INITIAL ENGINE TO {0}, {1}", GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
            _engine.SetScreenResolution(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
            Log.LogVerbose(_engine.GetSystem<IServiceManagerSystem>().ServiceHierarchy());

            GC.Collect(); // want the throw away asset cache itsms to be cleared out...yeah garbage..but fast loading because no SPINNER SCREEN..discussionn for later
        }

        /// <summary>
        /// Shows a dedicated screen when a purchase is resolved outside the normal purchase flow.
        /// The transition goes through the screen manager of the UI built in constructRootUIScene.
        /// </summary>
        private void Game1_OnOutOfBandPurchaseResolved(object sender, IAPPurchaseItemResult e)
        {
            var thankYouData = new TransitionIntent(49, "");

            uiManager.ScreenManager.Ref.TransitionToNewScreenForControl(new OutOfBandPurchaseResolvedScreen(_engine), null, null, thankYouData);
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Bundles the game, content manager, graphics device, service container, file accessor
            // and window so the engine can reach them.
            var context = new Context(this, this.Content, this.GraphicsDevice, Services, fileAccessor, Window);
            touchObject = new TouchObject();

            // Platform services from the constructor are registered in the dictionary, keyed by
            // their interface type. The engine then hands them out through GetSystem like its
            // built-in systems.
            _engine = new EngineInstance(context, touchObject, true, logOutputs, new StrayProtoBufSerializer(), this.analyticsSystem, this.userSettings, new PerfMonitorSystem(), new Dictionary<Type, ISystem>()
            {
                {typeof(ICloudServiceSystem), this.cloudServiceSystem},
                {typeof(IAdManagerSystem), this.adManagerSystem},
                {typeof(IScreenKeyboardSystem), this.screenKeyboard},
                {typeof(IProfilerControlSystem), this.profilerControl},
            });



            // Must be set before CreatePocketEntrypoint, which logs through this field.
            Log = _engine.GetSystem<ILogSystem>();


            // Registers a rewarded ad under the name "GetCoinsAd".
            adManagerSystem.RegisterRewardedAd("YOUR_ADMOB_REWARDED_AD_UNIT_ID", "GetCoinsAd", true, "YOUR_TEST_DEVICE_ID");

            _engine.DrawWidgets = false;
            // Only pinch and pinch-complete gestures are reported by the touch panel.
            TouchPanel.EnabledGestures = GestureType.Pinch | GestureType.PinchComplete;
            CreatePocketEntrypoint();
        }

        /// <summary>
        /// Uses the preferred back-buffer size, not the window's client bounds, as the new engine
        /// resolution.
        /// </summary>
        private void Window_OrientationChanged(object sender, EventArgs e)
        {
            Log.LogCritical("WINDOW ORIENTATION CHANGED TO {0}, {1}", graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
            _engine.SetScreenResolution(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
        }

        private void Window_ClientSizeChanged(object sender, EventArgs e)
        {
            Log.LogCritical("WINDOW CLIENT SIZE CHANGED TO {0}, {1}", graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
            _engine.SetScreenResolution(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
        }


        /// <summary>
        /// Builds the root UI scene. A camera entity and a scaled UI entity holding the CUIManager
        /// are added to it. The opening screen is made current, and the privacy popup is queued
        /// when no choice has been saved. It also stores the UI manager in the uiManager field.
        /// </summary>
        ObjectHandle<Scene> constructRootUIScene(ISystemProvider systemProvider)
        {
            var assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            var filePathSystem = systemProvider.GetSystem<IFilePathSystem>();

            var UIScene = _engine.GetSystem<IAssetFactorySystem>().AssetFactory<SceneFactory>().CreateEmptyScene("RootUIScene");

            var cam = new EntityBase("MainCam", systemProvider);
            cam.AddComponent<CTransform>(new CTransform(new Vector3(0, 0, 11), systemProvider));
            cam.AddComponent<Camera2D>(new Camera2D(16, 9, systemProvider));
            UIScene.Ref.AddEntity(assetCache.RequestHandleForAsset(cam));

            DefaultThemeBuilder themeBuilder = new DefaultThemeBuilder(systemProvider);


            // The theme is found in steps: asset file location, then file id, then the asset at
            // offset 0 in that file, then the loaded UITheme.
            var themeLocation = filePathSystem.CreateAssetFileLocation<UITheme>("UITheme");
            var themeFileId = assetCache.FileIdForFileLocation(themeLocation);
            var themeAssetId = assetCache.AssetIdForFileAndOffset(themeFileId, 0);
            var theme = assetCache.LoadObject<UITheme>(themeAssetId);


            float sceneScale = .5f;

            //QUESTION: is this how ui components should be added to the scene graph?
            //Not sure since what happens if we have more entities in the scene than just the ui?
            //OR if multiple ui components \ elements are on a scene?
            //I need orthogonality between UI and Scene..but SOMETHING has to manage the ui manager screens.
            //What if uimanager is an entity? Is that not dumb?
            //I could add mChildren to scene as well as entities...
            //but preserve their z-depth?
            //if I add the tree to the scenegraph recursively as children ui managers\entities can be added but not entities can not add ui managers

            var uiProv = new EntityBase(systemProvider);
            // Scaling by 0.5 moves the UI origin to (-16, 9, 0) × 0.5 = (-8, 4.5, 0) and shrinks
            // the 32 by 18 unit layout to 16 by 9.
            uiProv.AddComponent(new CTransform(new Vector3(-16, 9, 0) * sceneScale, Quaternion.Identity, Vector3.One * sceneScale, systemProvider)); //we just need a transform to manage a few component systems.
            var uiManager = new CUIManager(ScreenUnitWidth, ScreenUnitHeight, theme, systemProvider);
            this.uiManager = uiManager;
            var vm = new OpeningScreenModel(uiManager.ScreenManager.Ref, systemProvider);
            var firstScreen = new OpeningScreen(vm, systemProvider);
            firstScreen.DataContext = vm;
            // A new screen is activated as a container, the opening screen is added as its child,
            // and then the manager transitions to it.
            var currentScreen = uiManager.ScreenManager.Ref.ActivateNewScreen();
            currentScreen.Ref.AddChild(firstScreen);

            uiManager.ScreenManager.Ref.TransitionTo(currentScreen);
            
            const string privacyCheckSettingsKey = "AllowFabricData";

            const string privacyCheckAccept = "Allow";
            const string privacyCheckDecline = "Deny";
            const string privacyPolicyURL = "https://www.gamestudio.example/privacy_policy.html";

            var fileAccess = systemProvider.GetSystem<IFileSystemAccessor>();
            // The privacy choice is kept as a local setting. Missing or empty shows the popup;
            // "Allow" opts analytics in; any other stored value, "Deny" included, opts out.
            var alreadyGotPrivacyCheckValue = fileAccess.GetLocalSetting(privacyCheckSettingsKey);
            if (string.IsNullOrEmpty(alreadyGotPrivacyCheckValue))
            {
                // When the user decides, the popup's view model reports the choice through
                // HandlePrivacyCallback, which does the same opt-in as the stored-value branches
                // below.
                var vmPrivacyInfo = new PrivacyInfoVM(privacyCheckSettingsKey, privacyCheckAccept, privacyCheckDecline, privacyPolicyURL, HandlePrivacyCallback, systemProvider);
                var privacyPolicyPopup = new PrivacyInfoPopup(systemProvider);
                privacyPolicyPopup.DataContext = vmPrivacyInfo;
                // Queued after the opening screen, so on first launch the popup follows the
                // opening screen's transition.
                uiManager.ScreenManager.Ref.TransitionToNewScreenForControl(privacyPolicyPopup);
            }
            else if (alreadyGotPrivacyCheckValue.Equals(privacyCheckAccept))
            {
                analyticsSystem.InitializeForOptIn(true);
            }
            else
            {
                analyticsSystem.InitializeForOptIn(false);
            }


            // The UI manager is attached only after its screens are set up, and the entity joins
            // the scene after that.
            uiProv.AddComponent(uiManager);
            UIScene.Ref.AddEntity(assetCache.RequestHandleForAsset(uiProv));

            // Asks the screen manager for a layout pass now that all screens and the popup are in
            // place.
            currentScreen.Ref.ScreenManager.Ref.RequestMeasure();

            return UIScene;
        }

        /// <summary>
        /// Opts analytics in or out, the same as the start-up branches in constructRootUIScene do
        /// for a stored setting.
        /// </summary>
        private void HandlePrivacyCallback(bool didAccept) { 
            analyticsSystem.InitializeForOptIn(didAccept);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            try
            {
                // Keeps the engine's resolution in step with the preferred back-buffer size each
                // frame and logs both sizes whenever they differ.
                if (_engine.ScreenWidth != graphics.PreferredBackBufferWidth || _engine.ScreenHeight != graphics.PreferredBackBufferHeight)
                {
                    Log.LogCritical("UPDATE CHANED {0}, {1} TO {2}, {3}", _engine.ScreenWidth, _engine.ScreenHeight, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
                    _engine.SetScreenResolution(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
                }

                // PreUpdate runs before Update in every frame.
                _engine.PreUpdate(gameTime);
                _engine.Update(gameTime);


                // Runs any registered game components after the engine has updated.
                base.Update(gameTime);
            }
            catch (Exception)
            {
                var analytics = _engine.GetSystem<IAnalyticsSystem>();
                // The exception is rethrown with a bare throw, which keeps its original stack
                // trace.
                throw;
            }
            
        }
        
        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            try
            {
               // The engine draws the whole frame before any game components draw.
               _engine.Render(gameTime);
                base.Draw(gameTime);
            }
            catch (Exception)
            {
                var analytics = _engine.GetSystem<IAnalyticsSystem>();
                throw;
            }
        }

        /// <summary>
        /// A template selector that builds one text block for each data item and holds a list of
        /// strings. It is not used inside this class.
        /// </summary>
        public class TEMP_DATA_CONTEXT : BasePropertyChangeNotifier, IUITemplateSelector
        {
            ISystemProvider systemProvider;
            public TEMP_DATA_CONTEXT(List<string> stuffers, ISystemProvider systemProvider)
            {
                STUFFERS = stuffers;
                this.systemProvider = systemProvider;
            }

            public List<string> STUFFERS { get; set; }

            /// <summary>
            /// Makes a 0.4 by 0.4 text block showing dataContext.ToString(), so dataContext must
            /// not be null. The parent argument is ignored.
            /// </summary>
            public UIControl ConstructForData(object dataContext, UIControl parent)
            {
                var tb = new CaldaTra.UI.Widgets.TextBlock(systemProvider);
                tb.Text = dataContext.ToString();
                tb.Height = .4f;
                tb.Width = .4f;
                return tb;
            }
        }


    }
}
