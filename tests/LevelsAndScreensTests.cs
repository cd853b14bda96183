using System.Reflection;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Complex;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Cameras;
using CaldaTra.Graphics;
using CaldaTra.TEMP_POCKET_STUFF;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using PocketGameDeveloper.src.UI.Screens.GameEditor;
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.UI.Screens.LevelEditor.CameraEditor;
using PocketGameDeveloper.src.UI.Screens.LevelEditor.UIEditor;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;
using PocketGameDeveloper.src.UI.Screens.PlayScreen;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    /// <summary>
    /// The level editor's jobs on a game made from a template: levels and UI screens, a UI screen's
    /// design, the level's look, camera and music, save and leave. Each test leaves the editor.
    /// </summary>
    [Collection("Device")]
    public class LevelsAndScreensTests
    {
        private readonly App app;
        private List<UIControl> shownAtStart;

        public LevelsAndScreensTests(App app)
        {
            this.app = app;
        }

        private static IEnumerable<UIControl> All(IEnumerable<UIControl> controls)
        {
            return controls.Where(c => c != null).SelectMany(c => new[] { c }.Concat(All(c.Children)));
        }

        /// <summary>The last shown control of the type (and type name, for the app's internal screens), once it shows.</summary>
        private T Shown<T>(string typeName = null)
        {
            for (int i = 0; i < 100 && !All(app.Shown()).OfType<T>().Any(c => typeName == null || c.GetType().Name == typeName); i++)
            {
                Thread.Sleep(300);
            }
            return All(app.Shown()).OfType<T>().Last(c => typeName == null || c.GetType().Name == typeName);
        }

        /// <summary>The arguments of a tap, on the game thread, on input no control has taken yet.</summary>
        private ScreenLocationClickedArgs Tap()
        {
            app.Engine.Input.Handled = false;
            return new ScreenLocationClickedArgs(app.Engine.Input, Vector2.Zero, Vector2.Zero);
        }

        /// <summary>Taps the button: its ButtonClicked handlers run as on a real tap.</summary>
        private void Click(Button button)
        {
            app.OnGameThread(() => typeof(Button).GetMethod("HandleClickTriggered", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { Tap() }));
        }

        /// <summary>The buttons under the control whose click runs the named handler (Method or Type.Method).</summary>
        private List<Button> ButtonsWithHandler(UIControl under, string handler)
        {
            return All(new[] { under }).OfType<Button>().Where(b => App.Field<Delegate>(b, "ButtonClicked")?.GetInvocationList().Any(d => d.Method.Name == handler || d.Method.DeclaringType.Name + "." + d.Method.Name == handler) == true).ToList();
        }

        private Button ButtonWithHandler(UIControl under, string handler)
        {
            return ButtonsWithHandler(under, handler).Single();
        }

        private ScreenLocationPressedArgs Press()
        {
            app.Engine.Input.Handled = false;
            return new ScreenLocationPressedArgs(app.Engine.Input, 0, Vector2.Zero, Vector2.Zero, Vector2.Zero);
        }

        /// <summary>Waits for the progress popups to close.</summary>
        private void WaitForPopups()
        {
            for (int i = 0; i < 200 && app.Shown().Any(c => c is NotifyingRecursiveProgressBarPopup); i++)
            {
                Thread.Sleep(300);
            }
        }

        /// <summary>Make games: the game picker.</summary>
        private ExistingGamePickerModel MakeGames()
        {
            var opening = (OpeningScreenModel)app.ShownAtStart.OfType<OpeningScreen>().Single().DataContext;
            app.OnGameThread(() => app.Engine.GetSystem<IFileSystemAccessor>().RequestDirectoryPermissions(FileSystemLocationType.GlobalExternalDocuments));
            app.OnGameThread(() => opening.CreateGame(new Button(app.Engine), null));
            return (ExistingGamePickerModel)Shown<ExistingGamePickerScreen>().DataContext;
        }

        /// <summary>Make games, New Game, Platformer: the level editor on the new game.</summary>
        private LevelEditorVM NewGame()
        {
            shownAtStart = app.Shown();
            var games = MakeGames();
            app.OnGameThread(() => games.GamesInDirectory.OfType<GamePickerOwnedGameContextModel>().Single().NewGameButton_ButtonClicked(new Button(app.Engine), null));
            var templates = (GameTemplatePickerModel)Shown<GameTemplatePickerScreen>().DataContext;
            app.OnGameThread(() =>
            {
                templates.AllGameTemplates.Single(t => t.TemplateName == "Platformer").HandleGameTemplateSelected(null, null);
                templates.HandleSelectionConfirmed(null, null);
            });
            WaitForPopups();
            return ((GameEditorModel)Shown<GameEditorScreen>().DataContext).LevelEditorModel;
        }

        /// <summary>Make games, the game's tile tapped twice: the level editor on the game read back from its folder.</summary>
        private LevelEditorVM OpenGame(string folder)
        {
            var game = MakeGames().GamesInDirectory.OfType<ExistingGameModel>().Single(g => Path.GetFileName(g.PathToGame.TrimEnd('/')) == Path.GetFileName(folder));
            app.OnGameThread(() => game.HandleClick(ButtonFor(game), Press()));
            app.OnGameThread(() => game.HandleClick(ButtonFor(game), Press()));
            WaitForPopups();
            return ((GameEditorModel)Shown<GameEditorScreen>().DataContext).LevelEditorModel;
        }

        /// <summary>The navigation bar's button with the given handler index (back, levels, background, music, gears, play).</summary>
        private (EditorNavigationVM, Button) NavButton(int index)
        {
            var bar = Shown<EditorNavigationBar>();
            return ((EditorNavigationVM)bar.DataContext, (Button)bar.Children[0].Children[index]);
        }

        /// <summary>The navigation bar's back, "save and quit?" Yes.</summary>
        private void Back()
        {
            var (nav, back) = NavButton(0);
            app.OnGameThread(() => nav.BackButton_ButtonClicked(back, Tap()));
            var confirm = (ConfirmActionVM)Shown<ConfirmActionScreen>().DataContext;
            Assert.Equal("Are you sure you want to save and quit?", confirm.Question);
            app.OnGameThread(() => confirm.ConfirmDelete_ButtonClicked(null, null));
        }

        /// <summary>Back from the level editor: the opening screen is shown again.</summary>
        private void SaveAndLeave()
        {
            Back();
            for (int i = 0; i < 100 && !app.Shown().SequenceEqual(shownAtStart); i++)
            {
                Thread.Sleep(300);
            }
            Assert.Equal(shownAtStart, app.Shown());
        }

        private ScenePickerModel OpenScenePicker()
        {
            var (nav, levels) = NavButton(1);
            app.OnGameThread(() => nav.SceneSelectButton_ButtonClicked(levels, Tap()));
            return (ScenePickerModel)Shown<ScenePickerScreen>().DataContext;
        }

        private Button ButtonFor(object item)
        {
            return All(app.Shown()).OfType<Button>().Single(b => b.DataContext == item);
        }

        /// <summary>The current level's context menu in the scene picker, Edit UI: the UI editor over the level.</summary>
        private UIEditorModel EditUI(ScenePickerModel picker)
        {
            var level = picker.Scenes.Single(s => s.SceneMetaData.SceneId == picker.currentSceneID);
            app.OnGameThread(() => level.RootButton_ButtonPressed(ButtonFor(level), Press()));
            Click(ButtonWithHandler(Shown<ScenePickerScreen>(), "EditUIForScene"));
            WaitForPopups();
            return (UIEditorModel)Shown<UIControl>("UIEditorScreen").DataContext;
        }

        /// <summary>Add UI's first button: a Button on the edited screen, selected.</summary>
        private UIEditorComponentViewModel AddButton(UIEditorModel uiEditor)
        {
            Click(ButtonsWithHandler(Shown<UIControl>("UIComponentButtonPanel"), "AddControl")[0]);
            Assert.Equal("Button", uiEditor.SelectedControl.ControlName);
            return uiEditor.SelectedControl;
        }

        /// <summary>
        /// Scene select: New Level of the game's type, New UI Level and New UI Screen add levels and a
        /// screen saved in the game; a level renamed and set as default is the game's StartingScene;
        /// deleting the default level is refused with a popup, deleting another removes its file;
        /// Choose Level switches the editor to the picked level.
        /// </summary>
        [Fact]
        public void ManageLevelsAndScreens()
        {
            LevelEditorVM editor = NewGame();
            var engine = editor.LoadedGameEngine;
            var cache = engine.GetSystem<IAssetCacheSystem>();
            ulong first = editor.CurrentScene.Ref.SerializedAssetId;

            var picker = OpenScenePicker();
            Assert.Equal(first, picker.currentSceneID);
            Assert.Single(picker.Scenes);
            int screens = picker.UIScreens.Count;
            app.OnGameThread(() =>
            {
                picker.addScene(picker.LoadedGame.GameTemplateType);
                picker.addScene("UIScreenType");
                picker.AddScreen();
            });
            Assert.Equal(3, picker.Scenes.Count);
            Assert.Contains(picker.Scenes, s => s.SceneMetaData.SceneType == "UIScreenType");
            Assert.Equal(screens + 1, picker.UIScreens.Count);
            Assert.NotNull(cache.FileLocationOfAsset(picker.UIScreens.Last().SceneMetaData.SceneId));

            ScenePickerSceneVM level = picker.Scenes.First(s => s.SceneMetaData.SceneId != first && s.SceneMetaData.SceneType != "UIScreenType");
            ScenePickerSceneVM uiLevel = picker.Scenes.First(s => s.SceneMetaData.SceneType == "UIScreenType");
            app.OnGameThread(() => level.RootButton_ButtonPressed(ButtonFor(level), Press()));
            Environment.SetEnvironmentVariable("ANDROID_STANDIN_KEYBOARD_TEXT", "Second level");
            app.OnGameThread(() => picker.startAsyncRenameProcess(null, Tap()));
            Environment.SetEnvironmentVariable("ANDROID_STANDIN_KEYBOARD_TEXT", null);
            app.OnGameThread(() => picker.setDefaultScene(null, Tap()));
            Assert.Equal("Second level", level.SceneFriendlyName);
            Assert.Same(level, picker.Scenes[0]);
            engine.GetSystem<IGameMetadataSystem>().TryGetMetadataValue("StartingScene", out string starting);
            Assert.Equal(level.SceneMetaData.SceneId.ToString(), starting);

            // New Level with "Keep type" off: the template picker gives the new level's type.
            var newLevelButton = All(app.Shown()).OfType<Button>().Single(b => b.Children.OfType<TextBlock>().Any(t => t.Text == "New Level"));
            app.OnGameThread(() =>
            {
                picker.UseDefaultType = false;
                typeof(ScenePickerScreen).GetMethod("AddNewSceneButton_ButtonClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(Shown<ScenePickerScreen>(), new object[] { newLevelButton, Tap() });
            });
            var templates = (GameTemplatePickerModel)Shown<GameTemplatePickerScreen>().DataContext;
            app.OnGameThread(() =>
            {
                templates.AllGameTemplates.Single(t => t.TemplateName == "Tower Defense").HandleGameTemplateSelected(null, null);
                templates.HandleSelectionConfirmed(null, null);
            });
            Assert.Contains(picker.Scenes, s => s.SceneMetaData.SceneType == "TowerDefenseGameType");
            // Adding rebuilds the list's entries, the default level first again.
            level = picker.Scenes.Single(s => s.SceneMetaData.SceneId == level.SceneMetaData.SceneId);
            Assert.Same(level, picker.Scenes[0]);
            uiLevel = picker.Scenes.Single(s => s.SceneMetaData.SceneId == uiLevel.SceneMetaData.SceneId);

            // Deleting the default level is refused with a popup; the UI level goes, from the game's assets too.
            void Delete(ScenePickerSceneVM scene) => app.OnGameThread(() =>
            {
                scene.RootButton_ButtonPressed(ButtonFor(scene), Press());
                picker.deleteScene(ButtonFor(scene), Tap());
            });
            Delete(level);
            Assert.Contains(All(app.Shown()).OfType<TextBlock>(), t => t.Text == "You can't delete the default level.");
            app.OnGameThread(() => app.Screens.TransitionBack(null, null));
            Delete(uiLevel);
            Assert.DoesNotContain(uiLevel, picker.Scenes);
            Assert.DoesNotContain(uiLevel.SceneMetaData.SceneId, cache.AllAssetIdsOfType<Scene>());

            // Choose Level: the editor switches to the picked level.
            app.OnGameThread(() =>
            {
                level.RootButton_ButtonPressed(ButtonFor(level), Press());
                picker.RootButton_ButtonClicked(ButtonFor(level), Tap());
            });
            WaitForPopups();
            Assert.Equal(level.SceneMetaData.SceneId, editor.CurrentScene.Ref.SerializedAssetId);
            SaveAndLeave();
        }
    
        /// <summary>
        /// In the scene picker, a level or screen tile left for another goes back to the style its
        /// tile is made with (3), keeping its background.
        /// </summary>
        [Fact]
        public void DeselectedTileKeepsItsStyle()
        {
            NewGame();
            var picker = OpenScenePicker();
            app.OnGameThread(() =>
            {
                picker.addScene(picker.LoadedGame.GameTemplateType);
                picker.AddScreen();
            });
            Button level = ButtonFor(picker.Scenes[0]), screen = ButtonFor(picker.UIScreens[0]);
            app.OnGameThread(() =>
            {
                picker.Scenes[0].RootButton_ButtonPressed(level, Press());
                picker.Scenes[1].RootButton_ButtonPressed(ButtonFor(picker.Scenes[1]), Press());
                picker.UIScreens[0].RootButton_ButtonPressed(screen, Press());
                picker.UIScreens.Last().RootButton_ButtonPressed(ButtonFor(picker.UIScreens.Last()), Press());
            });
            Assert.Equal(3, level.UIStyleVariant);
            Assert.Equal(3, screen.UIStyleVariant);
            app.OnGameThread(() => app.Screens.TransitionBack(null, null));
            SaveAndLeave();
        }

        /// <summary>
        /// A new UI screen chosen in the scene picker opens the UI editor on it; the component panel
        /// adds each kind of control; the button's action comes from the action picker and its
        /// "Transition To" level from the scene picker; back saves the screen, and the game reopened
        /// from disk holds it.
        /// </summary>
        [Fact]
        public void DesignUIScreen()
        {
            LevelEditorVM editor = NewGame();
            string folder = editor.LoadedGameEngine.GetSystem<IFilePathSystem>().GameDirectory();
            ulong level = editor.CurrentScene.Ref.SerializedAssetId;
            var picker = OpenScenePicker();
            app.OnGameThread(() => picker.AddScreen());
            var screen = picker.UIScreens.Last();
            app.OnGameThread(() => screen.RootButton_ButtonPressed(ButtonFor(screen), Press()));
            Click(ButtonWithHandler(Shown<ScenePickerScreen>(), "RootUIButton_ButtonClicked") );
            WaitForPopups();
            var uiEditor = (UIEditorModel)Shown<UIControl>("UIEditorScreen").DataContext;
            Assert.True(uiEditor.screenIsStandalone);

            foreach (Button add in ButtonsWithHandler(Shown<UIControl>("UIComponentButtonPanel"), "AddControl"))
            {
                Click(add);
            }
            Assert.Equal(new[] { "Button", "Text", "Image", "Box", "Game Input Button", "Joystick" }, uiEditor.InGameEditableControls.Select(c => c.ControlName));

            var button = uiEditor.InGameEditableControls[0];
            app.OnGameThread(() => button.selectMe(null, null));
            Assert.Same(button, uiEditor.SelectedControl);
            var properties = Shown<UIControl>("UIEditorPropertiesPanel");
            Click(ButtonWithHandler(All(new[] { properties }).OfType<ButtonActionTypeEditorPanel>().Single(), "ChangeButton_ButtonClicked"));
            Click(All(new[] { Shown<ButtonActionPickerScreen>() }).OfType<Button>().Single(b => "Open UI Screen".Equals(b.DataContext)));
            Assert.Equal("Open UI Screen", button.ButtonAction);
            Click(ButtonWithHandler(All(new[] { properties }).OfType<UlongPropertyEditorPanel>().Single(), "ChangeButton_ButtonClicked"));
            var targets = (ScenePickerModel)Shown<ScenePickerScreen>().DataContext;
            app.OnGameThread(() => targets.Scenes.Single().RootButton_ButtonPressed(ButtonFor(targets.Scenes.Single()), Press()));
            Click(ButtonWithHandler(Shown<ScenePickerScreen>(), "RootButton_ButtonClicked"));
            Assert.Equal(level, button.UlongPropertyOnModel);
            Assert.Equal(level, button.InGameUIControl.GetProperty<ulong>("PocketUIButton_ScreenToGoTo").Value);

            // Back saves the screen and returns to the level editor.
            Back();
            for (int i = 0; i < 100 && All(app.Shown()).Any(c => c.GetType().Name == "UIEditorScreen"); i++)
            {
                Thread.Sleep(300);
            }
            Assert.IsType<GameEditorScreen>(app.Shown().Last());
            SaveAndLeave();

            editor = OpenGame(folder);
            var saved = editor.LoadedGameEngine.GetSystem<IAssetCacheSystem>().LoadObject<UIScreen>(screen.SceneMetaData.SceneId).Ref.Children[0].Children;
            Assert.Equal(6, saved.Count);
            Assert.Equal("Open UI Screen", saved[0].GetProperty<string>("PocketUIButton_ButtonAction").Value);
            Assert.Equal(level, saved[0].GetProperty<ulong>("PocketUIButton_ScreenToGoTo").Value);
            SaveAndLeave();
        }

        /// <summary>
        /// Edit UI on a level opens the UI editor on the screen the level shows; the properties
        /// panel's width spinner widens a new Button and its Is Visible box hides it, a Game Input
        /// Button's Shape row reads its style, and the panel's stack holds the rows down to
        /// "On Click:" for its scroller; back saves the screen and returns to the level editor, and
        /// the game reopened holds the wider, hidden button.
        /// </summary>
        [Fact]
        public void EditLevelUI()
        {
            LevelEditorVM editor = NewGame();
            string folder = editor.LoadedGameEngine.GetSystem<IFilePathSystem>().GameDirectory();
            editor.LoadedGameEngine.GetSystem<IGameMetadataSystem>().TryGetMetadataUlong("UIScreenID", out ulong overlay);
            var uiEditor = EditUI(OpenScenePicker());
            Assert.False(uiEditor.screenIsStandalone);
            Assert.Equal(overlay, App.Field<ObjectHandle<UIScreen>>(uiEditor, "editedScreen").SerializedReferenceId);

            var button = AddButton(uiEditor);
            var properties = Shown<UIControl>("UIEditorPropertiesPanel");
            var width = All(new[] { properties }).OfType<FloatPropertyEditorPanel>().Single(p => p.DataBindings.Any(b => b.SourceValuePath == "WidthPosition"));
            Click(ButtonWithHandler(width, "UpButton_ButtonClicked"));
            Assert.Equal(0.21f, button.WidthPosition, 3);
            Assert.Equal(0.21f, button.InGameUIControl.Width, 3);
            var visible = All(new[] { properties }).OfType<BoolPropertyEditorPanel>().Single(p => p.DataBindings.Any(b => b.SourceValuePath == "IsVisbleProperty"));
            Click(ButtonWithHandler(visible, "ChangeButton_ButtonClicked"));
            Assert.False(button.InGameUIControl.IsVisible);
            var inputButton = uiEditor.InGameEditableControls.First(c => c.ControlName == "Game Input Button");
            app.OnGameThread(() => inputButton.selectMe(null, null));
            Assert.Equal("Rounded", All(new[] { properties }).OfType<UIStyleVariantOptionsPanel>().Single().ActionValue);

            var scroll = All(new[] { properties }).OfType<ScrollPanel>().Single();
            var stack = App.Field<StackPanel>(properties, "propertyStack");
            var onClick = All(new[] { properties }).OfType<ButtonActionTypeEditorPanel>().Single();
            Assert.True(stack.ActualHeight > scroll.ActualHeight);
            Assert.True(onClick.ActualY + onClick.ActualHeight <= stack.ActualY + stack.ActualHeight);
            var joystick = uiEditor.InGameEditableControls.First(c => c.ControlName == "Joystick");
            app.OnGameThread(() => joystick.selectMe(null, null));
            var background = All(new[] { properties }).OfType<SpriteAnimationPropertyEditorPanel>().Single(p => p.DataBindings.Any(b => b.SourceValuePath == "BackJoyStickPropertyValue"));
            app.OnGameThread(() =>
            {
                var factories = editor.LoadedGameEngine.GetSystem<IAssetFactorySystem>();
                var texture = factories.AssetFactory<TextureFactory>().CreateTexture(8, 8, new TextureSamplerKey(), Color.Red);
                var stick = new SpriteAnimation("Stick", editor.LoadedGameEngine);
                stick.AddFrame(new SpriteAnimationFrame(factories.AssetFactory<SpriteAtlasFactory>().CreateSprite(texture, new Vector2(4, 4), new Rectangle(0, 0, 8, 8)).Ref.SpriteImages[0], .25f, editor.LoadedGameEngine));
                joystick.setBackStickImageProperty(editor.LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(stick));
            });
            Assert.Equal(joystick.BackJoyStickPropertyValue.SerializedReferenceId, background.SpriteAnimationToPlay?.SerializedReferenceId);

            Back();
            for (int i = 0; i < 100 && All(app.Shown()).Any(c => c.GetType().Name == "UIEditorScreen"); i++)
            {
                Thread.Sleep(300);
            }
            Assert.IsType<GameEditorScreen>(app.Shown().Last());
            SaveAndLeave();

            editor = OpenGame(folder);
            var saved = editor.LoadedGameEngine.GetSystem<IAssetCacheSystem>().LoadObject<UIScreen>(overlay).Ref.Children[0].Children.Last();
            Assert.Equal(0.21f, saved.Width, 3);
            Assert.False(saved.IsVisible);
            SaveAndLeave();
        }

        /// <summary>
        /// The UI editor shows its screen on the overlay's screen manager, which its preview draws,
        /// also after No to "save and quit?"; back takes it off, so the level editor draws none.
        /// </summary>
        [Fact]
        public void UIEditorPreviewShowsTheScreen()
        {
            LevelEditorVM editor = NewGame();
            var uiEditor = EditUI(OpenScenePicker());
            var overlay = editor.LoadedGameEngine.GetSystem<IEngineSystem>().Engine.FindComponent<CGameOverlayStateManager>().Ref.ManagedScreenManager.Ref.AllScreens;
            ulong screen = App.Field<ObjectHandle<UIScreen>>(uiEditor, "editedScreen").SerializedReferenceId;
            Assert.Equal(screen, overlay.Single().SerializedReferenceId);
            // The level's picture covers the holder of the tappable controls, so each is drawn where it is tapped.
            var preview = All(app.Shown()).OfType<ImagePanel>().Single(i => i.Image?.SerializedReferenceId == editor.RenderTargetTexture.SerializedReferenceId && i.Parent.BaseRef.GetType().Name == "UIEditorScreen");
            var corners = new VertexPositionColorTexture[4];
            app.OnGameThread(() => App.Field<DrawCommandIndexedPrimitives>(preview, "imageDraw").SetupVertexBuffer.GetData(corners));
            Assert.Equal(0f, corners[0].Position.X, 3);
            Assert.Equal(preview.Children.Single().ActualWidth, corners[2].Position.X, 3);

            var (nav, back) = NavButton(0);
            app.OnGameThread(() => nav.BackButton_ButtonClicked(back, Tap()));
            var confirm = (ConfirmActionVM)Shown<ConfirmActionScreen>().DataContext;
            app.OnGameThread(() => confirm.DontDeleteButton_ButtonClicked(null, null));
            Assert.Equal(screen, overlay.Single().SerializedReferenceId);

            Back();
            for (int i = 0; i < 100 && All(app.Shown()).Any(c => c.GetType().Name == "UIEditorScreen"); i++)
            {
                Thread.Sleep(300);
            }
            Assert.Empty(overlay);
            SaveAndLeave();
        }

        /// <summary>
        /// Choose Level in the UI editor's scene picker saves the edited screen and leaves the UI
        /// editor; the level editor shows the picked level, and back leaves it.
        /// </summary>
        [Fact]
        public void ChooseLevelFromUIEditor()
        {
            LevelEditorVM editor = NewGame();
            string folder = editor.LoadedGameEngine.GetSystem<IFilePathSystem>().GameDirectory();
            var picker = OpenScenePicker();
            app.OnGameThread(() => picker.addScene(picker.LoadedGame.GameTemplateType));
            var uiEditor = EditUI(picker);
            var screen = App.Field<ObjectHandle<UIScreen>>(uiEditor, "editedScreen");
            AddButton(uiEditor);
            int controls = screen.Ref.Children[0].Children.Count;
            ulong screenId = screen.SerializedReferenceId;

            var targets = OpenScenePicker();
            var level = targets.Scenes.Single(s => s.SceneMetaData.SceneId != targets.currentSceneID);
            app.OnGameThread(() =>
            {
                level.RootButton_ButtonPressed(ButtonFor(level), Press());
                targets.RootButton_ButtonClicked(ButtonFor(level), Tap());
            });
            WaitForPopups();
            Assert.DoesNotContain(All(app.Shown()), c => c.GetType().Name == "UIEditorScreen");
            Assert.IsType<GameEditorScreen>(app.Shown().Last());
            Assert.Equal(level.SceneMetaData.SceneId, editor.CurrentScene.Ref.SerializedAssetId);
            SaveAndLeave();

            editor = OpenGame(folder);
            Assert.Equal(controls, editor.LoadedGameEngine.GetSystem<IAssetCacheSystem>().LoadObject<UIScreen>(screenId).Ref.Children[0].Children.Count);
            SaveAndLeave();
        }

        /// <summary>
        /// Play in the UI editor plays the level; back from play shows one UI editor again, on the
        /// reloaded level, and its back returns to the level editor.
        /// </summary>
        [Fact]
        public void PlayFromUIEditor()
        {
            NewGame();
            AddButton(EditUI(OpenScenePicker()));
            var (nav, play) = NavButton(5);
            app.OnGameThread(() => nav.PlayButton_ButtonClicked(play, Tap()));
            WaitForPopups();
            var playing = Shown<PlayGameScreen>();
            app.OnGameThread(() => typeof(PlayGameScreen).GetMethod("BackButton_ButtonClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(playing, new object[] { null, null }));
            WaitForPopups();
            Shown<UIControl>("UIEditorScreen");
            Thread.Sleep(1000);
            Assert.Single(All(app.Shown()), c => c.GetType().Name == "UIEditorScreen");

            Back();
            for (int i = 0; i < 100 && All(app.Shown()).Any(c => c.GetType().Name == "UIEditorScreen"); i++)
            {
                Thread.Sleep(300);
            }
            Assert.IsType<GameEditorScreen>(app.Shown().Last());
            SaveAndLeave();
        }
    
        /// <summary>
        /// Background: the tabbed editor's colour tab gives the level its background colour on the
        /// check button; its camera tab sets the level camera's zoom, player following and Y
        /// distance; its music panel edits the game's level music property.
        /// </summary>
        [Fact]
        public void SetBackgroundCameraAndMusic()
        {
            LevelEditorVM editor = NewGame();
            var engine = editor.LoadedGameEngine.GetSystem<IEngineSystem>().Engine;
            var (nav, background) = NavButton(2);
            app.OnGameThread(() => nav.BackgroundButton_ButtonClicked(background, Tap()));
            var tabs = Shown<UIControl>("LevelEditorTabbedEditorsScreen");

            var camera = (CameraEditorModel)Shown<UIControl>("CameraEditorScreen").DataContext;
            var following = engine.FindComponent<C2DFollowingCamera>().Ref;
            app.OnGameThread(() =>
            {
                camera.CameraZoomProperty = 2f;
                camera.EnableCameraFollowing = !following.EnableCameraFollowing;
                camera.CamearaYProperty = 3f;
            });
            Assert.Equal(2f, following.EntityHandle.Ref.GetComponent<Camera2D>().Ref.zoomLevelProperty.Value);
            Assert.Equal(camera.EnableCameraFollowing, following.EnableCameraFollowing);
            Assert.Equal(3f, following.YDif.Y);

            var music = (GenericAudioPropertyEditorModel)Shown<ComposedMusicPropEditorPanel>().DataContext;
            Assert.Same(engine.FindComponent<CGameOverlayStateManager>().Ref.BackgroundAudioProperty.Value, music.ScriptedAudioToPlay);

            Button red = All(new[] { tabs }).OfType<Button>().First(b => b.DataContext is Color c && c != editor.CurrentScene.Ref.BackgroundColor);
            Click(red);
            Click(ButtonWithHandler(tabs, "LevelEditorTabbedEditorsScreen.CheckButton_ButtonClicked"));
            Assert.Equal((Color)red.DataContext, editor.CurrentScene.Ref.BackgroundColor);
            Assert.IsType<GameEditorScreen>(app.Shown().Last());
            SaveAndLeave();
        }

        /// <summary>
        /// Back asks "save and quit?": No keeps the editor open; Yes saves the level and the opening
        /// screen returns; the game opened again holds the change.
        /// </summary>
        [Fact]
        public void SaveAndLeaveTheEditor()
        {
            LevelEditorVM editor = NewGame();
            string folder = editor.LoadedGameEngine.GetSystem<IFilePathSystem>().GameDirectory();
            app.OnGameThread(() => editor.SetSceneBackgroundColor(Color.Orange));
            Assert.True(editor.sceneDirty);

            var (nav, back) = NavButton(0);
            app.OnGameThread(() => nav.BackButton_ButtonClicked(back, Tap()));
            var confirm = (ConfirmActionVM)Shown<ConfirmActionScreen>().DataContext;
            app.OnGameThread(() => confirm.DontDeleteButton_ButtonClicked(null, null));
            Assert.IsType<GameEditorScreen>(app.Shown().Last());

            SaveAndLeave();
            Assert.Equal(Color.Orange, OpenGame(folder).CurrentScene.Ref.BackgroundColor);
            SaveAndLeave();
        }
    }
}
