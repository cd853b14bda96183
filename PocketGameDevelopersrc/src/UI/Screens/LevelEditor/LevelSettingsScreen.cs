/*
 * View model behind a game's settings screen in the level editor. It exposes the game name, a
 * display-truncated name and an export status line, and raises change notifications so bound
 * widgets refresh. Button handlers start four flows: picking an icon (intent 121), sharing after a
 * purchase confirmation (intent 23), exporting a .pgd archive, and renaming the game folder
 * through the on-screen keyboard. Returning screens report back through
 * TransitionReturnedWithIntentResult. Renaming updates names and metadata at once but moves the
 * directory later in a registered threaded action, after which startingPathToGame holds the new
 * location.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.Platform;
using CaldaTra.Structures;
using CaldaTra.Threading;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    /// <summary>
    /// Implements ITransitionEventDataContext so the screen manager hands it the ScreenManager on
    /// arrival and the intent results from screens it opened.
    /// </summary>
    public class LevelSettingsModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {

        
        /// <summary>
        /// Editor view model whose LoadedGameEngine supplies the per-game path, metadata, asset
        /// cache and log systems used throughout.
        /// </summary>
        private LevelEditorVM LevelModel;
        /// <summary>
        /// Null until TransitionedToWithIntent runs; the share and profile handlers dereference it.
        /// </summary>
        private ScreenManager ScreenManager;
        private string gameName;
        private string truncatedGameName;
        private string exportPath;

        /// <summary>
        /// Directory the game had when this model was built. The deferred rename moves the folder
        /// from here and then overwrites it with the new path, so a second rename starts from the
        /// right place.
        /// </summary>
        public string startingPathToGame { get; private set; }


        /// <summary>
        /// Shared data bag for the game: name, path, icon and developer name. Rename and profile
        /// handlers write into it directly.
        /// </summary>
        public ExistingGameModel existingGame;
        public ProfileBarModel profileModel;

        private ISystemProvider systemProvider;
        private IFileSystemAccessor fileSystem;
        /// <summary>
        /// Fetched once in the constructor and later used to queue the deferred rename.
        /// </summary>
        private IThreadingSyncSystem threading;


        /// <summary>
        /// Reads the current game directory from the loaded engine's path system and builds
        /// ExistingGameModel from it, so the initial name comes from that model, not from the
        /// folder text here.
        /// </summary>
        public LevelSettingsModel(LevelEditorVM levelmodel, ISystemProvider systemProvider)
        {
            LevelModel = levelmodel;
            this.systemProvider = systemProvider;
            threading = systemProvider.GetSystem<IThreadingSyncSystem>();

            var fsystem = LevelModel.LoadedGameEngine.GetSystem<IFilePathSystem>();
            startingPathToGame = fsystem.GameDirectory();

            existingGame = new ExistingGameModel(this.startingPathToGame, systemProvider);
            GameName = existingGame.GameName;
            // Stores the full name; the 14-character cut happens in the getter.
            TruncatedGameName = GameName;

            // Empty until an export reports a result.
            ExportPath = "";

            this.profileModel = new ProfileBarModel(this.systemProvider);
        }

        public string GameName
        {
            get { return gameName; }
            set 
            { 
                gameName = value;
                // The string passed must match the property name for bindings to pick up the
                // change.
                NotifyPropertyChange("GameName");
            }
        }

        public string TruncatedGameName
        {
            // Truncates on every read; the stored value keeps the full name.
            get { return StringFunctions.Truncate(truncatedGameName, 14); }
            set 
            { 
                truncatedGameName = value;
                NotifyPropertyChange("TruncatedGameName");
            }
        }
        public string ExportPath
        {
            get { return exportPath; }
            set
            { 
                exportPath = value;
                NotifyPropertyChange("ExportPath");
            }
        }

        //Events
        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            // A screen that returns without an intent is ignored.
            if(intent == null)
            {
                return;
            }

            // 121 is the code SetGameIconButton_ButtonClicked sends. The result value is cast to
            // Texture2D, so any other type throws here.
            if(intent.IntCode == 121 && intent.IntentResult == TransitionIntentResult.Success)
            {
                Texture2D ret = (Texture2D)intent.ResultValue;
                // Point filtering and clamping keep pixel-art icons sharp without edge wrap.
                var samplerState = new TextureSamplerKey(TextureFilter.Point, TextureAddressMode.Clamp);

                var thinTexture = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<TextureFactory>().CreateTexture(ret.Width, ret.Height, samplerState);

                Color[] oldData = new Color[ret.Width * ret.Height];
                ret.GetData<Color>(oldData);
                // The rectangle covers the whole image, so this copies every pixel unchanged into
                // a new array that is loaded into the new texture.
                var pulledData = GetImageData(oldData, ret.Width, new Rectangle(0, 0, ret.Width, ret.Height));
                thinTexture.Ref.SetColor(pulledData);
                
                existingGame.GameIconTexture = thinTexture;
                existingGame.GameIconSource = new Rectangle(0, 0, thinTexture.Ref.Width, thinTexture.Ref.Height);
            }

            // 23 is the code ShareButton_ButtonClicked attaches to the purchase window.
            if(intent.IntCode == 23)
            {
                //this is returned twice from the store page, so we always get the return result twice.
                if(intent.IntentResult == TransitionIntentResult.Success)
                {
                    this.DoShareGame();
                }

                if (intent.IntentResult == TransitionIntentResult.Alternate)
                {
                    this.DoShareGame();
                }
            }
        }

        /// <summary>
        /// Copies a sub-rectangle out of a row-major pixel array whose row length is width. Output
        /// index is x + y * rectangle.Width, and source index is (x + rectangle.X) + (y +
        /// rectangle.Y) * width. Example: width 4, rectangle (1,1,2,2): output pixel (1,0) lands at
        /// index 1 and reads source index 1+1+(0+1)*4 = 6. No bounds checks run, so a rectangle
        /// reaching outside the source raises IndexOutOfRangeException.
        /// </summary>
        public Color[] GetImageData(Color[] colorData, int width, Rectangle rectangle)
        {
            Color[] color = new Color[rectangle.Width * rectangle.Height];

            for (int x = 0; x < rectangle.Width; x++)
            {
                for (int y = 0; y < rectangle.Height; y++)
                {
                    color[x + y * rectangle.Width] = colorData[x + rectangle.X + (y + rectangle.Y) * width];
                }
            }

            return color;
        }

        /// <summary>
        /// Captures the screen manager used later to push popups and the purchase window.
        /// </summary>
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            this.ScreenManager = screenManager;
        }


        //We should allow picking the game icon again.
        #region GameIcon
        public void SetGameIconButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // The sender is expected to be a Button; other senders throw on the cast.
            Button button = (Button)sender;
            button.UIStyleVariant = 2;

            // The picker gets a newly activated screen. The intent code 121 routes its result back
            // to TransitionReturnedWithIntentResult, where the chosen texture becomes the game
            // icon.
            var controlPicker = new ChooseIcon(LevelModel, this.systemProvider, LevelModel.LoadedGameEngine);
            var passValue = "fish";

            var screenHandle = ((UIControl)sender).ScreenManager.Ref.ActivateNewScreen();
            screenHandle.Ref.AddChild(controlPicker);

            TransitionIntent targetIntent = new TransitionIntent(121, passValue);

            ((UIControl)sender).ScreenManager.Ref.TransitionToWithIntent(screenHandle, null, null, targetIntent);
        }
        #endregion

        //~Event
        public void ShareButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            // Press handlers set style variant 5; click handlers set 2 or 3.
            Button button = (Button)sender;
            button.UIStyleVariant = 5;
        }

        //Handle the share button:
        //We want to pull up the purchase window. Pass in the return intent as being to do the export.
        //~Event
        public void ShareButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button button = (Button)sender;
            button.UIStyleVariant = 3;

            // The purchase confirmation is shown as a popup. Its outcome comes back as intent 23,
            // which triggers DoShareGame.
            var viewModel = new ConfirmPurchaseActionVM("Have fun sharing this and we hope you are safe.", "manager", this.systemProvider);
            var purchaseWindow = new ConfirmPurchaseAction(this.systemProvider);
            purchaseWindow.DataContext = viewModel;

            //Action that triggers the popup.
            var transferObject = new ConfirmPurchaseActionTransitionObject("action_enable_store", "buy_for_share", "MC");

            TransitionIntent targetIntent = new TransitionIntent(23, transferObject);
            ScreenManager.TransitionToNewScreenForControl(purchaseWindow, null, null, targetIntent);

            // Hides the share button once the purchase window has been opened.
            button.IsVisible = false;
        }

        /// <summary>
        /// Zips the game folder into a byte array, writes it beside the folder with ".PGD" appended
        /// to the path, and opens the platform share sheet for that file. If the share sheet fails,
        /// the written file stays and a popup explains this. For example, a game at .../MyGame is
        /// written to .../MyGame.PGD.
        /// </summary>
        private void DoShareGame()
        {
            var loadedEngine = this.LevelModel.LoadedGameEngine;
            //We need to know the path to the game.
            var fsystem = systemProvider.GetSystem<IFileSystemAccessor>();

            var cachedAssetsSystem = systemProvider.GetSystem<IAssetCacheSystem>();

            var pathProvide = loadedEngine.GetSystem<IFilePathSystem>();

            var gamePath = pathProvide.GameDirectory();

            // The whole archive is held in memory before writing.
            var gameZipped = fsystem.ZipDirectory(gamePath);

            var pgdPath = gamePath + ".PGD";

            using (var shareStream = fsystem.FileWriteStream(pgdPath, new FileDriveTypeDefinition(FileDriveType.InternalStorage)))
            {
                shareStream.Write(gameZipped, 0, gameZipped.Length);
            }

            try
            {
                fsystem.NavigateToShare("application/octet-stream", $"This game was made by: {this.profileModel.UserDisplayName}", "Choose where to share this", pgdPath);
            }
            catch (Exception ex)
            {
                GenericPopupWindow window = new(
                    $"Somehow we weren't able to pull up the share options.{Environment.NewLine}The game still exported. It is in your documents folder. Error: " + ex.Message,
                    systemProvider);

                // Needs ScreenManager, so it relies on TransitionedToWithIntent having run.
                ScreenManager.TransitionToNewScreenForControl(window, null, null, null);
            }
        }

        #region Export


        //~Event
        public void ExportButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button button = (Button)sender;
            button.UIStyleVariant = 2;

            // Runs the export straight from the click; the status text reports the outcome.
            DoGameExport();
        }

        //~Event
        public void ExportButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button button = (Button)sender;
            button.UIStyleVariant = 5;
        }

        /// <summary>
        /// Chooses between the native save-picker path and a direct export.
        /// </summary>
        private void DoGameExport()
        {
            var loadedEngine = this.LevelModel.LoadedGameEngine;
            //We need to know the path to the game.
            var pathProvide = loadedEngine.GetSystem<IFilePathSystem>();
            var fsystem = loadedEngine.GetSystem<IFileSystemAccessor>();

            var gamePath = pathProvide.GameDirectory();

            // The folder's own name becomes both the staged file name and the name suggested in
            // the picker.
            var projectName = fsystem.DirectoryNameFromPathActual(gamePath);

            //We should use the picker here.
            if (fsystem.PlatformSupportsNativeFilePicker())
            {
                // Not awaited, so this method returns at once; the async path sets ExportPath
                // later through the threading system.
                this.AsyncHandleGameExport(loadedEngine, gamePath, projectName);
            }
            else
            {
                // Without a native picker, the export helper writes the archive itself, and the
                // returned location is shown to the user.
                var didExportTo = AssetCacheSystem.DoCompleteGameExport(this.systemProvider, gamePath, ".PGD");
                ExportPath = "Exported to: " + Environment.NewLine + didExportTo;
            }
        }

        //Stage the export file before opening the picker.
        private async Task AsyncHandleGameExport(ISystemProvider loadedGame, string gamePath, string gameName)
        {
            bool wasSuccess = false;
            try
            {
                var loadedFileSystem = loadedGame.GetSystem<CaldaTra.Platform.IFileSystemAccessor>();
                var defaultLocation = loadedFileSystem.DefaultGameLocation(CaldaTra.Platform.FileDriveType.InternalStorage);
                var exportRoot = Path.Combine(defaultLocation, "Exports");

                if (!loadedFileSystem.DirectoryExists(exportRoot))
                {
                    loadedFileSystem.CreateDirectory(exportRoot);
                }

                // The extension check ignores case. "Level1" becomes "Level1.pgd", while
                // "Level1.PGD" stays as it is.
                var stagedExportFileName = CaldaTra.Platform.FileSystemHelper.SanitizeInvalidFileNames(gameName);
                if (!stagedExportFileName.EndsWith(".pgd", StringComparison.OrdinalIgnoreCase))
                {
                    stagedExportFileName = stagedExportFileName + ".pgd";
                }

                string stagedExportPath = Path.Combine(exportRoot, stagedExportFileName);
                // Avoids overwriting an earlier export. The loop first re-tests the existing path,
                // so the first candidate tried is always "(1)": with Level1.pgd taken, it tries
                // Level1(1).pgd, then Level1(2).pgd, and so on until a free name is found.
                if (loadedFileSystem.FileExists(stagedExportPath, new CaldaTra.Platform.FileDriveTypeDefinition(CaldaTra.Platform.FileDriveType.InternalStorage)))
                {
                    int counter = 1;
                    string baseName = Path.GetFileNameWithoutExtension(stagedExportFileName);
                    string extension = Path.GetExtension(stagedExportFileName);
                    string candidatePath = stagedExportPath;
                    while (loadedFileSystem.FileExists(candidatePath, new CaldaTra.Platform.FileDriveTypeDefinition(CaldaTra.Platform.FileDriveType.InternalStorage)))
                    {
                        candidatePath = Path.Combine(exportRoot, baseName + "(" + counter.ToString() + ")" + extension);
                        counter++;
                    }

                    stagedExportPath = candidatePath;
                }

                using (var stagedExportStream = loadedFileSystem.FileWriteStream(stagedExportPath, new CaldaTra.Platform.FileDriveTypeDefinition(CaldaTra.Platform.FileDriveType.InternalStorage)))
                {
                    // Streams the archive straight into the staged file instead of building it in
                    // memory.
                    loadedFileSystem.ZipDirectory(gamePath, stagedExportStream);
                }

                // If the user cancels, WasSuccess is false. The status then reads "Export Failed"
                // and the staged file stays in Exports.
                var nativeOpenResult = await loadedFileSystem.FileWriteStreamWithWithDialogPicker("Export your Game", gameName, CommonFileLocations.Downloads, string.Empty, NativeFilePickerFileTypeFilter.Binary);
                if (nativeOpenResult.WasSuccess)
                {
                    try
                    {
                        using (var stagedExportStream = loadedFileSystem.FileReadStream(stagedExportPath, new CaldaTra.Platform.FileDriveTypeDefinition(CaldaTra.Platform.FileDriveType.InternalStorage)))
                        {
                            stagedExportStream.CopyTo(nativeOpenResult.FileStream);
                        }

                        wasSuccess = true;
                    }
                    finally
                    {
                        // Disposed even if the copy throws; the outer catch then records the
                        // exception.
                        nativeOpenResult.FileStream.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                this.systemProvider.GetSystem<IAnalyticsSystem>().CrashRecordException(ex);
            }

            var mainThread = this.systemProvider.GetSystem<IThreadingSyncSystem>();
            // The status update is queued through the threading system instead of being set from
            // the await continuation.
            mainThread.RegisterThreadedAction(new ThreadedActionSimpleAction(() => {
                if (wasSuccess)
                {
                    ExportPath = "Export success!";
                }
                else
                {
                    ExportPath = "Export Failed";
                }
            }));
        }

        #endregion

        //Handle pressed events
        public void SetGameIconButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button button = (Button)sender;
            button.UIStyleVariant = 5;
        }

        //~Event
        public void renameGame(object sender, ScreenLocationClickedArgs e)
        {
            // Starts the keyboard flow without awaiting it; the handler returns before the user
            // types.
            HandleRenameGame(GameName);
        }

        private async Task HandleRenameGame(string currentGameName)
        {
            var showKeyboard = this.systemProvider.GetSystem<IScreenKeyboardSystem>();
            // Cancelling the keyboard leaves everything unchanged.
            var renameResult = await showKeyboard.ShowScreenKeyboard("Rename your game", "Choose a new name", currentGameName, ScreenInputType.TextForName);

            if (renameResult.WasSuccess)
            {
                var newGameName = renameResult.Result;
                // Strips characters that are invalid in file names, because the new name becomes a
                // folder name.
                newGameName = CaldaTra.Platform.FileSystemHelper.SanitizeInvalidFileNames(newGameName);

                HandleRenameSuccessReturnFromKeyboard(newGameName);
            }
        }

        private void HandleRenameSuccessReturnFromKeyboard(string newGameName)
        {
            // The shared fileSystem field is reassigned by each helper before use.
            fileSystem = this.systemProvider.GetSystem<IFileSystemAccessor>();

            var pathToGame = existingGame.PathToGame;

            // Renaming only proceeds when the stored path is a real game folder; otherwise nothing
            // happens and no message is shown.
            bool IsGameFolder = SanityCheckIsGameFolder(pathToGame);

            if (IsGameFolder)
            {
                string newNameRending = newGameName;
                // An empty result becomes "missing name". Colons are then removed so the name can
                // serve as a path segment.
                if (newNameRending == "")
                {
                    newNameRending = "missing name";
                }
                newNameRending = newNameRending.Replace(":", "");

                var fpath = this.LevelModel.loadedGame.LoadedGameEngine.GetSystem<IFilePathSystem>();
                var currentGamePath = fpath.GameDirectory();
                // The renamed folder stays a sibling of the current one, under the same parent
                // directory.
                var parent = Path.GetDirectoryName(currentGamePath);

                // Adds a numeric suffix when a sibling folder already ends with this name.
                newNameRending = findMatching(parent, newNameRending);
                var renameToPath = Path.Combine(parent, newNameRending);

                // Names and metadata change at once, even though the folder itself moves later in
                // the threaded action.
                this.existingGame.GameName = newNameRending;
                this.GameName = newNameRending;
                this.TruncatedGameName = GameName;
                this.LevelModel.loadedGame.LoadedGameEngine.GetSystem<IGameMetadataSystem>().SetMetadataValue("GameName", newNameRending);

                //finally reset the bag that we plan to send to the next screen.
                this.existingGame.PathToGame = renameToPath;

                //We need to finish this action on a threaded update. So we can safely know to update per frame.
                this.threading.RegisterThreadedAction(new ThreadedActionParameters<string>(ThreadSafeDoActualRenameAndTransitionBack, renameToPath));
            }
        }

        /// <summary>
        /// Returns true only when the directory exists and directly contains files ending in both
        /// AssetCache.asmnf and TypeManifest.tpmnf. The scan stops as soon as both have been seen.
        /// A missing directory returns false.
        /// </summary>
        private bool SanityCheckIsGameFolder(string pathToGame)
        {
            fileSystem = this.systemProvider.GetSystem<IFileSystemAccessor>();

            if (fileSystem.DirectoryExists(pathToGame))
            {
                //try reading a manifest to check if this is the pgd engines game folder.
                var filesEnumerated = fileSystem.EnumerateDirectory(pathToGame, FileEnumerationType.FilesOnly);
                bool hasSanityFileCheck1 = false;
                bool hasSanityFileCheck2 = false;
                foreach (var filePath in filesEnumerated)
                {
                    if (filePath.EndsWith("AssetCache.asmnf", StringComparison.InvariantCulture))
                    {
                        hasSanityFileCheck1 = true;
                    }
                    if (filePath.EndsWith("TypeManifest.tpmnf", StringComparison.InvariantCulture))
                    {
                        hasSanityFileCheck2 = true;
                    }

                    if (hasSanityFileCheck1 && hasSanityFileCheck2)
                    {
                        break;
                    }
                }


                return hasSanityFileCheck1 && hasSanityFileCheck2;
            }

            return false;
        }

        /// <summary>
        /// Repeats a case-insensitive suffix test against every sibling folder path, appending
        /// "(n)" to the original name until nothing matches. Example: siblings .../Racer and
        /// .../Racer(1), request "racer": "racer" matches, "racer(1)" matches, and "racer(2)" is
        /// returned. Because the test is a suffix match, a folder such as SuperRacer also counts as
        /// a clash, and so does the game's own current folder.
        /// </summary>
        private string findMatching(string destinationFolder, string renameToString)
        {
            fileSystem = this.systemProvider.GetSystem<IFileSystemAccessor>();

            var folders = fileSystem.EnumerateDirectory(destinationFolder, FileEnumerationType.DirectoriesOnly);

            var orig = renameToString;
            var matchingString = renameToString;

            var counter = 1;
            bool didFind = false;
            do
            {
                didFind = false;
                for (int i = 0; i < folders.Count; i++)
                {
                    var name = folders[i];
                    var nameLow = name.ToLower();
                    if (nameLow.EndsWith(matchingString.ToLower(), StringComparison.InvariantCulture))
                    {
                        didFind = true;
                        break;
                    }
                }

                if (didFind)
                {
                    matchingString = orig + '(' + counter.ToString() + ')';
                    counter = counter + 1;
                }
            } while (didFind);

            // The returned name keeps the user's casing; only the comparison ignores case.
            return matchingString;
        }

        /// <summary>
        /// Runs as a registered threaded action. Crash keys are set first, so a failure during the
        /// move carries both paths.
        /// </summary>
        private void ThreadSafeDoActualRenameAndTransitionBack(string renameToPath)
        {
            var loadedAnalytics = this.systemProvider.GetSystem<IAnalyticsSystem>();
            loadedAnalytics.CrashSetString("RenameFromKey", startingPathToGame);
            loadedAnalytics.CrashSetString("RenameToKey", renameToPath);

            //Time to rename the directory.
            var cacheForGameDirectory = this.systemProvider.GetSystem<IFileSystemAccessor>();

            // Moves the folder from the path captured earlier, not from existingGame.PathToGame.
            cacheForGameDirectory.RenameDirectory(this.startingPathToGame, renameToPath);

            var backUpsRename = this.systemProvider.GetSystem<IBackupSystem>();
            // Backups are renamed to follow the game folder.
            backUpsRename.RenameBackupsForGameRename(startingPathToGame, renameToPath);

            var storageDriveType = new FileDriveTypeDefinition(FileDriveType.InternalStorage);


            //Update the game directory location in the other game (so when we come back, it has the right name!)
            var fsystem = this.LevelModel.loadedGame.LoadedGameEngine.GetSystem<IFilePathSystem>();
            // Points the loaded engine at the new folder so later reads, writes and returning
            // screens use the new name.
            fsystem.SetGameDirectory(renameToPath, storageDriveType);

            //Tag the game name used for the logger.
            this.LevelModel.loadedGame.LoadedGameEngine.GetSystem<ILogSystem>().GameName = existingGame.GameName;

            //Empty save for asset cache. This will just write the meta info.
            var assetCacheSys = this.LevelModel.loadedGame.LoadedGameEngine.GetSystem<IAssetCacheSystem>();

            // Saves after the path system points at the renamed folder; this writes only meta
            // information.
            assetCacheSys.SaveGame();

            //save off to this value.
            this.startingPathToGame = renameToPath;

            return;
        }


        //~Event for profile:
        public void directToProfile(object sender, ScreenLocationClickedArgs e)
        {
            //We need to set the profile name here, so when the window closes we match up with the profile.
            string newName = this.profileModel.UserDisplayName;

            this.LevelModel.loadedGame.LoadedGameEngine.GetSystem<IGameMetadataSystem>().SetMetadataValue("DeveloperName", newName);
            this.existingGame.DeveloperName = newName;

            e.InputSystem.Handled = true;

            GenericPopupWindow window2 = new("Name has been set to " + newName + ". If you want to change this then update your name on your profile.", systemProvider);

            ScreenManager.TransitionToNewScreenForControl(window2, null, null, null);
        }

    }

    /// <summary>
    /// Event argument carrying a single friendlyName string.
    /// </summary>
    public class addedUIEventArg : EventArgs
    {
        public string friendlyName { get; set; }
    }

}
