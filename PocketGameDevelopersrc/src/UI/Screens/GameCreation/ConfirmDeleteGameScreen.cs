/*
 * Shows a modal prompt asking whether to delete a game folder, and hands the answer back to the
 * screen that opened it. The constructor stores the folder path and builds every widget at once.
 * When the screen is shown, `TransitionedToWithIntent` stores the incoming intent, and each of the
 * three button handlers writes its result into that intent and transitions back with it. "Yes"
 * deletes the folder and its backups only if the folder holds both manifest files, and then
 * returns Success with `IntentCodeGameDeleted`. "No" and the exit button return Cancelled.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.Components.Styles;
using CaldaTra;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Referencing;

namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{
    public class ConfirmDeleteGameScreen : UIControl
    {
        /// <summary>
        /// Written into `ResultValue` after a successful delete so the calling screen can check for
        /// that outcome.
        /// </summary>
        public const int IntentCodeGameDeleted = 100;

        /// <summary>
        /// Game folder to delete; the same string is the key passed to the backup system.
        /// </summary>
        private string pathToLoadedGame;
        private string gamename;
        private IAssetCacheSystem assetCache;

        /// <summary>
        /// Both exit textures are kept in fields so the press and click handlers can swap the icon
        /// between them.
        /// </summary>
        private ObjectHandle<SpriteImage> exitTexturePressed;
        private ObjectHandle<SpriteImage> exitTexture;

        /// <summary>
        /// Set on arrival; every handler dereferences it, so a click before
        /// `TransitionedToWithIntent` has run would find it null.
        /// </summary>
        private TransitionIntent sourceIntent;

        public ConfirmDeleteGameScreen(string pathToLoadedGame, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.pathToLoadedGame = pathToLoadedGame;

            this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            // `CreateUI` reads `pathToLoadedGame` and `assetCache`, so both must be assigned
            // before this call.
            CreateUI();
        }

        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            base.TransitionedToWithIntent(intent, screenManager);
            sourceIntent = intent;
        }

        private void CreateUI()
        {
            UIControl baseControl = new UIControl(systemProvider);
            baseControl.UIStyleVariant = 4;
            AddChild(baseControl);

            UIControl mainPanel = new UIControl(systemProvider);
            // Fractions centre the panel: 0.1 + 0.8 + 0.1 = 1 across and 0.25 + 0.5 + 0.25 = 1
            // down.
            mainPanel.Width = 0.8f;
            mainPanel.Height = 0.5f;
            mainPanel.X = 0.1f;
            mainPanel.Y = 0.25f;
            mainPanel.UIStyleVariant = 3;
            mainPanel.BackgroundSkinColor = new Color(180, 180, 180);
            AddChild(mainPanel);

            IFileSystemAccessor fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();
            // The prompt shows only the last path segment from the accessor, not the full path.
            gamename = fileSystem.FileNameFromPath(pathToLoadedGame);
            
            TextBlock confirmText = new TextBlock(systemProvider);
            string text = "Are you sure you want to delete " + gamename + "?";

            confirmText.Text = text;
            confirmText.Width = 0.6f;
            confirmText.Height = 0.6f;
            confirmText.HorizontalAlignment = HorizontalAlignment.Center;
            confirmText.VerticalAlignment = VerticalAlignment.Center;

            mainPanel.AddChild(confirmText);

            Button exitButton = new Button(systemProvider);
            exitButton.X = 0.02f;
            exitButton.HorizontalAlignment = HorizontalAlignment.Right;
            exitButton.Y = 0.02f;
            exitButton.Height = 0.15f;
            exitButton.Width = 0.075f;
            exitButton.ButtonClicked += ExitButton_ButtonClicked;
            exitButton.ButtonPressed += ExitButton_ButtonPressed;
            mainPanel.AddChild(exitButton);

            // Both textures are loaded up front so that pressing the button only swaps handles.
            exitTexture = assetCache.LoadAssetBySpecialName<SpriteImage>("navTool_exit");
            exitTexturePressed = assetCache.LoadAssetBySpecialName<SpriteImage>("navTool_exit_pressed");


            SpriteImagePanel exitIcon = new SpriteImagePanel(exitTexture, systemProvider);
            exitIcon.X = 0.2f;
            exitIcon.Y = 0.2f;
            exitIcon.Width = 0.6f;
            exitIcon.Height = 0.6f;
            exitButton.AddChild(exitIcon);

            // Yes sits at X 0.6 and No at X 0.1, both 0.3 wide at Y 0.45, so No is on the left and
            // Yes on the right below the prompt.
            Button yesButton = new Button(systemProvider);
            yesButton.Width = 0.3f;
            yesButton.Height = 0.3f;
            yesButton.Y = 0.45f;
            yesButton.X = 0.6f;
            yesButton.UIStyleVariant = 2;
            yesButton.BackgroundSkinColor = new Color(230, 230, 230);
            yesButton.ButtonClicked += deleteButton_ButtonClicked;

            TextBlock yesText = new TextBlock(systemProvider);
            yesText.Text = "Yes";
            yesText.TextColor = Color.Red;
            yesText.TextHorizontalJustification = HorizontalAlignment.Center;
            yesText.TextVerticalJustfication = VerticalAlignment.Center;
            yesButton.AddChild(yesText);
            mainPanel.AddChild(yesButton);

            Button noButton = new Button(systemProvider);
            noButton.Width = 0.3f;
            noButton.Height = 0.3f;
            noButton.Y = 0.45f;
            noButton.X = 0.1f;
            noButton.UIStyleVariant = 2;
            noButton.BackgroundSkinColor = new Color(230, 230, 230);
            noButton.ButtonClicked += DontDeleteButton_ButtonClicked;

            TextBlock noText = new TextBlock(systemProvider);
            noText.Text = "No";
            noText.TextColor = new Color(IntentCodeGameDeleted, IntentCodeGameDeleted, IntentCodeGameDeleted);
            noText.TextHorizontalJustification = HorizontalAlignment.Center;
            noText.TextVerticalJustfication = VerticalAlignment.Center;
            noButton.AddChild(noText);
            mainPanel.AddChild(noButton);
        }

        private void DontDeleteButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            sourceIntent.IntentResult = TransitionIntentResult.Cancelled;
            ScreenManager.Ref.TransitionBackReturningIntent(null, null, sourceIntent, true);
        }

        /// <summary>
        /// If the folder is missing or lacks either manifest, the method returns without
        /// transitioning, so the prompt stays open.
        /// </summary>
        private void deleteButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            IFileSystemAccessor fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();
            if (fileSystem.DirectoryExists(pathToLoadedGame))
            {
                // The listing is recursive, so a manifest at any depth below the folder counts.
                var files = fileSystem.EnumerateDirectory(pathToLoadedGame, FileEnumerationType.FilesAndDirectories | FileEnumerationType.Recursive);

                bool hasAssetCache = false;
                bool hasTypeManifest = false;

                foreach (string file in files)
                {
                    // Suffix match, so any name ending this way also counts, for example a file
                    // with a prefix before `AssetCache.asmnf`.
                    if (file.EndsWith("AssetCache.asmnf", StringComparison.InvariantCulture)) 
                        hasAssetCache = true;

                    if (file.EndsWith("TypeManifest.tpmnf", StringComparison.InvariantCulture))
                        hasTypeManifest = true;

                    // Stops scanning once both flags are set; the rest of the tree is not needed.
                    if (hasAssetCache && hasTypeManifest)
                        break;
                }

                if (hasAssetCache && hasTypeManifest)
                {
                    // Recursive delete removes all contents; it runs only after both manifests
                    // were found.
                    fileSystem.DeleteDirectory(pathToLoadedGame, true);

                    IBackupSystem backupSystem = systemProvider.GetSystem<IBackupSystem>();
                    // Backups are removed only after the folder delete call returns, keyed by the
                    // same path.
                    backupSystem.DeleteBackupsForGame(pathToLoadedGame);

                    sourceIntent.IntentResult = TransitionIntentResult.Success;
                    // Success alone is not enough for the caller; this value marks the result as a
                    // deletion.
                    sourceIntent.ResultValue = IntentCodeGameDeleted;
                    ScreenManager.Ref.TransitionBackReturningIntent(null, null, sourceIntent, true);
                }
            }

        }

        private void ExitButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            // Relies on the icon being the button's first child, which `CreateUI` sets up by
            // adding it as the only child.
            Button button = (Button)sender;
            SpriteImagePanel panel = (SpriteImagePanel)button.Children[0];

            // While pressed, the icon drops its 0.2 inset and fills the whole button, and its
            // height switches to an absolute dimension type.
            panel.X = 0f;
            panel.Y = 0f;
            panel.Width = 1f;
            panel.HeightType = DimensionType.Absolute;
            panel.Height = 1f;

            panel.SpriteImage = exitTexturePressed;
        }

        private void ExitButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button button = (Button)sender;
            SpriteImagePanel panel = (SpriteImagePanel)button.Children[0];

            // Restores the released texture before leaving; the enlarged layout from the press
            // handler is left as it is.
            panel.SpriteImage = exitTexture;

            sourceIntent.IntentResult = TransitionIntentResult.Cancelled;
            ScreenManager.Ref.TransitionBackReturningIntent(null, null, sourceIntent, true);
        }
    }
}
