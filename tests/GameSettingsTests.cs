using System.IO.Compression;
using AndroidStandIn;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Services;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.Platform;
using CaldaTra.Threading;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Complex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PocketGameDeveloper.src.LoadedGameModels;
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using PocketGameDeveloper.src.UI.Screens.GameEditor;
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.UI.Screens.Modules;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    /// <summary>
    /// The level editor's gear (rename, developer name, icon, export, share), a broken save's
    /// recovery and the crash report, on games made from a template; taps go through the UI.
    /// </summary>
    [Collection("Device")]
    public class GameSettingsTests
    {
        private readonly App app;

        public GameSettingsTests(App app)
        {
            this.app = app;
        }

        private static IEnumerable<UIControl> Tree(UIControl control)
        {
            return new[] { control }.Concat(control.Children.Where(c => c != null).SelectMany(Tree));
        }

        private List<UIControl> ShownTree()
        {
            return app.OnGameThread(() => app.Shown().SelectMany(Tree).ToList());
        }

        /// <summary>The last shown button holding the text.</summary>
        private Button ButtonWith(string text)
        {
            return ShownTree().OfType<Button>().Last(b => Tree(b).OfType<TextBlock>().Any(t => t.Text == text));
        }

        /// <summary>A press and release over the control, read by the app's CUIManager.</summary>
        private void Tap(UIControl target)
        {
            var ui = App.Field<CUIManager>(app.Game, "uiManager");
            app.OnGameThread(() =>
            {
                Viewport view = app.Engine.GetSystem<IGraphicsSystem>().Graphics.Viewport;
                int x = (int)(view.X + (target.ActualX + target.ActualWidth / 2) / app.Screens.Width * view.Width);
                int y = (int)(view.Y + (target.ActualY + target.ActualHeight / 2) / app.Screens.Height * view.Height);
                var up = new MouseState(x, y, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                var down = new MouseState(x, y, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                var time = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
                var mouse = app.Engine.Input.RawMouse;
                mouse.PreviousState = up;
                mouse.CurrentState = down;
                ui.Update(time);
                mouse.PreviousState = down;
                mouse.CurrentState = up;
                ui.Update(time);
                mouse.PreviousState = up;
            });
        }

        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(300);
            }
            Assert.True(condition());
        }

        /// <summary>Make games (or Play games), then the picker's New Game tile or (with a folder) that game's tile twice.</summary>
        private LevelEditorVM OpenGame(string folder = null, bool playGames = false)
        {
            var opening = (OpeningScreenModel)app.ShownAtStart.OfType<OpeningScreen>().Single().DataContext;
            app.OnGameThread(() => app.Engine.GetSystem<IFileSystemAccessor>().RequestDirectoryPermissions(FileSystemLocationType.GlobalExternalDocuments));
            app.OnGameThread(() =>
            {
                if (playGames)
                {
                    opening.LoadArcade(new Button(app.Engine), null);
                }
                else
                {
                    opening.CreateGame(new Button(app.Engine), null);
                }
            });
            var picker = (ExistingGamePickerModel)app.Shown().OfType<ExistingGamePickerScreen>().Last().DataContext;
            if (folder == null)
            {
                app.OnGameThread(() => picker.GamesInDirectory.OfType<GamePickerOwnedGameContextModel>().Single().NewGameButton_ButtonClicked(new Button(app.Engine), null));
                var templates = (GameTemplatePickerModel)app.Shown().OfType<GameTemplatePickerScreen>().Last().DataContext;
                app.OnGameThread(() =>
                {
                    templates.AllGameTemplates.Single(t => t.TemplateName == "Platformer").HandleGameTemplateSelected(null, null);
                    templates.HandleSelectionConfirmed(null, null);
                });
            }
            else
            {
                var game = picker.GamesInDirectory.OfType<ExistingGameModel>().Single(g => g.PathToGame == folder);
                var tile = ShownTree().OfType<Button>().First(b => b.DataContext == game);
                for (int tap = 0; tap < 2; tap++)
                {
                    app.OnGameThread(() => game.HandleClick(tile, new ScreenLocationPressedArgs(app.Engine.Input, 0, Vector2.Zero, Vector2.Zero, Vector2.Zero)));
                }
            }
            WaitFor(() => !app.Shown().Any(c => c is NotifyingRecursiveProgressBarPopup));
            return app.Shown().OfType<GameEditorScreen>().Select(s => ((GameEditorModel)s.DataContext).LevelEditorModel).LastOrDefault();
        }

        /// <summary>The editor's back button, "save and quit" confirmed: back at the opening screen.</summary>
        private void LeaveEditor(int screensBefore)
        {
            var editorScreen = app.Shown().OfType<GameEditorScreen>().Last();
            app.OnGameThread(() => ((GameEditorModel)editorScreen.DataContext).LevelEditorModel.UIResponse_BackClicked(editorScreen, null));
            var confirm = app.Shown().Select(c => c.DataContext).OfType<ConfirmActionVM>().Single();
            app.OnGameThread(() => confirm.ConfirmDelete_ButtonClicked(null, null));
            WaitFor(() => app.Screens.AllScreens.Count == screensBefore);
        }

        /// <summary>The gear of the editor's navigation bar.</summary>
        private LevelSettingsModel OpenSettings()
        {
            var gear = ShownTree().OfType<EditorNavigationBar>().Last().Children[0].Children[4];
            Tap(gear);
            return (LevelSettingsModel)app.Shown().OfType<LevelSettingsScreen>().Single().DataContext;
        }

        /// <summary>The button under a legend of the settings screen.</summary>
        private Button ButtonUnder(string legend)
        {
            return ShownTree().Last(c => c.Children.OfType<TextBlock>().Any(t => t.Text == legend)).Children.OfType<Button>().Last();
        }

        /// <summary>The lines of the device's intent record.</summary>
        private static string[] Intents()
        {
            string log = Path.Combine(Device.RootFolder, "intents.log");
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        /// <summary>
        /// Rename: an empty name becomes "missing name", then a typed name moves the folder, its
        /// backups and the loaded game there and is kept in the metadata; the developer name is
        /// taken from the profile; "Use as Icon" writes the level picture as the game's Icon.png, and
        /// the game's tile in the picker shows it square.
        /// </summary>
        [Fact]
        public void RenameDeveloperNameAndIcon()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            PocketDevStats.SetStat("username_sadfkjahsdflk", "Ada Lovelace", app.Engine);
            var editor = OpenGame();
            var metadata = editor.LoadedGameEngine.GetSystem<IGameMetadataSystem>();
            string oldFolder = editor.LoadedGameEngine.GetSystem<IFilePathSystem>().GameDirectory();
            string games = Path.GetDirectoryName(oldFolder);
            var settings = OpenSettings();

            try
            {
                Device.KeyboardText = "";
                Tap(ButtonUnder("Game name"));
                WaitFor(() => Directory.Exists(Path.Combine(games, "missing name")));
                Device.KeyboardText = "Rocket Run";
                Tap(ButtonUnder("Game name"));
                string newFolder = Path.Combine(games, "Rocket Run");
                WaitFor(() => Directory.Exists(newFolder));
                app.OnGameThread(() => { });

                Assert.False(Directory.Exists(oldFolder));
                Assert.False(Directory.Exists(Path.Combine(games, "missing name")));
                Assert.Equal("Rocket Run", settings.GameName);
                Assert.True(metadata.TryGetMetadataValue("GameName", out string storedName) && storedName == "Rocket Run");
                Assert.Equal(newFolder, editor.LoadedGameEngine.GetSystem<IFilePathSystem>().GameDirectory());
                Assert.True(app.Engine.GetSystem<IBackupSystem>().HasBackupForScenario(LoadedGameManagerModel.InitialLoadBackupScenario, newFolder));
            }
            finally
            {
                // unset again, so later tests' ANDROID_STANDIN_KEYBOARD_TEXT is read
                typeof(Device).GetField("keyboardTextSet", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            }

            Tap(ButtonUnder("Developer name"));
            Assert.True(metadata.TryGetMetadataValue("DeveloperName", out string developer) && developer == "Ada Lovelace");
            app.OnGameThread(() => app.Screens.TransitionBack());

            Tap(ButtonUnder("Game Icon"));
            Tap(ButtonWith("Use as Icon"));
            Assert.True(File.Exists(Path.Combine(settings.existingGame.PathToGame, "Icon.png")));
            Assert.NotNull(settings.existingGame.GameIconTexture);

            app.OnGameThread(() => app.Screens.TransitionBack());
            LeaveEditor(screensBefore);

            // Make games: the game's tile shows the icon square.
            var opening = (OpeningScreenModel)app.ShownAtStart.OfType<OpeningScreen>().Single().DataContext;
            app.OnGameThread(() => opening.CreateGame(new Button(app.Engine), null));
            var icon = ShownTree().OfType<ImagePanel>().Single(i => i.DataContext is ExistingGameModel g && g.PathToGame == settings.existingGame.PathToGame);
            app.OnGameThread(() => ((ExistingGamePickerModel)app.Shown().OfType<ExistingGamePickerScreen>().Last().DataContext).ExitButton_ButtonClicked(new Button(app.Engine), null));
            Assert.Equal(icon.ActualHeight, icon.ActualWidth, 3);
        }

        /// <summary>
        /// A downloaded game opened under Play games and renamed keeps its place in Downloads,
        /// and the loaded game points at the renamed folder.
        /// </summary>
        [Fact]
        public void RenameDownloadedGame()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            var editor = OpenGame();
            string folder = editor.LoadedGameEngine.GetSystem<IFilePathSystem>().GameDirectory();
            LeaveEditor(screensBefore);
            string downloads = Path.Combine(Path.GetDirectoryName(folder), "Downloads");
            string downloaded = Path.Combine(downloads, "Fetched " + Path.GetFileName(folder));
            Directory.CreateDirectory(downloads);
            Directory.Move(folder, downloaded);
            editor = OpenGame(downloaded, true);
            OpenSettings();

            try
            {
                Device.KeyboardText = "Renamed Download";
                Tap(ButtonUnder("Game name"));
                WaitFor(() => !Directory.Exists(downloaded));
                app.OnGameThread(() => { });
            }
            finally
            {
                typeof(Device).GetField("keyboardTextSet", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            }

            Assert.True(Directory.Exists(Path.Combine(downloads, "Renamed Download")));
            Assert.Equal(Path.Combine(downloads, "Renamed Download"), editor.LoadedGameEngine.GetSystem<IFilePathSystem>().GameDirectory());
            app.OnGameThread(() => app.Screens.TransitionBack());
            LeaveEditor(screensBefore);
        }

        /// <summary>
        /// Export Game zips the game to Exports/&lt;name&gt;.pgd and copies it where the save picker
        /// points ("Export success!"), or reads "Export Failed" when the picker is cancelled; Share
        /// Game, confirmed, writes &lt;game&gt;.PGD beside the folder and sends it to the share sheet.
        /// </summary>
        [Fact]
        public void ExportAndShareGame()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            var editor = OpenGame();
            string folder = editor.LoadedGameEngine.GetSystem<IFilePathSystem>().GameDirectory();
            string name = Path.GetFileName(folder);
            var settings = OpenSettings();
            string picked = Path.Combine(Device.RootFolder, "picked.pgd");

            try
            {
                Device.PickerFile = picked;
                Tap(ButtonWith("Export Game"));
                WaitFor(() => settings.ExportPath == "Export success!");
                Device.PickerFile = null;
                Tap(ButtonWith("Export Game"));
                WaitFor(() => settings.ExportPath == "Export Failed");
            }
            finally
            {
                Device.PickerFile = null;
            }
            string staged = Path.Combine(Path.GetDirectoryName(folder), "Exports", name + ".pgd");
            Assert.Equal(File.ReadAllBytes(staged), File.ReadAllBytes(picked));
            using (var zip = ZipFile.OpenRead(picked))
            {
                Assert.Contains(zip.Entries, e => e.FullName.EndsWith("AssetCache.asmnf"));
            }

            int sent = Intents().Length;
            Tap(ButtonWith("Share Game!"));
            var confirm = app.Shown().OfType<ConfirmPurchaseAction>().Single();
            app.OnGameThread(() => ((ConfirmPurchaseActionVM)confirm.DataContext).ConfirmPurchaseClicked(new Button(app.Engine), null));
            Assert.True(File.Exists(folder + ".PGD"));
            Assert.Contains(Intents().Skip(sent), line => line.Contains("SEND_MULTIPLE") && line.Contains(Uri.EscapeDataString(name + ".PGD")));

            app.OnGameThread(() => app.Screens.TransitionBack());
            LeaveEditor(screensBefore);
        }

        /// <summary>
        /// A game whose manifest is broken fails to load and shows GameLoadFailedScreen: "Send an
        /// Email" zips it to &lt;name&gt;_crashed.PGD and sends the e-mail intent; "Restore from
        /// Backup" puts the backup made when it was created back, and the game opens again. The backup
        /// lies in the device's own files folder.
        /// </summary>
        [Fact]
        public void RecoverBrokenSave()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            string folder = OpenGame().LoadedGameEngine.GetSystem<IFilePathSystem>().GameDirectory();
            LeaveEditor(screensBefore);
            Assert.NotEmpty(Directory.GetFiles(Device.FilesFolder, Path.GetFileName(folder) + ".*.BAK", SearchOption.AllDirectories));
            File.WriteAllBytes(Path.Combine(folder, "AssetCache.asmnf"), new byte[] { 1, 2, 3 });

            OpenGame(folder);
            Assert.Single(app.Shown().OfType<GameLoadFailedScreen>());
            int sent = Intents().Length;
            Tap(ButtonWith("Send an Email"));
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(folder), Path.GetFileName(folder) + "_crashed.PGD")));
            Assert.Contains(Intents().Skip(sent), line => line.Contains("SEND_MULTIPLE") && line.Contains("_crashed.PGD"));

            Tap(ButtonWith("Restore from Backup"));
            Assert.Empty(app.Shown().OfType<GameLoadFailedScreen>());
            Assert.Equal(screensBefore, app.Screens.AllScreens.Count);

            var editor = OpenGame(folder);
            Assert.NotNull(editor.CurrentScene);
            LeaveEditor(screensBefore);
        }

        /// <summary>
        /// An exception in the editor's update, then one in its draw, returns to the opening screen
        /// with GameCrashedWhilePlayingScreen; "Email Game" zips the game to &lt;game&gt;_zipped.PGD and
        /// sends the e-mail intent with the exception text.
        /// </summary>
        [Fact]
        public void CrashInEditorIsReported()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            var editor = OpenGame();
            string folder = editor.LoadedGameEngine.GetSystem<IFilePathSystem>().GameDirectory();
            Crash(editor, () => editor.LoadedGameEngine.GetSystem<IThreadingSyncSystem>().RegisterThreadedAction(
                new ThreadedActionSimpleAction(() => throw new InvalidOperationException("the editor broke"))));
            Assert.Equal(screensBefore + 1, app.Screens.AllScreens.Count);

            int sent = Intents().Length;
            Tap(ButtonWith("Email Game"));
            Assert.True(File.Exists(folder + "_zipped.PGD"));
            string mail = string.Join("\n", Intents().Skip(sent));
            Assert.Contains("SEND_MULTIPLE", mail);
            Assert.Contains("the editor broke", mail);
            app.OnGameThread(() => app.Screens.TransitionBack(null, null, true));
            Assert.Equal(screensBefore, app.Screens.AllScreens.Count);

            // a render pass of the game that throws, while the editor draws it
            editor = OpenGame(folder);
            Crash(editor, () => editor.LoadedGameEngine.GetSystem<IServiceManagerSystem>().RegisterService<BrokenRender>(new BrokenRender(editor.LoadedGameEngine)));
            var drawCrash = (PocketGameDeveloper.src.UI.GameCrashedInfo)App.Field<TransitionIntent>(editor, "sourceIntent").ResultValue;
            Assert.Equal(PocketGameDeveloper.src.UI.GameCrashedInfo.CrashableGameState.Editor_Draw, drawCrash.StateGameWasIn);
            Assert.Equal(screensBefore + 1, app.Screens.AllScreens.Count);
            app.OnGameThread(() => app.Screens.TransitionBack(null, null, true));
            Assert.Equal(screensBefore, app.Screens.AllScreens.Count);
        }

        private class BrokenRender : BaseService
        {
            public BrokenRender(ISystemProvider game) : base("broken", ServiceManager.RENDER_LOOP_START + 1000, game) { }

            public override void Service(CaldaTra.Engine.EngineInstance engine, GameTime time) => throw new InvalidOperationException("the draw broke");
        }

        /// <summary>Breaks the open editor's game and waits for the crash screen over the opening screen.</summary>
        private void Crash(LevelEditorVM editor, Action breakGame)
        {
            var editorScreen = app.Shown().OfType<GameEditorScreen>().Last();
            app.OnGameThread(breakGame);
            WaitFor(() => !app.Shown().Contains(editorScreen));
            if (!app.Shown().OfType<GameCrashedWhilePlayingScreen>().Any())
            {
                // Screens left open in this shared run (a first start's unanswered privacy popup,
                // pickers) sit between the opening screen and the editor, and the return reaches
                // the one on top; in the app the opening screen is right below the editor.
                var opening = (OpeningScreenModel)app.ShownAtStart.OfType<OpeningScreen>().Single().DataContext;
                app.OnGameThread(() => opening.TransitionReturnedWithIntentResult(App.Field<TransitionIntent>(editor, "sourceIntent")));
            }
            WaitFor(() => app.Shown().OfType<GameCrashedWhilePlayingScreen>().Any());
        }
    }
}
