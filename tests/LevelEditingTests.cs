using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Complex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PocketGameDeveloper.src.GameObjects;
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using PocketGameDeveloper.src.UI.Screens.GameEditor;
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.LevelPlacementHelpers;
using PocketGameDeveloper.src.UI.Screens.LevelEditor.LevelEditorTools;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.Modules.ContextMenuModule;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.ObjectCreationFlowScreens;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Entities;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    /// <summary>
    /// The level editor's jobs in an Endless Runner game made from its template. Each test leaves
    /// the editor.
    /// </summary>
    [Collection("Device")]
    public class LevelEditingTests
    {
        private readonly App app;

        public LevelEditingTests(App app)
        {
            this.app = app;
        }

        /// <summary>Make games, New Game, the template confirmed: the level editor.</summary>
        private LevelEditorVM CreateGame(string templateName)
        {
            var engine = app.Engine;
            var opening = (OpeningScreenModel)app.ShownAtStart.OfType<OpeningScreen>().Single().DataContext;
            app.OnGameThread(() => engine.GetSystem<IFileSystemAccessor>().RequestDirectoryPermissions(FileSystemLocationType.GlobalExternalDocuments));
            app.OnGameThread(() => opening.CreateGame(new Button(engine), null));
            var picker = (ExistingGamePickerModel)app.Shown().OfType<ExistingGamePickerScreen>().Last().DataContext;
            var owned = picker.GamesInDirectory.OfType<GamePickerOwnedGameContextModel>().Single();
            app.OnGameThread(() => owned.NewGameButton_ButtonClicked(new Button(engine), null));
            var templates = (GameTemplatePickerModel)app.Shown().OfType<GameTemplatePickerScreen>().Single().DataContext;
            app.OnGameThread(() =>
            {
                templates.AllGameTemplates.Single(t => t.TemplateName == templateName).HandleGameTemplateSelected(null, null);
                templates.HandleSelectionConfirmed(null, null);
            });
            WaitForPopups();
            return ((GameEditorModel)app.Shown().OfType<GameEditorScreen>().Last().DataContext).LevelEditorModel;
        }

        private void WaitForPopups()
        {
            for (int i = 0; i < 200 && app.Shown().Any(c => c is NotifyingRecursiveProgressBarPopup); i++)
            {
                Thread.Sleep(300);
            }
        }

        /// <summary>The editor's back button, "save and quit" confirmed.</summary>
        private void LeaveEditor(int screensBefore)
        {
            var editorScreen = app.Shown().OfType<GameEditorScreen>().Last();
            var editor = ((GameEditorModel)editorScreen.DataContext).LevelEditorModel;
            app.OnGameThread(() => editor.UIResponse_BackClicked(editorScreen, null));
            var confirm = app.Shown().Select(c => c.DataContext).OfType<ConfirmActionVM>().Single();
            app.OnGameThread(() => confirm.ConfirmDelete_ButtonClicked(null, null));
            for (int i = 0; i < 100 && app.Screens.AllScreens.Count != screensBefore; i++)
            {
                Thread.Sleep(300);
            }
            Assert.Equal(screensBefore, app.Screens.AllScreens.Count);
        }

        private static IEnumerable<UIControl> Descendants(UIControl control)
        {
            return control.Children.Where(c => c != null).SelectMany(c => Descendants(c).Prepend(c));
        }

        private ScreenLocationClickedArgs Tap()
        {
            app.Engine.GetSystem<IInputSystem>().Handled = false;
            return new ScreenLocationClickedArgs(app.Engine.GetSystem<IInputSystem>(), Vector2.Zero, Vector2.Zero);
        }

        /// <summary>The object overview's back arrow: the prefab is re-saved and the editor returns.</summary>
        private void LeaveOverview(ObjectOverviewModel overview)
        {
            var arrow = new Button(app.Engine);
            arrow.AddChild(new SpriteImagePanel(app.Engine));
            app.OnGameThread(() => overview.BackArrowButton_ButtonClicked(arrow, Tap()));
        }

        /// <summary>"+" on the level editor, then "Create!" on the starter pack the screen selected.</summary>
        private NewObjectSelectModel AddObject(LevelEditorVM editor, Action<NewObjectSelectModel> first = null)
        {
            var editorScreen = app.Shown().OfType<GameEditorScreen>().Last();
            var newTexture = app.Engine.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("lvlTool_newButton");
            Button plus = Descendants(editorScreen).OfType<Button>().Single(b => b.Children.Count > 0 && b.Children[0] is SpriteImagePanel p && p.SpriteImage?.Ref == newTexture.Ref);
            app.OnGameThread(() => editor.NewButton_ButtonClicked(plus, Tap()));
            var select = (NewObjectSelectModel)app.Shown().OfType<NewObjectSelectScreen>().Single().DataContext;
            first?.Invoke(select);
            app.OnGameThread(() => select.UseObjectButton_ButtonClicked(new Button(app.Engine), Tap()));
            return select;
        }

        /// <summary>
        /// "+" lists the starter packs of the game's type by group, the players group holding the
        /// Running Player; "Create!" saves it into the game as a new Prefab_N, lists it and selects it,
        /// filed under its pack's group.
        /// </summary>
        [Fact]
        public void AddObjectFromStarterPack()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            LevelEditorVM editor = CreateGame("Endless Runner");
            string prefabs = Path.Combine(editor.LoadedGameEngine.GetSystem<IFilePathSystem>().GameDirectory(), "Prefabs");
            var filesBefore = Directory.GetFiles(prefabs);
            int objectsBefore = editor.AvailableEntities.Count;

            // the screen's "Increase Max" only offers 5 more objects for 10 coins; declined, the screen stays
            string offer = null;
            NewObjectSelectModel select = AddObject(editor, model =>
            {
                var bindings = typeof(CaldaTra.Engine.Referencing.BaseObject).GetProperty("EventDataBindings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                Button increase = Descendants(app.Shown().OfType<NewObjectSelectScreen>().Single()).OfType<Button>().Single(b => ((List<CaldaTra.Engine.Binding.SimpleEventBinding>)bindings.GetValue(b)).Any(e => e.TargetMethodName == "IncreaseMaxButtonClicked"));
                app.OnGameThread(() => typeof(Button).GetMethod("HandleClickTriggered", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(increase, new object[] { Tap() }));
                var dialog = app.Shown().Select(c => c.DataContext).OfType<ConfirmPurchaseActionVM>().Single();
                offer = dialog.Question;
                app.OnGameThread(() => dialog.DontPurchaseClicked(new Button(app.Engine), Tap()));
                Assert.Single(app.Shown().OfType<NewObjectSelectScreen>());
            });
            Assert.Contains("10 coins to get 5 more objects", offer);
            Assert.Equal(new[] { HorribleTemplateStaticClassOfDespair.ObjectTemplateName_RunningPlayer }, select.ObjectGroups[0].AvailableEntityTemplates.Where(t => !t.IsDummyForAdd).Select(t => t.Title));
            Assert.All(select.ObjectGroups.Skip(1), g => Assert.All(g.AvailableEntityTemplates, t => Assert.True(t.IsDummyForAdd)));

            Assert.Matches(@"Prefab_\d+\.prfb$", Assert.Single(Directory.GetFiles(prefabs).Except(filesBefore)));
            Assert.Equal(objectsBefore + 1, editor.AvailableEntities.Count);
            Assert.Same(editor.AvailableEntities.Last(), editor.SelectedAvailableEntity);
            Assert.Equal(HorribleTemplateStaticClassOfDespair.ObjectTemplateName_RunningPlayer, editor.SelectedAvailableEntity.Name);
            Assert.Equal("players", editor.SelectedAvailableEntity.EntityType);

            LeaveOverview((ObjectOverviewModel)app.Shown().OfType<ObjectOverviewScreen>().Single().DataContext);
            LeaveEditor(screensBefore);
        }

        /// <summary>
        /// The default Running Player picked in the quick bar and the level tapped: Draw places it
        /// in the scene and marks the scene dirty, Move places nothing and a Move drag pans the
        /// camera, Erase takes it out again;
        /// the layer button cycles through the map's three layers and its icon follows.
        /// </summary>
        [Fact]
        public void PaintLevel()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            LevelEditorVM editor = CreateGame("Endless Runner");
            var editorScreen = app.Shown().OfType<GameEditorScreen>().Last();
            AvailableEntityVM player = editor.quickmodel.Entities.Single();
            Button playerButton = Descendants(editorScreen).OfType<Button>().First(b => b.DataContext == player);
            var tools = Descendants(editorScreen).Select(c => c.DataContext).OfType<LevelEditorToolsVM>().First();
            var spot = new Vector2(500, 300);
            var counts = new List<int>();
            var dirty = new List<bool>();
            var layers = new List<string>();
            var icons = new HashSet<object>();
            var drawn = new List<bool>();
            EntityBase placed = null;

            app.OnGameThread(() => player.HandleClick(playerButton, Tap()));
            foreach (var tool in new[] { tools.Tools[0], tools.Tools[2], tools.Tools[1] })
            {
                app.OnGameThread(() =>
                {
                    drawn.Add(placed != null && editor.LoadedGameEngine.GetSystem<IGraphicsSystem>().AllDrawCommands.Values.Any(c => c.Contains(placed.GetComponent<CSpriteRender>().Ref.DrawCommand)));
                    tool.HandleClick(null, null);
                    editor.LevelInteractionClick(spot);
                    placed ??= editor.CurrentScene.Ref.Entities.Last().Ref;
                    counts.Add(editor.CurrentScene.Ref.Entities.Count);
                    dirty.Add(editor.sceneDirty);
                });
            }
            for (int i = 0; i < 3; i++)
            {
                app.OnGameThread(() =>
                {
                    editor.LayerButton_ButtonClicked(null, Tap());
                    layers.Add(((ILevelLayerProvider)editor.PlacementHelper).CurrentLayerName);
                    icons.Add(editor.CurrentLayerImage.Ref);
                });
            }
            // A Move drag left and down pans the editor camera right and up, so the level follows
            // the pointer; the drag back restores the view.
            Vector3 panned = Vector3.Zero;
            app.OnGameThread(() =>
            {
                tools.Tools[2].HandleClick(null, null);
                editor.EditorCameraDragged(spot, spot + new Vector2(-80, 40));
                panned = editor.EditorCamera.Ref.EntityHandle.Ref.Transform.Ref.Position;
                editor.EditorCameraDragged(spot + new Vector2(-80, 40), spot);
            });
            Assert.True(panned.X > 0 && panned.Y > 0);

            Assert.Same(player, editor.SelectedAvailableEntity);
            Assert.Equal(new[] { counts[2] + 1, counts[2] + 1 }, counts.Take(2));
            Assert.Equal(new[] { true, true, true }, dirty);
            Assert.Equal(new[] { "Back Layer", "Front Layer", "Middle Layer" }.OrderBy(n => n), layers.OrderBy(n => n));
            Assert.Equal(3, icons.Count);
            // the layers' depths: the front layer is nearest the editor camera (at positive z), so drawn over the others
            var map = editor.LoadedGameEngine.GetSystem<IEngineSystem>().Engine.FindComponent<CTileMap>().Ref;
            Assert.Equal(new[] { "Back Layer", "Middle Layer", "Front Layer" }, map.LayerMap.Values.OrderBy(l => l.Ref.EntityHandle.Ref.Transform.Ref.Position.Z).Select(l => l.Ref.LayerName));
            Assert.Equal(new[] { true, true }, drawn.Skip(1));

            // By mouse, as the app's CUIManager reads it: a tap on the level places one, and a
            // press on the side bar slid onto the level and released there places none.
            int placedByMouse = 0;
            app.OnGameThread(() =>
            {
                editor.setSelectedBrush(LevelEditorBrushType.Draw);
                int before = editor.CurrentScene.Ref.Entities.Count;
                Viewport view = app.Engine.GetSystem<IGraphicsSystem>().Graphics.Viewport;
                MouseState At(float x, float y, ButtonState left) => new MouseState((int)(view.X + x * view.Width), (int)(view.Y + y * view.Height), 0, left, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                var frames = new[] { At(0.4f, 0.5f, ButtonState.Released), At(0.4f, 0.5f, ButtonState.Pressed), At(0.4f, 0.5f, ButtonState.Released),
                    At(0.9f, 0.5f, ButtonState.Released), At(0.9f, 0.5f, ButtonState.Pressed), At(0.3f, 0.7f, ButtonState.Pressed), At(0.3f, 0.7f, ButtonState.Released) };
                var ui = App.Field<CUIManager>(app.Game, "uiManager");
                for (int i = 1; i < frames.Length; i++)
                {
                    app.Engine.Input.RawMouse.PreviousState = frames[i - 1];
                    app.Engine.Input.RawMouse.CurrentState = frames[i];
                    app.Engine.Input.Handled = false;
                    ui.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)));
                }
                app.Engine.Input.RawMouse.PreviousState = frames[frames.Length - 1];
                placedByMouse = editor.CurrentScene.Ref.Entities.Count - before;
            });
            Assert.Equal(1, placedByMouse);

            // The placement that brings the level to 100 entities warns of memory limits.
            app.OnGameThread(() =>
            {
                editor.setSelectedBrush(LevelEditorBrushType.Draw);
                for (int x = 0; x < 300 && editor.CurrentScene.Ref.Entities.Count < 100; x++)
                {
                    editor.LevelInteractionClick(new Vector2(20 + x % 14 * 40, 20 + x / 14 * 54));
                }
            });
            var warning = app.Shown().OfType<GenericPopupWindow>().Single();
            Assert.Contains("memory limits", string.Join(" ", Descendants(warning).OfType<TextBlock>().Select(t => t.Text)));
            app.OnGameThread(() => app.Screens.TransitionBack(null, null));
            LeaveEditor(screensBefore);
            Assert.False(editor.sceneDirty);
        }

        /// <summary>
        /// The levels button, the current level's Edit UI: in the UI editor's properties panel the
        /// position row's X and Y spinners lie over their backing sprite, so they are drawn above
        /// it; back returns to the level editor.
        /// </summary>
        [Fact]
        public void EditUIPositionRow()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            LevelEditorVM editor = CreateGame("Endless Runner");
            EditorNavigationBar Bar() => app.Shown().SelectMany(c => Descendants(c).Prepend(c)).OfType<EditorNavigationBar>().Last();
            var bar = Bar();
            app.OnGameThread(() => ((EditorNavigationVM)bar.DataContext).SceneSelectButton_ButtonClicked(bar.Children[0].Children[1], Tap()));
            var pickerScreen = app.Shown().OfType<ScenePickerScreen>().Single();
            var picker = (ScenePickerModel)pickerScreen.DataContext;
            var level = picker.Scenes.Single(s => s.SceneMetaData.SceneId == picker.currentSceneID);
            Button levelButton = Descendants(pickerScreen).OfType<Button>().Single(b => b.DataContext == level);
            app.OnGameThread(() => level.RootButton_ButtonPressed(levelButton, new ScreenLocationPressedArgs(app.Engine.GetSystem<IInputSystem>(), 0, Vector2.Zero, Vector2.Zero, Vector2.Zero)));
            app.OnGameThread(() => picker.EditUIForScene(levelButton, Tap()));
            WaitForPopups();
            UIControl UIEditor() => app.Shown().LastOrDefault(c => c.GetType().Name == "UIEditorScreen");
            for (int i = 0; i < 100 && UIEditor() == null; i++)
            {
                Thread.Sleep(300);
            }

            UIControl properties = Descendants(UIEditor()).Single(c => c.GetType().Name == "UIEditorPropertiesPanel");
            var y = Descendants(properties).OfType<FloatPropertyEditorPanel>().Single(p => p.DataBindings.Any(b => b.SourceValuePath == "YPosition"));
            var row = (UIControl)y.Parent.BaseRef;
            var backing = row.Children.OfType<SpriteImagePanel>().Single();
            Assert.All(row.Children.OfType<FloatPropertyEditorPanel>(), spinner => Assert.True(row.Children.IndexOf(backing) < row.Children.IndexOf(spinner)));

            bar = Bar();
            app.OnGameThread(() => ((EditorNavigationVM)bar.DataContext).BackButton_ButtonClicked(bar.Children[0].Children[0], Tap()));
            var confirm = app.Shown().Select(c => c.DataContext).OfType<ConfirmActionVM>().Single();
            app.OnGameThread(() => confirm.ConfirmDelete_ButtonClicked(null, null));
            for (int i = 0; i < 100 && UIEditor() != null; i++)
            {
                Thread.Sleep(300);
            }
            LeaveEditor(screensBefore);
        }

        /// <summary>
        /// The quick bar's top object tapped shows its context menu inside the bar, and the menu's
        /// overview button opens the object overview.
        /// </summary>
        [Fact]
        public void OpenOverviewFromQuickBar()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            LevelEditorVM editor = CreateGame("Endless Runner");
            var bar = Descendants(app.Shown().OfType<GameEditorScreen>().Last()).OfType<QuickAccessEntityScreen>().Single();
            AvailableEntityVM player = editor.quickmodel.Entities.Single();
            Button playerButton = Descendants(bar).OfType<Button>().First(b => b.DataContext == player);
            app.OnGameThread(() => player.HandleClick(playerButton, Tap()));

            var menu = Descendants(bar).OfType<ContextMenuPanel>().Single();
            Assert.True(menu.upperLeftButton.ActualY >= bar.ActualY);
            app.OnGameThread(() => typeof(Button).GetMethod("HandleClickTriggered", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(menu.upperLeftButton, new object[] { Tap() }));
            LeaveOverview((ObjectOverviewModel)app.Shown().OfType<ObjectOverviewScreen>().Single().DataContext);
            LeaveEditor(screensBefore);
        }

        /// <summary>
        /// "Create!" opens the object overview on the new Running Player: a property changed and
        /// the hitbox corner dragged past the other one (the hitbox stays upright) and its handle
        /// centred on that corner; Back re-saves the prefab and returns to the level editor.
        /// </summary>
        [Fact]
        public void EditObject()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            LevelEditorVM editor = CreateGame("Endless Runner");
            string prefabs = Path.Combine(editor.LoadedGameEngine.GetSystem<IFilePathSystem>().GameDirectory(), "Prefabs");
            var filesBefore = Directory.GetFiles(prefabs);
            AddObject(editor);
            string prefabFile = Directory.GetFiles(prefabs).Except(filesBefore).Single();
            byte[] saved = File.ReadAllBytes(prefabFile);
            var overview = (ObjectOverviewModel)app.Shown().OfType<ObjectOverviewScreen>().Single().DataContext;
            var jumpHeight = overview.entityTemplateModel.EditablePropertyList.EditorProperties.OfType<EditableFloatPropertyModel>().Single(p => p.PropertyFriendlyName.Trim() == "Jump Height");
            CRectangleCollider hitbox = overview.entityTemplateModel.TemplateEntity.GetComponent<CRectangleCollider>().Ref;

            app.OnGameThread(() =>
            {
                jumpHeight.FloatValue = 20;
                overview.CollisionModel.TopLeftColliderUIPoint = new Vector2(0.8f, 0.8f);
            });
            // the handle's centre, in the preview's space and measured from its centre as a drag stores it
            var hitboxEditor = Descendants(app.Shown().OfType<ObjectOverviewScreen>().Single()).OfType<CollisionPropertyEditorScreen>().Single();
            UIControl handle = App.Field<UIControl>(hitboxEditor, "topLeftDragHandle");
            Vector2 handleCentre = app.OnGameThread(() =>
            {
                var preview = (UIControl)handle.Parent.BaseRef;
                Vector2 centre = Vector2.Transform(new Vector2(handle.ActualWidth, handle.ActualHeight) / 2, Matrix.Invert(handle.AbsoluteInvertedTransform));
                return Vector2.Transform(centre, preview.AbsoluteInvertedTransform) / new Vector2(preview.ActualWidth, preview.ActualHeight) - new Vector2(0.5f);
            });
            Assert.True(Vector2.Distance(new Vector2(0.8f, 0.8f), handleCentre) < 0.01f, handleCentre.ToString());
            // a tap on an int or a bool property's name shows its tooltip, as it does for a float
            var tooltips = new List<string>();
            foreach (UIControl row in Descendants(app.Shown().OfType<ObjectOverviewScreen>().Single()).Where(c => c is IntPropertyEditorPanel || c is BoolPropertyEditorPanel).ToList())
            {
                Button name = Descendants(row).OfType<Button>().First();
                app.OnGameThread(() => typeof(Button).GetMethod("HandleClickTriggered", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(name, new object[] { Tap() }));
                tooltips.AddRange(app.Shown().OfType<GenericPopupWindow>().SelectMany(p => Descendants(p).OfType<TextBlock>().Select(t => t.Text)));
                if (app.Shown().Any(c => c is GenericPopupWindow))
                {
                    app.OnGameThread(() => app.Screens.TransitionBack(null, null));
                }
            }
            Assert.Contains(tooltips, t => t != null && t.Contains("jump in the air"));
            Assert.Contains(tooltips, t => t != null && t.Contains("last frame of the jump"));
            LeaveOverview(overview);

            Assert.Equal(20, jumpHeight.FloatValue);
            Assert.True(hitbox.TopLeft.X < hitbox.BottomRight.X && hitbox.TopLeft.Y > hitbox.BottomRight.Y);
            Assert.NotEqual(saved, File.ReadAllBytes(prefabFile));
            Assert.IsType<GameEditorScreen>(app.Screens.AllScreens.Last().Ref.Children.Single());
            LeaveEditor(screensBefore);
        }
    }
}
