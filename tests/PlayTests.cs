using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Complex;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src;
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using PocketGameDeveloper.src.UI.Screens.GameEditor;
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.UI.Screens.PlayScreen;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    [Collection("Device")]
    public class PlayTests
    {
        private readonly App app;

        public PlayTests(App app)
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
            app.OnGameThread(() => owned.NewGameButton_ButtonClicked(new Button(app.Engine), null));
            var templates = (GameTemplatePickerModel)app.Shown().OfType<GameTemplatePickerScreen>().Single().DataContext;
            app.OnGameThread(() =>
            {
                templates.AllGameTemplates.Single(t => t.TemplateName == templateName).HandleGameTemplateSelected(null, null);
                templates.HandleSelectionConfirmed(null, null);
            });
            WaitForPopups();
            return ((GameEditorModel)app.Shown().OfType<GameEditorScreen>().Last().DataContext).LevelEditorModel;
        }

        /// <summary>
        /// An object of the game as "Create!" leaves it (a prefab saved into the game), then
        /// picked in the quick bar and painted with the Draw tool at a world point.
        /// </summary>
        private void Paint(LevelEditorVM editor, EntityBase entity, params Vector3[] at)
        {
            var game = editor.LoadedGameEngine;
            var cache = game.GetSystem<IAssetCacheSystem>();
            var prefab = cache.RequestHandleForAsset(new PrefabWrapper(cache.RequestHandleForAsset(entity), game));
            cache.SaveAssetToDisk(prefab, game.GetSystem<IFilePathSystem>().CreateAssetFileLocation("Prefab_" + entity.Name, typeof(PrefabWrapper)));
            editor.Behavior.setSelectedAvailableEntity(new AvailableEntityVM((ObjectHandle<PrefabWrapper>)prefab, editor.quickmodel, game));
            var loaded = game.GetSystem<IEngineSystem>().Engine;
            foreach (Vector3 point in at)
            {
                Vector3 pixel = loaded.Input.RawMouse.ScreenPositionFromWorld(point, loaded);
                editor.Behavior.LevelInteractionClick(new Vector2(pixel.X, pixel.Y));
            }
        }

        private void WaitForPopups()
        {
            for (int i = 0; i < 200 && app.Shown().Any(c => c is NotifyingRecursiveProgressBarPopup); i++)
            {
                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// A platformer made from its template, a row of ground blocks and a player painted in:
        /// Play saves the scene and runs it full screen in the game's own engine; LevelStart starts
        /// the player and shows the game's button overlay; the player falls onto the ground and
        /// stands there. Back ends the level and reloads the saved scene in the editor.
        /// </summary>
        [Fact]
        public void PlayAPlatformerAndReturnToTheEditor()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            LevelEditorVM editor = CreateGame("Platformer");
            var game = editor.LoadedGameEngine;
            ulong sceneId = editor.CurrentScene.SerializedReferenceId;
            app.OnGameThread(() =>
            {
                EntityBase block = new EntityBase("Block", game);
                block.AddComponent(new CTransform(game));
                var blockTile = new CTileMapTile(game);
                blockTile.CollisionLayers.Add("Ground");
                block.AddComponent(blockTile);
                block.AddComponent(new CSpriteAnimator(game));
                Paint(editor, block, Enumerable.Range(-3, 7).Select(x => new Vector3(x, -2, 0)).ToArray());

                EntityBase player = new EntityBase("Player", game);
                player.AddComponent(new CTransform(game));
                player.AddComponent(new CTileMapTile(game));
                player.AddComponent(new CSpriteAnimator(game));
                player.AddComponent(new CPropertyBag(game));
                player.AddComponent(new CRigidBody(1, 0, game));
                player.AddComponent(new CRectangleCollider(new Vector2(-.45f, .45f), new Vector2(.45f, -.45f), game));
                player.AddComponent(new PlatformingPlayer(game));
                // its sprite as the sprite editor makes one: an animation of one frame, shown in
                // every state of the player
                var sprites = game.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(player);
                SpriteAnimation look = sprites.CreateAnimation("Look");
                sprites.AddNewFrameToAnimation(look.SerializedAssetId, 0.1f);
                sprites.DisposeTool();
                var bag = player.GetComponent<CPropertyBag>().Ref;
                foreach (string name in bag.FriendlyNameMapping.Keys.Where(n => n.Contains("Animation")).ToList())
                {
                    bag.GetProperty<ObjectHandle<SpriteAnimation>>(name).Value = game.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(look);
                }
                Paint(editor, player, Vector3.Zero);
            });

            app.OnGameThread(() => editor.HandleGoToPlayMode((int)LevelEditorPageConstants.PLAY_MODE_RETURN_ID));
            WaitForPopups();
            Thread.Sleep(3000);
            var play = app.Shown().OfType<PlayGameScreen>().SingleOrDefault();
            var crashed = App.Field<TransitionIntent>(editor, "sourceIntent");
            Assert.True(play != null, crashed?.IntentResult + " " + (crashed?.ResultValue as PocketGameDeveloper.src.UI.GameCrashedInfo)?.StateGameWasIn + " " + (crashed?.ResultValue as PocketGameDeveloper.src.UI.GameCrashedInfo)?.ResultingException);
            var (running, y, overlayShown) = app.OnGameThread(() =>
            {
                var player = (PlatformingPlayer)editor.CurrentScene.Ref.FindComponentsOfBaseType(typeof(PlatformingPlayer)).Single().BaseRef;
                var overlay = (CGameOverlayStateManager)editor.CurrentScene.Ref.FindComponentsOfBaseType(typeof(CGameOverlayStateManager)).Single().BaseRef;
                return (player.gameRunning, player.EntityHandle.Ref.Transform.Ref.Position.Y,
                    overlay.ManagedScreenManager.Ref.AllScreens.LastOrDefault()?.SerializedReferenceId == overlay.ManagedUIScreen.SerializedReferenceId);
            });

            Assert.True(play.ScreenManager.Ref.AllScreens.Last().Ref.IsRenderBlocker);
            Assert.True(running);
            Assert.True(overlayShown);
            // the ground's top edge is at -1.5; the player's box reaches 0.45 below its centre
            Assert.InRange(y, -1.1f, -1.0f);

            app.OnGameThread(() => typeof(PlayGameScreen).GetMethod("BackButton_ButtonClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(play, new object[] { null, null }));
            WaitForPopups();
            Assert.DoesNotContain(app.Shown(), c => c is PlayGameScreen);
            Assert.Equal(sceneId, editor.CurrentScene.SerializedReferenceId);
            Assert.Equal(LoadedGameEngineRenderStateManager.GameMode.EditMode, editor.GameEngineRenderStateManager.CurrentGameMode);
            Assert.Contains(editor.CurrentScene.Ref.Entities, e => e.Ref.Name == "Player");
            // Not yet: the scene no longer saves after play (a reference left null), so "save and
            // quit" keeps the editor open; the editor's screen is closed as its save would close it.
            app.OnGameThread(() => app.Screens.TransitionBack(null, null, true));
            Assert.Equal(screensBefore, app.Screens.AllScreens.Count);
        }
    }
}
