/*
 * Shows an options panel for one game folder that lets the user rename it, delete it or leave, and
 * reports the outcome to the screen that opened it. The constructor builds the layout, and
 * TransitionedToWithIntent stores the incoming intent that every exit path fills in and hands
 * back. A rename goes from the on-screen keyboard through a check that the folder holds two
 * hallmark files and a search for a free name, then to a threaded action that renames the folder,
 * its metadata and its backups. A delete opens a confirmation screen under intent code 75, and its
 * successful result is passed back up the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.Threading;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{
    public class GameOptionsScreen : UIControl
    {
        /// <summary>
        /// Result codes written into sourceIntent.ResultValue for the opener; 100 is also compared
        /// with the value the confirmation screen returns, so that screen must report this same
        /// number.
        /// </summary>
        public const int IntentCodeGameDeleted = 100;
        public const int IntentCodeGameRenamed = 200;

        /// <summary>
        /// Full path of the game folder; its last segment is the shown name, and it is the source
        /// path for the rename, the backups and the delete screen.
        /// </summary>
        private string pathToLoadedGame;
        private string gamename;
        private IAssetCacheSystem assetCache;
        private ObjectHandle<SpriteImage> exitTexturePressed;
        private ObjectHandle<SpriteImage> exitTexture;
        /// <summary>
        /// The intent this screen was shown with; it stays null until TransitionedToWithIntent
        /// runs, and every exit path fills in its result and returns it.
        /// </summary>
        private TransitionIntent sourceIntent;

        public GameOptionsScreen(string pathToLoadedGame, ISystemProvider systemProvider) 
            : base(systemProvider)
        {
            this.pathToLoadedGame = pathToLoadedGame;
            this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            // CreateUI reads pathToLoadedGame and assetCache, so both must be assigned before this
            // call.
            CreateUI();
        }

        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            base.TransitionedToWithIntent(intent, screenManager);
            sourceIntent = intent;
        }

        private void CreateUI()
        {
            UIControl root = new UIControl(systemProvider);
            // Width 0.9 at X 0.05 leaves a 0.05 margin on both sides, and height 0.95 at Y 0.025
            // leaves 0.025 above and below.
            root.Width = 0.9f;
            root.Height = 0.95f;
            root.X = 0.05f;
            root.Y = 0.025f;
            root.UIStyleVariant = 2;
            AddChild(root);

            IFileSystemAccessor fIO = systemProvider.GetSystem<IFileSystemAccessor>();
            // The name is shown in the title and later offered as the starting text of the rename
            // keyboard.
            gamename = fIO.FileNameFromPath(this.pathToLoadedGame);

            TextBlock titleText = new TextBlock(systemProvider);
            titleText.Text = " " + gamename;
            titleText.Width = 0.6f;
            titleText.Height = 0.6f;
            titleText.TextColor = new Color(102, 102, 102);
            titleText.HorizontalAlignment = HorizontalAlignment.Center;
            titleText.VerticalAlignment = VerticalAlignment.Center;
            root.AddChild(titleText);

            Button exitButton = new Button(systemProvider);
            exitButton.X = 0.02f;
            exitButton.HorizontalAlignment = HorizontalAlignment.Left;
            exitButton.Y = 0.02f;
            exitButton.Height = 0.15f;
            exitButton.Width = 0.075f;
            exitButton.ButtonClicked += ExitButton_ButtonClicked;
            exitButton.ButtonPressed += ExitButton_ButtonPressed;
            root.AddChild(exitButton);
            // Both textures are loaded once here; the press and click handlers swap the exit image
            // between them.
            exitTexture = assetCache.LoadAssetBySpecialName<SpriteImage>("navTool_exit");
            exitTexturePressed = assetCache.LoadAssetBySpecialName<SpriteImage>("navTool_exit_pressed");

            SpriteImagePanel exitImage = new SpriteImagePanel(exitTexture, systemProvider);
            exitImage.X = 0.2f;
            exitImage.Y = 0.2f;
            exitImage.Width = 0.6f;
            exitImage.HeightType = DimensionType.IsAspectRatioBasedOnX;
            exitImage.Height = 0.6f;
            exitImage.ImageColor = Color.Black;
            // The image must stay the button's first child, because both exit handlers fetch
            // Children[0] and cast it to SpriteImagePanel.
            exitButton.AddChild(exitImage);


            Button deleteButton = new Button(systemProvider);
            deleteButton.Width = 0.3f;
            deleteButton.Height = 0.3f;
            deleteButton.Y = 0.45f;
            deleteButton.X = 0.6f;
            deleteButton.UIStyleVariant = 2;
            deleteButton.BackgroundSkinColor = new Color(230, 230, 230);
            deleteButton.ButtonClicked += deleteButton_ButtonClicked;
            TextBlock deleteText = new TextBlock(systemProvider);
            deleteText.Text = "Delete";
            deleteText.TextColor = new Color(100, 100, 100);
            deleteText.TextHorizontalJustification = HorizontalAlignment.Center;
            deleteText.TextVerticalJustfication = VerticalAlignment.Center;
            deleteButton.AddChild(deleteText);
            root.AddChild(deleteButton);

            Button renameButton = new Button(systemProvider);
            renameButton.Width = 0.3f;
            renameButton.Height = 0.3f;
            renameButton.Y = 0.45f;
            renameButton.X = 0.1f;
            renameButton.UIStyleVariant = 2;
            renameButton.BackgroundSkinColor = new Color(230, 230, 230);
            renameButton.ButtonClicked += RenameButton_ButtonClicked;
            TextBlock renameText = new TextBlock(systemProvider);
            renameText.Text = "Rename";
            renameText.TextColor = new Color(100, 100, 100);
            renameText.TextHorizontalJustification = HorizontalAlignment.Center;
            renameText.TextVerticalJustfication = VerticalAlignment.Center;
            renameButton.AddChild(renameText);
            root.AddChild(renameButton);
        }

        /// <summary>
        /// Starts the rename flow with the name taken from the folder as the default text.
        /// </summary>
        private void RenameButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            HandleRenameGame(gamename);
        }

        private async Task HandleRenameGame(string currentGameName)
        {
            IScreenKeyboardSystem keyboard = systemProvider.GetSystem<IScreenKeyboardSystem>();
            ScreenInputResult result = await keyboard.ShowScreenKeyboard(
                                    "Rename your game", "Choose a new name", currentGameName, ScreenInputType.Text);
            // A cancelled keyboard leaves the folder and the screen as they were.
            if (result.WasSuccess)
            {
                // Handle next step.
                HandleRenameSuccessReturnFromKeyboard(currentGameName, result.Result);
            }
        }

        /// <summary>
        /// Checks that the folder is a game, turns the typed name into a usable unique folder name,
        /// and schedules the real rename as a threaded action; if the check fails nothing happens
        /// and the screen stays open.
        /// </summary>
        private void HandleRenameSuccessReturnFromKeyboard(string oldGameName, string newGameName)
        {
            IFileSystemAccessor fIO = systemProvider.GetSystem<IFileSystemAccessor>();
            string currentFolder = pathToLoadedGame;

            bool isValidGamePath = SanityCheckIsGameFolder(currentFolder);
            if (isValidGamePath)
            {
                // now rename the folder.
                if (newGameName == "")
                {
                    // Path.Combine with an empty second part returns the parent folder itself, so
                    // an empty name is replaced by a fixed placeholder.
                    newGameName = "missing name";
                }
                // PS3 doesn't allow colons in the names of folders. To make cross-platform games easier,
                // remove all colons.
                newGameName = newGameName.Replace(":", "");
                
                string gamedirectory = currentFolder;
                // The new folder sits beside the old one, so collisions are searched among the
                // parent's subfolders.
                string parentOfGameDirectory = Path.GetDirectoryName(gamedirectory);

                // Check for match in existing directories, and alter if necessary.
                newGameName = this.findMatching(parentOfGameDirectory, newGameName);

                string renameToPath = Path.Combine(parentOfGameDirectory, newGameName);

                IThreadingSyncSystem threadSync = systemProvider.GetSystem<IThreadingSyncSystem>();
                // The file work and the screen change run in
                // ThreadSafeDoActualRenameAndTransitionBack, which gets the final target path as
                // its parameter.
                threadSync.RegisterThreadedAction(
                        new ThreadedActionParameters<string>(ThreadSafeDoActualRenameAndTransitionBack, renameToPath)
                    );
            }
        }

        /// <summary>
        /// Order matters: the crash keys are set first so a failure during the rename records both
        /// paths, the folder is renamed before its metadata is opened at the new path, and the
        /// backups are renamed before the screen leaves.
        /// </summary>
        private void ThreadSafeDoActualRenameAndTransitionBack(string renameToPath)
        {
            IAnalyticsSystem analytics = systemProvider.GetSystem<IAnalyticsSystem>();
            analytics.CrashSetString("RenameFromKey", this.pathToLoadedGame);
            analytics.CrashSetString("RenameToKey", renameToPath);

            IFileSystemAccessor fIO = systemProvider.GetSystem<IFileSystemAccessor>();
            fIO.RenameDirectory(this.pathToLoadedGame, renameToPath);
            // The game list shows the metadata's name, so it takes the new folder name too.
            new GameMetadataReader(systemProvider, renameToPath).SetKeyAndSave(renameToPath, GameMetadataSystem.MetadataNameGameFriendlyName, Path.GetFileName(renameToPath));

            // Rename the backup files.
            IBackupSystem backupSystem = systemProvider.GetSystem<IBackupSystem>();
            // Backups are looked up by the old path, which pathToLoadedGame still holds because it
            // is never updated.
            backupSystem.RenameBackupsForGameRename(this.pathToLoadedGame, renameToPath);

            // The opener receives success with the renamed code, and this screen closes along the
            // same route as the exit button.
            this.sourceIntent.IntentResult = TransitionIntentResult.IntentResultSuccess;
            this.sourceIntent.ResultValue = GameOptionsScreen.IntentCodeGameRenamed;
            ScreenManager.Ref.TransitionBackReturningIntent(
                    null, null, sourceIntent, true
                );
        }

        private void deleteButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // The confirmation screen gets the game path and is placed inside a newly activated
            // screen before the transition.
            ConfirmDeleteGameScreen deleteScreen = new ConfirmDeleteGameScreen(this.pathToLoadedGame, systemProvider);
            ObjectHandle<UIScreen> deleteScreenHandle = ((UIControl)sender).ScreenManager.Ref.ActivateNewScreen();
            deleteScreenHandle.Ref.AddChild(deleteScreen);

            // Code 75 must match the check in TransitionReturnedWithIntentResult, which is how the
            // confirmation screen's answer is recognised.
            TransitionIntent intent = new TransitionIntent(75, this.pathToLoadedGame);
            ((UIControl)sender).ScreenManager.Ref.TransitionToWithIntent(deleteScreenHandle, null, null, intent);
        }

        /// <summary>
        /// While pressed, the exit image is moved to offset zero, sized to the whole button and
        /// switched to the pressed texture.
        /// </summary>
        private void ExitButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button exitButton = (Button)sender;
            SpriteImagePanel iv = (SpriteImagePanel)((UIControl)exitButton).Children[0];
            iv.X = 0;
            iv.Y = 0;
            iv.Width = 1;
            iv.HeightType = DimensionType.IsAspectRatioBasedOnX;
            iv.Height = 1;
            iv.SpriteImage = exitTexturePressed;
        }

        private void ExitButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button exitButton = (Button)sender;
            SpriteImagePanel iv = (SpriteImagePanel)((UIControl)exitButton).Children[0];
            // The normal texture is put back before leaving.
            iv.SpriteImage = exitTexture;

            // Only the result is set to cancel; ResultValue keeps whatever the opener put there.
            sourceIntent.IntentResult = TransitionIntentResult.IntentResultCancel;
            ScreenManager.Ref.TransitionBackReturningIntent(
                    null, null, sourceIntent, true
                );
        }

        /// <summary>
        /// Acts only on the answer to code 75 when it reports success with the deleted code; any
        /// other answer, such as a cancelled confirmation, leaves this screen open.
        /// </summary>
        public override void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            base.TransitionReturnedWithIntentResult(intent);
            if (intent == null)
            {
                return;
            }
            int intCode = intent.IntCode;
            if (intCode == 75)
            {
                if (intent.IntentResult == TransitionIntentResult.IntentResultSuccess)
                {
                    // The returned value is cast to int, so the confirmation screen must store an
                    // int in ResultValue.
                    int resultValue = (int)intent.ResultValue;
                    if (resultValue == GameOptionsScreen.IntentCodeGameDeleted)
                    {
                        this.sourceIntent.IntentResult = TransitionIntentResult.IntentResultSuccess;
                        this.sourceIntent.ResultValue = GameOptionsScreen.IntentCodeGameDeleted;
                        // This screen closes as well, since the game it showed no longer exists.
                        ScreenManager.Ref.TransitionBackReturningIntent(
                                null, null, sourceIntent, true
                            );
                    }
                }
            }
        }

        /// <summary>
        /// A path counts as a game only if it exists and directly holds one file ending in
        /// AssetCache.asmnf and one ending in TypeManifest.tpmnf; subfolders are not searched and
        /// the endings must match in case.
        /// </summary>
        private bool SanityCheckIsGameFolder(string pathToGame)
        {
            IFileSystemAccessor fIO = systemProvider.GetSystem<IFileSystemAccessor>();
            bool doesExist = fIO.DirectoryExists(pathToGame);
            if (!doesExist)
            {
                return false;
            }

            List<string> enumeratedFilePaths = fIO.EnumerateDirectory(pathToGame, FileEnumerationType.FilesOnly);
            bool containsHallmarkAssetCache = false;
            bool containsHallmarkManifest = false;
            foreach (string targetPath in enumeratedFilePaths)
            {
                if (targetPath.EndsWith("AssetCache.asmnf", StringComparison.InvariantCulture))
                {
                    containsHallmarkAssetCache = true;
                }
                if (targetPath.EndsWith("TypeManifest.tpmnf", StringComparison.InvariantCulture))
                {
                    containsHallmarkManifest = true;
                }
                if (containsHallmarkAssetCache && containsHallmarkManifest)
                {
                    // no need to search any more.
                    break;
                }
            }
            return containsHallmarkAssetCache && containsHallmarkManifest;
        }

        /// <summary>
        /// Returns the first candidate that no subfolder of destinationFolder ends with, ignoring
        /// case, trying the name itself and then the name with (1), (2) and so on. For example,
        /// with Racer and racer(1) present, pass one matches Racer, pass two matches racer(1), and
        /// Racer(2) is returned.
        /// </summary>
        private string findMatching(string destinationFolder, string renameToString)
        {
            IFileSystemAccessor fIO = systemProvider.GetSystem<IFileSystemAccessor>();
            List<String> currentFolder = fIO.EnumerateDirectory(
                destinationFolder,
                FileEnumerationType.DirectoriesOnly
            );

            // The template stays the original name so each numbered candidate is built from it,
            // giving Racer(2) rather than Racer(1)(2).
            string workingNameTemplate = renameToString;
            string workingNameTarget = renameToString;

            int enumerationRunner = 1;

            bool matchedAtLeast1Folder;

            // We're doing this slightly silly way (rather than directly findid) to account
            // for case insensitivity issues that may arise on espectially Xbox, but also PSN.
            // So, we ignore the string's case when trying to find it.
            do
            {
                matchedAtLeast1Folder = false;

                for (int i = 0; i < currentFolder.Count; i++)
                {
                    string targetFolder = currentFolder[i];

                    // The comparison is a suffix test on each entry, so an entry matches when its
                    // path ends with the candidate.
                    if (targetFolder.EndsWith(workingNameTarget, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Found a match.
                        matchedAtLeast1Folder = true;
                        break;
                    }
                }

                if (matchedAtLeast1Folder)
                {
                    // Get ready to try again.
                    workingNameTarget = workingNameTemplate + "(" + enumerationRunner.ToString() + ")";
                    enumerationRunner++;
                }

            } while (matchedAtLeast1Folder);

            // If nothing matched on the first pass, the name comes back unchanged.
            return workingNameTarget;
        }
    }
}
