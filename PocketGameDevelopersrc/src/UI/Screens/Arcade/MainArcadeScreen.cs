/*
 * Builds the arcade main screen: a background holding the existing-game picker and an Import
 * button. Clicking Import opens an in-app file browser on a new screen, tagged with intent code
 * 20. When that screen returns, TransitionReturnedWithIntentResult unzips each chosen file into a
 * temporary folder and reports how many imported. A returning intent with code 1 instead passes a
 * "game found" result back to whichever screen opened this one, through the intent saved in
 * TransitionedToWithIntent. loadAndPlayGame starts a separate engine instance, loads a game's
 * first scene, renders it into a new render target and shows it on a play screen.
 */
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.PlayScreen;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Platform;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Complex;
using CaldaTra.UI.Widgets.Containers;
using System.Collections.Generic;
using System.Linq;
using System;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Graphics;
using CaldaTra.Extended.Cloud;

namespace PocketGameDeveloper.src.UI.Screens.Arcade
{
    public class MainArcadeScreen : UIControl
    {
        private ArcadeModel model;
        private IAssetCacheSystem assetCache;

        private TextBlock cloudLog;
        private TextBlock importText;
        private FlowPanel gamesPanel;

        /// <summary>
        /// The intent this screen was entered with. TransitionReturnedWithIntentResult writes a
        /// result into it and hands it back, so it must have been set before an intent with code 1
        /// returns.
        /// </summary>
        private TransitionIntent sourceIntent = null;

        /// <summary>
        /// Put in ResultValue to mean that a game was found; checked when an intent with code 1
        /// returns.
        /// </summary>
        public const int IntentCodeGameFoundToImport = 10;
        /// <summary>
        /// IntCode given to the file-browser transition, which identifies its returning intent as a
        /// list of picked file paths.
        /// </summary>
        public const int IntentCodeImportGames = 20;


        /// <summary>
        /// Builds no children, so model, assetCache and importText stay null with this constructor.
        /// </summary>
        public MainArcadeScreen(ISystemProvider systemProvider) : base(systemProvider) { }

        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            base.TransitionedToWithIntent(intent, screenManager);
            // Saved so that a later returning intent can report its result back through it.
            sourceIntent = intent;
        }

        public MainArcadeScreen(ArcadeModel model, ProfileBarModel profile, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            //All centralized here for quick simple base values

            //Background
            UIControl background = new UIControl(systemProvider);
            background.UIStyleVariant = 1;
            this.AddChild(background);

            //Game Picker
            ExistingGamePickerModel gpm = new ExistingGamePickerModel(systemProvider);
            ExistingGamePickerScreen gamePicker = new ExistingGamePickerScreen(gpm, systemProvider);
            gamePicker.DataContext = gpm;
            background.AddChild(gamePicker);

            //Import
            Button importButton = new Button(systemProvider);
            importButton.X = 0.55f;
            importButton.Y = 0.1f;
            importButton.Width = 0.15f;
            importButton.Height = 0.125f;
            importButton.UIStyleVariant = 3;
            importButton.ButtonClicked += ImportButton_ButtonClicked;
            background.AddChild(importButton);

            importText = new TextBlock(systemProvider);
            importText.Text = "Import +";
            importText.TextHorizontalJustification = HorizontalAlignment.Right;
            importText.TextVerticalJustfication = VerticalAlignment.Top;
            // importText becomes the button's first child, and the click handler depends on that
            // when it reads Children[0] to show "None found!".
            importButton.AddChild(importText);
        }

        private void ImportButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var fileSystemPath = systemProvider.GetSystem<IFilePathSystem>();
            var fs = systemProvider.GetSystem<IFileSystemAccessor>();

