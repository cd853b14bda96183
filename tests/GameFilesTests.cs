using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Complex;
using PocketGameDeveloper.src.LoadedGameModels;
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using PocketGameDeveloper.src.UI.Screens.GameEditor;
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.Modules.ContextMenuModule;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    /// <summary>
    /// The game-file jobs from the opening screen: create a game from a template, open it, browse
    /// and import games under Play games. Each test leaves the editor as the app does.
    /// </summary>
    [Collection("Device")]
    public class GameFilesTests
    {
        private readonly App app;

        public GameFilesTests(App app)
        {
            this.app = app;
        }

        /// <summary>Make games (or Play games) on the opening screen; the picker it opens.</summary>
        private ExistingGamePickerModel OpenPicker(bool makeGames)
        {
            var engine = app.Engine;
            var opening = (OpeningScreenModel)app.ShownAtStart.OfType<OpeningScreen>().Single().DataContext;
            app.OnGameThread(() => engine.GetSystem<IFileSystemAccessor>().RequestDirectoryPermissions(FileSystemLocationType.GlobalExternalDocuments));
            app.OnGameThread(() =>
            {
                if (makeGames)
                {
                    opening.CreateGame(new Button(engine), null);
                }
                else
                {
                    opening.LoadArcade(new Button(engine), null);
                }
            });
            return (ExistingGamePickerModel)app.Shown().OfType<ExistingGamePickerScreen>().Last().DataContext;
        }

        /// <summary>Waits for the progress popup to close; the level editor is then shown.</summary>
        private GameEditorModel WaitForEditor()
        {
            for (int i = 0; i < 200 && app.Shown().Any(c => c is NotifyingRecursiveProgressBarPopup); i++)
            {
                Thread.Sleep(300);
            }
            return (GameEditorModel)app.Shown().OfType<GameEditorScreen>().Last().DataContext;
        }

        /// <summary>New Game, a template with or without default objects, confirmed.</summary>
        private LevelEditorVM CreateGame(string templateName, bool defaultObjects)
        {
            var picker = OpenPicker(true);
            var owned = picker.GamesInDirectory.OfType<GamePickerOwnedGameContextModel>().Single();
            app.OnGameThread(() => owned.NewGameButton_ButtonClicked(new Button(app.Engine), null));
            var templates = (GameTemplatePickerModel)app.Shown().OfType<GameTemplatePickerScreen>().Single().DataContext;
            app.OnGameThread(() =>
            {
                templates.AllGameTemplates.Single(t => t.TemplateName == templateName).HandleGameTemplateSelected(null, null);
                if (templates.IncludeDefaultObjects != defaultObjects)
                {
                    templates.HandleDefaultObjectsToggled(null, null);
                }
                templates.HandleSelectionConfirmed(null, null);
            });
            return WaitForEditor().LevelEditorModel;
        }

        /// <summary>The editor's back button, "save and quit" confirmed: back at the opening screen.</summary>
        private void LeaveEditor(int screensBefore)
        {
            var editorScreen = app.Shown().OfType<GameEditorScreen>().Last();
            var editor = ((GameEditorModel)editorScreen.DataContext).LevelEditorModel;
            app.OnGameThread(() => editor.UIResponse_BackClicked(editorScreen, null));
            var confirm = app.Shown().Select(c => c.DataContext).OfType<PocketGameDeveloper.src.UI.Screens.Modules.ConfirmActionVM>().Single();
            app.OnGameThread(() => confirm.ConfirmDelete_ButtonClicked(null, null));
            for (int i = 0; i < 100 && app.Screens.AllScreens.Count != screensBefore; i++)
            {
                Thread.Sleep(300);
            }
            Assert.Equal(screensBefore, app.Screens.AllScreens.Count);
        }

        private string GameFolder(LevelEditorVM editor)
        {
            return editor.LoadedGameEngine.GetSystem<IFilePathSystem>().GameDirectory();
        }

        /// <summary>
        /// Make games, New Game: a template without default objects (the 1003 path) and one with
        /// them (1004) each make a new "Game N" folder from the app's package, back it up and open
        /// the level editor on its starting scene.
        /// </summary>
        [Fact]
        public void CreateGameFromTemplate()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            var backups = app.Engine.GetSystem<IBackupSystem>();
            var paths = app.Engine.GetSystem<IFilePathSystem>();
            var created = new List<string>();

            foreach (var (template, defaultObjects, type) in new[] { ("Platformer", false, "ShooterPlayformerGameType"), ("Tower Defense", true, "TowerDefenseGameType") })
            {
                LevelEditorVM editor = CreateGame(template, defaultObjects);
                string folder = GameFolder(editor);
                var metadata = editor.LoadedGameEngine.GetSystem<IGameMetadataSystem>();
                metadata.TryGetMetadataUlong("StartingScene", out ulong startingScene);

                Assert.StartsWith("Game ", Path.GetFileName(folder));
                Assert.True(paths.IsPossibleGameDirectory(folder));
                Assert.Equal(type, editor.loadedGame.GameTemplateType);
                Assert.Equal(startingScene, editor.CurrentScene.SerializedReferenceId);
                Assert.True(backups.HasBackupForScenario(LoadedGameManagerModel.InitialLoadBackupScenario, folder));
                created.Add(folder);
                LeaveEditor(screensBefore);
            }
            Assert.NotEqual(created[0], created[1]);
        }

        /// <summary>
        /// Make games lists the game folders (not the app's own metadata folder); a tile tapped
        /// twice opens that game in the level editor on its starting scene.
        /// </summary>
        [Fact]
        public void OpenExistingGame()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            LevelEditorVM created = CreateGame("Endless Runner", false);
            string folder = GameFolder(created);
            ulong startingScene = created.CurrentScene.SerializedReferenceId;
            LeaveEditor(screensBefore);

            var picker = OpenPicker(true);
            var listed = picker.GamesInDirectory.OfType<ExistingGameModel>().Select(g => Path.GetFileName(g.PathToGame)).ToList();
            var game = picker.GamesInDirectory.OfType<ExistingGameModel>().Single(g => g.PathToGame == folder);
            var tile = new Button(app.Engine) { DataContext = game };
            for (int tap = 0; tap < 2; tap++)
            {
                app.OnGameThread(() => game.HandleClick(tile, new ScreenLocationPressedArgs(app.Engine.Input, 0, Vector2.Zero, Vector2.Zero, Vector2.Zero)));
            }
            LevelEditorVM opened = WaitForEditor().LevelEditorModel;

            Assert.DoesNotContain("PocketGameDeveloper", listed);
            Assert.Equal(folder, GameFolder(opened));
            Assert.Equal(startingScene, opened.CurrentScene.SerializedReferenceId);
            LeaveEditor(screensBefore);
        }

        /// <summary>
        /// Presses and releases the mouse (a touch) over each control in turn, two frames each, as
        /// the app's CUIManager reads them; the controls are found once the frames before are done.
        /// </summary>
        private void Taps(params Func<UIControl>[] targets)
        {
            var ui = App.Field<CUIManager>(app.Game, "uiManager");
            app.OnGameThread(() =>
            {
                Viewport view = app.Engine.GetSystem<IGraphicsSystem>().Graphics.Viewport;
                foreach (Func<UIControl> target in targets)
                {
                    UIControl c = target();
                    int x = (int)(view.X + (c.ActualX + c.ActualWidth / 2) / app.Screens.Width * view.Width);
                    int y = (int)(view.Y + (c.ActualY + c.ActualHeight / 2) / app.Screens.Height * view.Height);
                    foreach (ButtonState state in new[] { ButtonState.Pressed, ButtonState.Released })
                    {
                        var mouse = app.Engine.Input.RawMouse;
                        mouse.PreviousState = mouse.CurrentState;
                        mouse.CurrentState = new MouseState(x, y, 0, state, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                        app.Engine.Input.Handled = false;
                        ui.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)));
                    }
                }
            });
        }

        /// <summary>
        /// Make games: the count reads the number of games; a tap on a game's tile shows its menu
        /// and one tap on the menu's button, over the tile, opens that game's options. The profile
        /// bar is drawn under "Missing Games?" (its label is wider than its button), and a tap on it shows its popup.
        /// </summary>
        [Fact]
        public void PickedGameOptions()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            CreateGame("Endless Runner", false);
            LeaveEditor(screensBefore);
            var picker = OpenPicker(true);
            var screen = app.Shown().OfType<ExistingGamePickerScreen>().Last();
            var game = picker.GamesInDirectory.OfType<ExistingGameModel>().First();
            var menu = (ContextMenuPanel)picker.measurmentForContextMenu.Children[0];
            var missing = screen.Children.OfType<Button>().First();
            var bar = screen.Children.OfType<ProfileBarScreen>().Single();
            bool barUnderLabel = screen.Children.IndexOf(bar) < screen.Children.IndexOf(missing);
            Taps(() => All(screen).OfType<Button>().Single(b => b.DataContext == game), () => menu.upperRightButton);
            var options = app.Shown().OfType<GameOptionsScreen>().SingleOrDefault();
            if (options != null)
            {
                app.OnGameThread(() => app.Screens.TransitionBack(null, null, true));
            }
            Taps(() => missing);
            var popup = app.Shown().OfType<GenericPopupWindow>().SingleOrDefault();
            app.OnGameThread(() => app.Screens.TransitionBack(null, null, true));
            app.OnGameThread(() => picker.ExitButton_ButtonClicked(new Button(app.Engine), null));

            Assert.Equal((picker.GamesInDirectory.Count - 1).ToString(), picker.GamesInDirectory.OfType<GamePickerOwnedGameContextModel>().Single().GameCountText);
            Assert.NotNull(options);
            Assert.Equal(game.PathToGame, App.Field<string>(options, "pathToLoadedGame"));
            Assert.True(barUnderLabel);
            Assert.NotNull(popup);
            Assert.Equal(screensBefore, app.Screens.AllScreens.Count);
        }

        private static IEnumerable<UIControl> All(UIControl control)
        {
            return new[] { control }.Concat(control.Children.Where(c => c != null).SelectMany(All));
        }

        /// <summary>
        /// Play games lists the games in the games folder's Downloads; a listed game renamed from
        /// its options stays in Downloads and is listed under its new name; leaving closes the picker.
        /// </summary>
        [Fact]
        public void BrowseDownloadedGames()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            var files = app.Engine.GetSystem<IFileSystemAccessor>();
            string downloads = Path.Combine(files.DefaultGameLocation(FileDriveType.Base), "Downloads");
            LevelEditorVM created = CreateGame("Top Down Game", false);
            string folder = GameFolder(created);
            LeaveEditor(screensBefore);
            string downloaded = Path.Combine(downloads, "Browsed " + Path.GetFileName(folder));
            files.CreateDirectory(downloads);
            files.MoveDirectory(folder, downloaded);

            var picker = OpenPicker(false);
            var listed = picker.GamesInDirectory.OfType<ExistingGameModel>().Select(g => g.PathToGame).ToList();
            var screen = app.Shown().OfType<ExistingGamePickerScreen>().Last();
            var game = picker.GamesInDirectory.OfType<ExistingGameModel>().Single(g => g.PathToGame == downloaded);
            var menu = (ContextMenuPanel)picker.measurmentForContextMenu.Children[0];
            Taps(() => All(screen).OfType<Button>().Single(b => b.DataContext == game), () => menu.upperRightButton);
            var options = app.Shown().OfType<GameOptionsScreen>().Single();
            try
            {
                AndroidStandIn.Device.KeyboardText = "Renamed Download";
                Taps(() => All(options).OfType<Button>().Single(b => All(b).OfType<TextBlock>().Any(t => t.Text == "Rename")));
                for (int i = 0; i < 50 && Directory.Exists(downloaded); i++)
                {
                    Thread.Sleep(200);
                }
            }
            finally
            {
                typeof(AndroidStandIn.Device).GetField("keyboardTextSet", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            }
            var shownNames = app.OnGameThread(() => picker.GamesInDirectory.OfType<ExistingGameModel>().Select(g => g.FriendlyGameName).ToList());
            app.OnGameThread(() => picker.ExitButton_ButtonClicked(new Button(app.Engine), null));

            Assert.IsType<GamePickerImportedGameContextModel>(picker.GamesInDirectory[0]);
            Assert.Contains(downloaded, listed);
            Assert.All(listed, path => Assert.Equal(downloads, Path.GetDirectoryName(path)));
            Assert.True(Directory.Exists(Path.Combine(downloads, "Renamed Download")));
            Assert.Contains("Renamed Download", shownNames);
            Assert.Equal(screensBefore, app.Screens.AllScreens.Count);
        }

        /// <summary>
        /// Play games, Import Game, the dialog confirmed, the picker answers with a .pgd (a game
        /// zipped as Export zips it): the game is unpacked into Downloads and listed. A cancelled
        /// picker adds nothing.
        /// </summary>
        [Fact]
        public void ImportGameFile()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            var files = app.Engine.GetSystem<IFileSystemAccessor>();
            LevelEditorVM created = CreateGame("ALPHA TESTING GAME", false);
            string folder = GameFolder(created);
            LeaveEditor(screensBefore);
            string pgd = Path.Combine(Path.GetTempPath(), "import-" + Guid.NewGuid() + ".pgd");
            using (var stream = File.Create(pgd))
            {
                files.ZipDirectory(folder, stream);
            }

            var picker = OpenPicker(false);
            var counts = new List<int>();
            foreach (string pickerAnswer in new[] { null, pgd })
            {
                AndroidStandIn.Device.PickerFile = pickerAnswer;
                int before = picker.GamesInDirectory.Count;
                var importTile = picker.GamesInDirectory.OfType<GamePickerImportedGameContextModel>().Single();
                app.OnGameThread(() => importTile.ImportButton_ButtonClicked(new Button(app.Engine), null));
                var dialog = app.Shown().Select(c => c.DataContext).OfType<PocketGameDeveloper.src.UI.Screens.Modules.ConfirmPurchaseActionVM>().Single();
                app.OnGameThread(() => dialog.ConfirmPurchaseClicked(new Button(app.Engine), null));
                for (int i = 0; i < 50 && picker.GamesInDirectory.Count == before; i++)
                {
                    Thread.Sleep(200);
                }
                counts.Add(picker.GamesInDirectory.Count - before);
            }
            AndroidStandIn.Device.PickerFile = null;
            var imported = picker.GamesInDirectory.OfType<ExistingGameModel>().Last(g => Path.GetFileName(g.PathToGame).StartsWith("ImportedGame"));
            app.OnGameThread(() => picker.ExitButton_ButtonClicked(new Button(app.Engine), null));
            File.Delete(pgd);

            Assert.Equal(new[] { 0, 1 }, counts);
            Assert.True(app.Engine.GetSystem<IFilePathSystem>().IsPossibleGameDirectory(imported.PathToGame));
            Assert.Equal(Path.GetFileName(folder), imported.GameMetadata.GameFriendlyName);
            Assert.Equal(screensBefore, app.Screens.AllScreens.Count);
        }
    }
}
