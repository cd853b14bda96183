using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PocketGameDeveloper.src.LoadedGameModels;
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.Structures;
using CaldaTra.Threading;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.GameCreation
{
    /// <summary>
    /// Backs the game picker. It lists the game folders of the folder it is opened on (intent 201),
    /// after a first tile for the context: new game for owned games, import for imported games.
    /// The first tap on a game selects it and shows its options menu, the second picks it. The
    /// pick, or a template chosen in the template picker (202), goes back on the 201 intent as an
    /// ExistingGamePickerIntentResult; leaving goes back as Completed.
    /// </summary>
    public class ExistingGamePickerModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        public enum PickerContext
        {
            OwnedGames,
            ImportedGames
        }

        /// <summary>
        /// Folders the app keeps beside the games: the imported games and the import's unzip
        /// folder.
        /// </summary>
        private static readonly string[] NonGameFolderNames = { "Downloads", "Temp" };

        private ISystemProvider systemProvider;
        private IFileSystemAccessor fileSystem;
        private TransitionIntent sourceIntent;
        private string pathToFolder;
        private PickerContext context;
        private ExistingGameModel selectedGame;
        private Button lastPushedGameButton;

        /// <summary>
        /// Set by the screen: the control the options menu is placed against.
        /// </summary>
        public UIControl measurmentForContextMenu;

        public ScreenManager ScreenManager { get; private set; }

        public NotifyingList<BasePropertyChangeNotifier> GamesInDirectory { get; private set; }

        private float contextMenuXPos;
        public float ContextMenuXPos
        {
            get { return contextMenuXPos; }
            set { contextMenuXPos = value; NotifyPropertyChange("ContextMenuXPos"); }
        }

        private float contextMenuYPos;
        public float ContextMenuYPos
        {
            get { return contextMenuYPos; }
            set { contextMenuYPos = value; NotifyPropertyChange("ContextMenuYPos"); }
        }

        private bool entitySelected;
        public bool EntitySelected
        {
            get { return entitySelected; }
            set { entitySelected = value; NotifyPropertyChange("EntitySelected"); }
        }

        public ExistingGamePickerModel(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            this.fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();
            GamesInDirectory = new NotifyingList<BasePropertyChangeNotifier>();
        }

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            this.sourceIntent = intent;
            this.ScreenManager = screenManager;

            GamePickerContextTransitionObject source = (GamePickerContextTransitionObject)intent.SourceValue;
            this.pathToFolder = source.pathToFolder;
            this.context = source.Context;
            RefreshGames();
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            if (intent == null)
            {
                return;
            }

            if (intent.IntCode == 202 && intent.IntentResult == TransitionIntentResult.Success)
            {
                GameTemplatePickerIntentReturnValue template = (GameTemplatePickerIntentReturnValue)intent.ResultValue;
                ReturnToGameEditor(new ExistingGamePickerIntentResult(template.UseDefaultObjects, template.PickedAssetPack));
            }
            else if (intent.IntCode == 21 && intent.IntentResult == TransitionIntentResult.OK)
            {
                _ = ImportGameAsync();
            }
            else if (intent.IntCode == 75 && intent.IntentResult == TransitionIntentResult.Success)
            {
                // The game options screen deleted or renamed the game.
                RefreshGames();
            }
        }

        /// <summary>
        /// Lists the context tile, then one tile per game folder.
        /// </summary>
        private void RefreshGames()
        {
            selectedGame = null;
            EntitySelected = false;
            GamesInDirectory.Clear();

            if (!fileSystem.DirectoryExists(pathToFolder))
            {
                fileSystem.CreateDirectory(pathToFolder);
            }
            List<string> gameFolders = fileSystem.EnumerateDirectory(pathToFolder, FileEnumerationType.Directory)
                .Where(a => !NonGameFolderNames.Contains(fileSystem.DirectoryNameFromPathActual(a)) && systemProvider.GetSystem<IFilePathSystem>().IsPossibleGameDirectory(a))
                .ToList();

            if (context == PickerContext.OwnedGames)
            {
                GamePickerOwnedGameContextModel ownedGames = new GamePickerOwnedGameContextModel(gameFolders.Count, this, systemProvider);
                ownedGames.refreshCurrentNumberofGames(gameFolders.Count);
                GamesInDirectory.Add(ownedGames);
            }
            else
            {
                GamesInDirectory.Add(new GamePickerImportedGameContextModel(this, systemProvider));
            }

            foreach (string gameFolder in gameFolders)
            {
                ExistingGameModel game = new ExistingGameModel(gameFolder, systemProvider);
                game.GameClicked += Game_GameClicked;
                GamesInDirectory.Add(game);
            }
        }

        private void Game_GameClicked(object sender, ScreenLocationPressedArgs e)
        {
            Button button = (Button)sender;
            ExistingGameModel game = (ExistingGameModel)button.DataContext;

            if (game == selectedGame)
            {
                ReturnToGameEditor(new ExistingGamePickerIntentResult(game.GameMetadata));
                return;
            }

            if (selectedGame != null)
            {
                selectedGame.Selected = false;
            }
            selectedGame = game;
            game.Selected = true;
            lastPushedGameButton = button;

            // The menu sits by the tile, in fractions of the scrolled content.
            ContextMenuXPos = ((lastPushedGameButton.ActualX - measurmentForContextMenu.ActualX) / measurmentForContextMenu.ActualWidth) - lastPushedGameButton.Width + .175f;
            ContextMenuYPos = (lastPushedGameButton.ActualY / measurmentForContextMenu.ActualHeight) - lastPushedGameButton.Height - .075f;
            EntitySelected = true;
        }

        private void ReturnToGameEditor(ExistingGamePickerIntentResult result)
        {
            sourceIntent.IntentResult = TransitionIntentResult.Success;
            sourceIntent.ResultValue = result;
            ScreenManager.TransitionBackReturningIntent(null, null, sourceIntent, true);
        }

        /// <summary>
        /// Lets the user pick a .pgd file, hands it to the import helper, then lists the games
        /// again.
        /// </summary>
        private async Task ImportGameAsync()
        {
            NativeReadFilePickerResult picked = await fileSystem.FileReadStreamWithDialogPicker("Import a Game", CommonFileLocations.Downloads, NativeFilePickerFileTypeFilter.PGD);
            if (!picked.WasSuccess)
            {
                return;
            }

            using (Stream readStream = picked.Results[0].ReadStream)
            {
                ImportExportHelper.ImportPGDStreamToInternalDocumentsFolder(readStream, systemProvider);
            }
            systemProvider.GetSystem<IThreadingSyncSystem>().RegisterThreadedAction(new ThreadedActionSimpleAction(RefreshGames));
        }

        /// <summary>
        /// Opens the game options (rename, delete) of the selected game; its return is code 75.
        /// </summary>
        private void OpenGameOptions()
        {
            if (selectedGame == null)
            {
                return;
            }
            GameOptionsScreen optionsScreen = new GameOptionsScreen(selectedGame.PathToGame, systemProvider);
            ScreenManager.TransitionToNewScreenForControl(optionsScreen, null, null, new TransitionIntent(75, selectedGame.PathToGame));
        }

        public void SlotTwoButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            OpenGameOptions();
        }

        public void renameGame(object sender, ScreenLocationClickedArgs e)
        {
            OpenGameOptions();
        }

        public void handleInputPressed(object sender, ScreenLocationPressedArgs e)
        {
            // Keeps the press on the menu from reaching the game tiles below it.
            e.InputSystem.Handled = true;
        }

        public void MissingGamesButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            GenericPopupWindow window = new GenericPopupWindow("The games listed here are the game folders in " + pathToFolder + ". A game that was moved out of this folder shows up again once it is put back.", systemProvider);
            ScreenManager.TransitionToNewScreenForControl(window);
        }

        public void ExitButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button button = (Button)sender;
            button.UIStyleVariant = 5;
        }

        public void ExitButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Completed closes the picker and the empty game editor behind it.
            sourceIntent.IntentResult = TransitionIntentResult.Completed;
            ScreenManager.TransitionBackReturningIntent(null, null, sourceIntent, true);
        }
    }
}