            // The in-app browser is used only when the platform has no native file picker.
            bool supportsNativePicker = fs.PlatformSupportsNativeFilePicker();
            if (!supportsNativePicker)
            {
                string location = string.Empty;
                // The Try result is not checked, so DirectoryExists on whatever path came back
                // decides whether the browser opens.
                fs.TryGetPathToCommonLocation(CommonFileLocations.Downloads, out location);
                bool directoryExists = fs.DirectoryExists(location);
                if (directoryExists)
                {
                    // The browser is rooted at the Downloads folder, filters for ".PGD" and runs
                    // in Import mode.
                    var model = new FileBrowserModel(location, true, ".PGD", FileBrowserModel.FileBrowserMode.Import, this.systemProvider);
                    var fileBrowser = new FileBrowser(systemProvider);
                    fileBrowser.DataContext = model;

                    // A fresh screen is activated and given the browser before the transition, so
                    // the browser is in place when that screen is shown.
                    var newscreen = base.ScreenManager.Ref.ActivateNewScreen();
                    newscreen.Ref.AddChild(fileBrowser);

                    // Code 20 lets TransitionReturnedWithIntentResult recognize this browser's
                    // result on return.
                    TransitionIntent t = new TransitionIntent(IntentCodeImportGames, "Pick a game to import");
                    ((UIControl)sender).ScreenManager.Ref.TransitionToWithIntent(newscreen, null, null, t);
                }
                else
                {
                    // Assumes the sender is the import Button and that its first child is the
                    // TextBlock added in the constructor; otherwise the cast or newText.Text
                    // fails.
                    UIControl oldText = (UIControl)((Button)sender).Children[0];
                    TextBlock newText = oldText as TextBlock;
                    newText.Text = "None found!";
                }
            }
        }

        /// <summary>
        /// Creates a colour render target with 24-bit depth and a point-filtered, clamped sampler,
        /// sized to the host engine's current screen. It registers the target with the graphics
        /// system and returns both the texture handle and the id that registration produced.
        /// </summary>
        private void ConstructRenderTarget(out ObjectHandle<STexture> renderTargetTexture, out int renderTargetId)
        {
            ObjectHandle<STexture> renderTarget = null;
            renderTargetId = 0;
            if (renderTarget == null)
            {
                IAssetFactorySystem afs = systemProvider.GetSystem<IAssetFactorySystem>();
                renderTarget = afs.AssetFactory<TextureFactory>().CreateRenderTarget(
                    systemProvider.GetSystem<IEngineSystem>().Engine.ScreenWidth,
                    systemProvider.GetSystem<IEngineSystem>().Engine.ScreenHeight,
                    SurfaceFormat.Color,
                    DepthFormat.Depth24,
                    new TextureSamplerKey(TextureFilter.Point, TextureAddressMode.Clamp));

                renderTargetId = systemProvider.GetSystem<IGraphicsSystem>().RegisterRenderTarget(renderTarget.Ref.Texture as RenderTarget2D);
            }

            renderTargetTexture = renderTarget;
        }

        /// <summary>
        /// Runs the game found at thisGameLocation in its own engine instance, separate from the
        /// editor's systems, and shows its output through a PlayGameScreen.
        /// </summary>
        private void loadAndPlayGame(string thisGameLocation)
        {
            ISystemProvider newSystemProvider = systemProvider.GetSystem<IEngineSystem>().Engine.CreateNewInstance();
            var newAssetCache = newSystemProvider.GetSystem<IAssetCacheSystem>();
            var fileSystemPath = systemProvider.GetSystem<IFilePathSystem>();
            var fs = newSystemProvider.GetSystem<IFileSystemAccessor>();

            string gamesDirectory = fileSystemPath.GameDirectory();

            //DO GAME LOADING
            //Debug load template game into the engine, allows us to enumerate items
            newAssetCache.LoadGame(thisGameLocation, false, false);
            // Enumerates every Scene asset id in the loaded game. First() on the HashSet takes
            // whichever id comes out first and throws if the game has no scenes.
            HashSet<ulong> scenes = newAssetCache.AllAssetIdsOfType<Scene>();

            ObjectHandle<Scene> scene = newAssetCache.LoadObject<Scene>(scenes.First());
            newSystemProvider.GetSystem<IEngineSystem>().Engine.AddScene(scene.Ref.Name, scene);
            // The new engine is processed once after the scene is added and before its cameras are
            // searched.
            newSystemProvider.GetSystem<IEngineSystem>().Engine.Process();

            //Need a surface to render to
            ConstructRenderTarget(out ObjectHandle<STexture> texture, out int renderTargetId);

            //find camera
            var foundCameras = scene.Ref.FindComponentsOfBaseType<CaldaTra.Engine.Cameras.CameraBase>();
            // The first camera found becomes the registered camera; a scene with no camera fails
            // at index 0.
            newSystemProvider.GetSystem<IEngineSystem>().Engine.RegisterCamera(foundCameras[0].BaseRef as CaldaTra.Engine.Cameras.CameraBase);

            EngineInstance e = (systemProvider.GetSystem<IEngineSystem>().Engine);
            // Matches the new instance's resolution to the host screen, the same size
            // ConstructRenderTarget used for the texture.
            newSystemProvider.GetSystem<IEngineSystem>().Engine.SetScreenResolution(e.ScreenWidth, e.ScreenHeight);

            // The model receives the render surface, the new instance's provider and the host
            // provider, so the play screen can draw the game while living in the host UI.
            PlayGameModel vm = new PlayGameModel(texture, renderTargetId, newSystemProvider, null, null, false, systemProvider);
            PocketGameDeveloper.src.UI.Screens.PlayScreen.PlayGameScreen screen = new PocketGameDeveloper.src.UI.Screens.PlayScreen.PlayGameScreen(vm, null, systemProvider);

            var threadSafe1 = base.ScreenManager.Ref.ActivateNewScreen();
            threadSafe1.Ref.AddChild(screen);
            base.ScreenManager.Ref.TransitionTo(threadSafe1);
        }

        public override void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            base.TransitionReturnedWithIntentResult(intent);

            if (intent == null) return;

            // Code 1 relays a "game found" result outward: this screen's own caller is told the
            // result was Good with code 10, and the screen transitions back.
            if (intent.IntCode == 1)
            {
                //We are trying to import a start screen
                if (intent.IntentResult == TransitionIntentResult.Good && (int)intent.ResultValue == IntentCodeGameFoundToImport)
                {
                    sourceIntent.IntentResult = TransitionIntentResult.Good;
                    sourceIntent.ResultValue = IntentCodeGameFoundToImport;

                    base.ScreenManager.Ref.TransitionBackReturningIntent(null, null, sourceIntent);
                }
            }

            // For the import browser, ResultValue is expected to be a List<string> of file paths.
            // Any other value makes the cast null, and nothing is imported.
            if (intent.IntCode == IntentCodeImportGames)
            {
                List<string> pocketGameFilePaths = intent.ResultValue as List<string>;

                if (pocketGameFilePaths != null)
                {
                    var fs = systemProvider.GetSystem<IFileSystemAccessor>();
                    string defaultPath = systemProvider.GetSystem<IFileSystemAccessor>().DefaultGameLocation(FileDriveType.Local);
                    // The temporary folder is <default game location>/Downloads/Temp. It is wiped
                    // and recreated so that leftovers from an earlier import are not enumerated.
                    string temporaryStoragePath = System.IO.Path.Combine(defaultPath, "Downloads", "Temp");

                    //create temp to unzip into
                    if (fs.DirectoryExists(temporaryStoragePath))
                    {
                        fs.DeleteDirectory(temporaryStoragePath);
                    }
                    fs.CreateDirectory(temporaryStoragePath);

                    int gamesAdded = 0;
                    for (int i = 0; i < pocketGameFilePaths.Count; i++)
                    {
                        //Copy locally

                        string sourcePath = pocketGameFilePaths[i];
                        string fileName = fs.FileNameFromPath(sourcePath);
                        string desiredLocation = System.IO.Path.Combine(defaultPath, fileName);

                        string finalLocation = desiredLocation;

                        //Uniqueness
                        int counter = 1;
                        // Picks a free name by appending a counter to the base path, for example
                        // "Game", then "Game(1)", then "Game(2)". desiredLocation stays the base,
                        // so suffixes never pile up like "(1)(2)".
                        while (fs.DirectoryExists(finalLocation))
                        {
                            finalLocation = desiredLocation + "(" + counter + ")";
                            counter++;
                        }

                        using (System.IO.Stream stream = fs.FileReadStream(sourcePath, new FileDriveTypeDefinition(FileDriveType.Local)))
                        {
                            //copy to temp
                            long length = stream.Length;
                            byte[] bytes = new byte[length];
                            stream.Read(bytes, 0, (int)length);

                            // The temp folder is cleared again for each file, so the listing below
                            // holds only this archive's contents.
                            fs.DeleteDirectory(temporaryStoragePath);
                            fs.CreateDirectory(temporaryStoragePath);

                            fs.UnzipToPath(temporaryStoragePath, bytes);
                        }

                        var tempUnzippedContents = fs.EnumerateDirectory(temporaryStoragePath, FileEnumerationType.Directory);
                        // A valid archive unzips to exactly one top-level folder. Any other count
                        // is logged, recorded as an InvalidDataException through analytics, and
                        // not counted as imported.
                        if (tempUnzippedContents.Count != 1)
                        {
                            systemProvider.GetSystem<ILogSystem>().LogCritical("Why are there multiple things here?!");
                            systemProvider.GetSystem<CaldaTra.Engine.Systems.IAnalyticsSystem>().CrashRecordException(
                                new System.IO.InvalidDataException("Trying to import from temp unzip and it has contents of " + tempUnzippedContents.Count));
                        }
                        else
                        {
                            string tempMovables = tempUnzippedContents[0];
                            string finalMoverLocation = finalLocation;

                            gamesAdded++;
                        }
                    }

                    // Reports only the archives that passed the single-folder check; for example,
                    // 2 valid files out of 3 show "2 games imported!".
                    importText.Text = gamesAdded.ToString() + " games imported!";
                }
            }
        }
    }
}
