using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Complex;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.GameObjects;
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using PocketGameDeveloper.src.UI.Screens.GameEditor;
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.ObjectCreationFlowScreens;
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
            return new ScreenLocationClickedArgs(app.Engine.GetSystem<IInputSystem>(), Vector2.Zero, Vector2.Zero);
        }

        /// <summary>"+" on the level editor, then "Create!" on the starter pack the screen selected.</summary>
        private NewObjectSelectModel AddObject(LevelEditorVM editor)
        {
            var editorScreen = app.Shown().OfType<GameEditorScreen>().Last();
            var newTexture = app.Engine.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("lvlTool_newButton");
            Button plus = Descendants(editorScreen).OfType<Button>().Single(b => b.Children.Count > 0 && b.Children[0] is SpriteImagePanel p && p.SpriteImage?.Ref == newTexture.Ref);
            app.OnGameThread(() => editor.NewButton_ButtonClicked(plus, Tap()));
            var select = (NewObjectSelectModel)app.Shown().OfType<NewObjectSelectScreen>().Single().DataContext;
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

            NewObjectSelectModel select = AddObject(editor);
            Assert.Equal(new[] { HorribleTemplateStaticClassOfDespair.ObjectTemplateName_RunningPlayer }, select.ObjectGroups[0].AvailableEntityTemplates.Where(t => !t.IsDummyForAdd).Select(t => t.Title));
            Assert.All(select.ObjectGroups.Skip(1), g => Assert.All(g.AvailableEntityTemplates, t => Assert.True(t.IsDummyForAdd)));

            Assert.Matches(@"Prefab_\d+\.prfb$", Assert.Single(Directory.GetFiles(prefabs).Except(filesBefore)));
            Assert.Equal(objectsBefore + 1, editor.AvailableEntities.Count);
            Assert.Same(editor.AvailableEntities.Last(), editor.SelectedAvailableEntity);
            Assert.Equal(HorribleTemplateStaticClassOfDespair.ObjectTemplateName_RunningPlayer, editor.SelectedAvailableEntity.Name);
            Assert.Equal("players", editor.SelectedAvailableEntity.EntityType);

            LeaveEditor(screensBefore);
        }
    }
}
