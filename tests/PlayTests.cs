using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.Cameras;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.Platform;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.TEMP_POCKET_STUFF.TopDownObjects;
using CaldaTra.TEMP_POCKET_STUFF.UIModules;
using CaldaTra.Threading;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Complex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PocketGameDeveloper.src;
using PocketGameDeveloper.src.GameObjects;
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using PocketGameDeveloper.src.UI.Screens.GameEditor;
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.UI.Screens.LevelEditor.CameraEditor;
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
        /// Runs frames of the playing game's engine as its loop runs them, with the mouse (a touch
        /// here) held where the play screen draws the overlay control found, at a fraction of its
        /// width.
        /// </summary>
        private void Hold(ISystemProvider game, PlayGameScreen play, Func<UIControl, bool> control, float across, int frames)
        {
            var loaded = game.GetSystem<IEngineSystem>().Engine;
            var overlay = loaded.FindComponent<CGameOverlayStateManager>().Ref.ManagedScreenManager.Ref;
            UIControl target = overlay.AllScreens.Last().Ref.Children[0].Children.Single(control);
            // the overlay spans the game's picture, whose corners are the play screen image's
            // quad (top left, bottom right) in the app's UI units
            var quad = new VertexPositionColorTexture[4];
            App.Field<DrawCommandIndexedPrimitives>(play.Children.OfType<ImagePanel>().Single(), "imageDraw").SetupVertexBuffer.GetData(quad);
            float scale = app.Engine.ScreenWidth / app.Screens.Width;
            Vector2 corner = new Vector2(quad[1].Position.X, -quad[1].Position.Y), size = new Vector2(quad[2].Position.X, -quad[2].Position.Y) - corner;
            Vector2 drawn = (corner + size * new Vector2(target.ActualX + target.ActualWidth * across, target.ActualY + target.ActualHeight / 2) / new Vector2(overlay.Width, overlay.Height)) * scale;
            Frames(game, new Point((int)drawn.X, (int)drawn.Y), ButtonState.Pressed, frames);
        }

        /// <summary>Runs frames of the playing game with the mouse (a touch) pressed or released at a pixel.</summary>
        private void Frames(ISystemProvider game, Point at, ButtonState button, int frames)
        {
            var loaded = game.GetSystem<IEngineSystem>().Engine;
            var mouse = loaded.Input.RawMouse;
            mouse.PreviousState = new MouseState(at.X, at.Y, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            mouse.CurrentState = new MouseState(at.X, at.Y, 0, button, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            var services = game.GetSystem<IServiceManagerSystem>();
            for (int i = 0; i < frames; i++)
            {
                var time = new GameTime(TimeSpan.FromSeconds(100 + i / 60d), TimeSpan.FromSeconds(1 / 60d));
                loaded.PreUpdate(time);
                services.ServiceUpdatePath(time);
                mouse.PreviousState = mouse.CurrentState;
            }
        }

        /// <summary>
        /// A platformer made from its template, a row of ground blocks and a player painted in:
        /// Play saves the scene and runs it full screen in the game's own engine; LevelStart starts
        /// the player and shows the game's button overlay; the player falls onto the ground and
        /// stands there; a touch held on the overlay's joystick runs it right into a coin, which the
        /// overlay's money counts and the scene loses; one on its jump button lifts it. Back ends the level and reloads the saved scene in the editor, which
        /// then saves and quits.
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

                // a coin in the player's way, drawn with the same sprite
                EntityBase coin = new EntityBase("Coin", game);
                coin.AddComponent(new CTransform(game));
                coin.AddComponent(new CTileMapTile(game));
                coin.AddComponent(new CSpriteAnimator(game));
                coin.AddComponent(new CPropertyBag(game));
                coin.AddComponent(new CRigidBody(game));
                coin.AddComponent(new CRectangleCollider(new Vector2(-.5f, .5f), new Vector2(.5f, -.5f), game));
                coin.AddComponent(new CCollectable(game));
                coin.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CCollectable.PropertyBagNameCollectableDefaultAnimation).Value = game.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(look);
                Paint(editor, coin, new Vector3(2, -1, 0));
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

            // a touch held on the joystick's right side, then on the jump button (PGDA)
            // on its way right it runs into the coin: the overlay's model counts its value
            var (start, right, jumped, money, coinLeft) = app.OnGameThread(() =>
            {
                var player = editor.CurrentScene.Ref.Entities.Single(e => e.Ref.Name == "Player").Ref.Transform.Ref;
                Vector3 from = player.Position;
                Hold(game, play, c => c is InputJoystickWidget, 0.9f, 90);
                Vector3 moved = player.Position;
                Hold(game, play, c => (c as InputRoutingButton)?.ButtonName == "PGDA", 0.5f, 10);
                var hud = GenericPlayerFunctions.SetUIModel(game.GetSystem<IEngineSystem>().Engine, game);
                return (from, moved, player.Position, hud.PlayerMoney, editor.CurrentScene.Ref.Entities.Any(e => e.Ref.Name == "Coin"));
            });
            Assert.True(right.X > start.X + 2f, start + " -> " + right);
            Assert.True(jumped.Y > right.Y + 0.5f, right + " -> " + jumped);
            Assert.Equal(1, money);
            Assert.False(coinLeft);

            app.OnGameThread(() => typeof(PlayGameScreen).GetMethod("BackButton_ButtonClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(play, new object[] { null, null }));
            WaitForPopups();
            Assert.DoesNotContain(app.Shown(), c => c is PlayGameScreen);
            Assert.Equal(sceneId, editor.CurrentScene.SerializedReferenceId);
            Assert.Equal(LoadedGameEngineRenderStateManager.GameMode.EditMode, editor.GameEngineRenderStateManager.CurrentGameMode);
            Assert.Contains(editor.CurrentScene.Ref.Entities, e => e.Ref.Name == "Player");
            // save and quit: the scene played saves again and the editor closes
            var editorScreen = app.Shown().OfType<GameEditorScreen>().Last();
            app.OnGameThread(() => editor.UIResponse_BackClicked(editorScreen, null));
            var confirm = app.Shown().Select(c => c.DataContext).OfType<PocketGameDeveloper.src.UI.Screens.Modules.ConfirmActionVM>().Single();
            app.OnGameThread(() => confirm.ConfirmDelete_ButtonClicked(null, null));
            for (int i = 0; i < 100 && app.Screens.AllScreens.Count != screensBefore; i++)
            {
                Thread.Sleep(300);
            }
            Assert.Equal(screensBefore, app.Screens.AllScreens.Count);
        }

        /// <summary>
        /// An Endless Runner made from its template, a row of ground painted and its starter
        /// Running Player (the object "Default Objects" adds) drawn in: Play runs it with the
        /// pack's grey frame shown; the player lands and runs right, and each of three taps lifts
        /// it off the ground again once it has landed, the game running on.
        /// </summary>
        [Fact]
        public void PlayTheStarterRunningPlayer()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            LevelEditorVM editor = CreateGame("Endless Runner");
            var game = editor.LoadedGameEngine;
            SpriteImage middleIcon = null;
            app.OnGameThread(() =>
            {
                EntityBase block = new EntityBase("Block", game);
                block.AddComponent(new CTransform(game));
                var blockTile = new CTileMapTile(game);
                blockTile.CollisionLayers.Add("Ground");
                block.AddComponent(blockTile);
                block.AddComponent(new CSpriteAnimator(game));
                Paint(editor, block, Enumerable.Range(-3, 60).Select(x => new Vector3(x, -2, 0)).ToArray());
                editor.Behavior.setSelectedAvailableEntity(editor.AvailableEntities.Single(e => e.Name == HorribleTemplateStaticClassOfDespair.ObjectTemplateName_RunningPlayer));
                var loaded = game.GetSystem<IEngineSystem>().Engine;
                Vector3 pixel = loaded.Input.RawMouse.ScreenPositionFromWorld(Vector3.Zero, loaded);
                editor.Behavior.LevelInteractionClick(new Vector2(pixel.X, pixel.Y));
                // the camera tab's Y Distance
                new CameraEditorModel(false, editor, app.Engine).CamearaYProperty = 0.1f;
                middleIcon = editor.CurrentLayerImage.Ref;
                editor.LayerButton_ButtonClicked(null, new ScreenLocationClickedArgs(app.Engine.GetSystem<IInputSystem>(), Vector2.Zero, Vector2.Zero));
            });

            app.OnGameThread(() => editor.HandleGoToPlayMode((int)LevelEditorPageConstants.PLAY_MODE_RETURN_ID));
            WaitForPopups();
            Assert.Single(app.Shown().OfType<PlayGameScreen>());
            var (shown, heights, running, lift) = app.OnGameThread(() =>
            {
                var player = (CRunningPlayer)editor.CurrentScene.Ref.FindComponentsOfBaseType(typeof(CRunningPlayer)).Single().BaseRef;
                SpriteImage frame = player.EntityHandle.Ref.GetComponent<CSpriteRender>().Ref.SpriteToDraw.Ref;
                Color pixel = frame.SourceAtlas.Texture.Ref.GetColorArrayReference()[frame.SourceRectangle.Y * frame.SourceAtlas.Texture.Ref.Width + frame.SourceRectangle.X];
                var at = player.EntityHandle.Ref.Transform.Ref;
                var seen = new List<Vector3>();
                Frames(game, new Point(400, 300), ButtonState.Released, 90);
                seen.Add(at.Position);
                float above = game.GetSystem<IEngineSystem>().Engine.FindComponent<C2DFollowingCamera>().Ref.EntityHandle.Ref.Transform.Ref.Position.Y - at.Position.Y;
                for (int tap = 0; tap < 3; tap++)
                {
                    Frames(game, new Point(400, 300), ButtonState.Pressed, 1);
                    Frames(game, new Point(400, 300), ButtonState.Released, 15);
                    seen.Add(at.Position);
                    Frames(game, new Point(400, 300), ButtonState.Released, 150);
                    seen.Add(at.Position);
                }
                return (pixel, seen, player.gameRunning, above);
            });
            Assert.Equal(new Color(200, 200, 200), shown);
            // the camera keeps the Y Distance above the runner it follows
            Assert.InRange(lift, 0.09f, 0.11f);
            // the ground's top edge is at -1.5; the player's box reaches 0.5 below its centre
            Assert.InRange(heights[0].Y, -1.05f, -0.95f);
            for (int tap = 0; tap < 3; tap++)
            {
                Assert.True(heights[1 + tap * 2].Y > heights[0].Y + 1f, string.Join(" ", heights));
                Assert.InRange(heights[2 + tap * 2].Y, -1.05f, -0.95f);
            }
            Assert.True(heights[6].X > heights[0].X + 2f, string.Join(" ", heights));
            Assert.True(running);
            var play = app.Shown().OfType<PlayGameScreen>().Single();

            app.OnGameThread(() => typeof(PlayGameScreen).GetMethod("BackButton_ButtonClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(play, new object[] { null, null }));
            WaitForPopups();
            // the layer picked before Play: back in the editor, the layer button shows the layer painted on
            Assert.Equal("Middle Layer", ((PocketGameDeveloper.src.LevelPlacementHelpers.ILevelLayerProvider)editor.PlacementHelper).CurrentLayerName);
            Assert.Same(middleIcon, editor.CurrentLayerImage.Ref);
            var editorScreen = app.Shown().OfType<GameEditorScreen>().Last();
            app.OnGameThread(() => editor.UIResponse_BackClicked(editorScreen, null));
            var confirm = app.Shown().Select(c => c.DataContext).OfType<PocketGameDeveloper.src.UI.Screens.Modules.ConfirmActionVM>().Single();
            app.OnGameThread(() => confirm.ConfirmDelete_ButtonClicked(null, null));
            for (int i = 0; i < 100 && app.Screens.AllScreens.Count != screensBefore; i++)
            {
                Thread.Sleep(300);
            }
            Assert.Equal(screensBefore, app.Screens.AllScreens.Count);
        }

        /// <summary>
        /// An Endless Runner with a row of ground, a Running Player and a speed pickup in its way
        /// drawn in, their animations all left empty: the player lands on the ground and runs through
        /// the pickup, which raises its top speed and leaves the scene, and a tap lifts it, the game
        /// running on.
        /// </summary>
        [Fact]
        public void PlayARunningPlayerWithoutAnimations()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            LevelEditorVM editor = CreateGame("Endless Runner");
            var game = editor.LoadedGameEngine;
            app.OnGameThread(() =>
            {
                EntityBase block = new EntityBase("Block", game);
                block.AddComponent(new CTransform(game));
                var blockTile = new CTileMapTile(game);
                blockTile.CollisionLayers.Add("Ground");
                block.AddComponent(blockTile);
                block.AddComponent(new CSpriteAnimator(game));
                Paint(editor, block, Enumerable.Range(-3, 60).Select(x => new Vector3(x, -2, 0)).ToArray());

                EntityBase runner = new EntityBase("Runner", game);
                runner.AddComponent(new CTransform(game));
                runner.AddComponent(new CTileMapTile(game));
                runner.AddComponent(new CSpriteAnimator(game));
                runner.AddComponent(new CPropertyBag(game));
                runner.AddComponent(new CRigidBody(1, 0, game));
                runner.AddComponent(new CRectangleCollider(new Vector2(-.45f, .45f), new Vector2(.45f, -.45f), game));
                runner.AddComponent(new CRunningPlayer(game));
                Paint(editor, runner, Vector3.Zero);

                EntityBase speed = new EntityBase("Speed", game);
                speed.AddComponent(new CTransform(game));
                speed.AddComponent(new CTileMapTile(game));
                speed.AddComponent(new CSpriteAnimator(game));
                speed.AddComponent(new CPropertyBag(game));
                speed.AddComponent(new CRigidBody(0, 0, game));
                speed.AddComponent(new CRectangleCollider(new Vector2(-.4f, .4f), new Vector2(.4f, -.4f), game) { IsTrigger = true });
                speed.AddComponent(new CSpeedUpgrade(game));
                Paint(editor, speed, new Vector3(1, -1, 0));
            });

            app.OnGameThread(() => editor.HandleGoToPlayMode((int)LevelEditorPageConstants.PLAY_MODE_RETURN_ID));
            WaitForPopups();
            var play = app.Shown().OfType<PlayGameScreen>().Single();
            var (landed, lifted, running, topSpeed, pickupLeft) = app.OnGameThread(() =>
            {
                var player = (CRunningPlayer)editor.CurrentScene.Ref.FindComponentsOfBaseType(typeof(CRunningPlayer)).Single().BaseRef;
                var at = player.EntityHandle.Ref.Transform.Ref;
                Frames(game, new Point(400, 300), ButtonState.Released, 90);
                Vector3 ground = at.Position;
                Frames(game, new Point(400, 300), ButtonState.Pressed, 1);
                Frames(game, new Point(400, 300), ButtonState.Released, 15);
                float top = player.EntityHandle.Ref.GetComponent<CPropertyBag>().Ref.GetProperty<float>(CRunningPlayer.PropertyBagNameAcceleration).Value;
                return (ground, at.Position, player.gameRunning, top, editor.CurrentScene.Ref.Entities.Any(e => e.Ref.Name == "Speed"));
            });
            // the ground's top edge is at -1.5; the player's box reaches 0.45 below its centre
            Assert.InRange(landed.Y, -1.1f, -1.0f);
            Assert.True(landed.X > 0.5f, landed.ToString());
            Assert.True(lifted.Y > landed.Y + 1f, landed + " -> " + lifted);
            Assert.True(running);
            // the pickup's Speed Increase of 1 on the runner's Move Speed of 2
            Assert.Equal(3f, topSpeed);
            Assert.False(pickupLeft);

            app.OnGameThread(() => typeof(PlayGameScreen).GetMethod("BackButton_ButtonClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(play, new object[] { null, null }));
            WaitForPopups();
            var editorScreen = app.Shown().OfType<GameEditorScreen>().Last();
            app.OnGameThread(() => editor.UIResponse_BackClicked(editorScreen, null));
            var confirm = app.Shown().Select(c => c.DataContext).OfType<PocketGameDeveloper.src.UI.Screens.Modules.ConfirmActionVM>().Single();
            app.OnGameThread(() => confirm.ConfirmDelete_ButtonClicked(null, null));
            for (int i = 0; i < 100 && app.Screens.AllScreens.Count != screensBefore; i++)
            {
                Thread.Sleep(300);
            }
            Assert.Equal(screensBefore, app.Screens.AllScreens.Count);
        }

        /// <summary>
        /// A Top Down Game made from its template, with a wall, a health pickup and a player with
        /// the top-down player component painted in: Play runs it without gravity and shows the
        /// game's button overlay with the player's health; a touch held on the overlay joystick's
        /// right side (the joystick set to one axis at a time, as the UI editor can) walks the
        /// player right through the pickup, which raises the health shown, until the wall stops
        /// it; a pickup with no idle animation set and a monster with no move animation set stand
        /// by without stopping the game; a monster patrolling up and down with no left/down
        /// animation set walks down; a charging monster with no death animation set, hit down,
        /// leaves the scene. Back returns to the editor, which then saves and quits.
        /// </summary>
        [Fact]
        public void PlayATopDownGame()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            LevelEditorVM editor = CreateGame("Top Down Game");
            var game = editor.LoadedGameEngine;
            app.OnGameThread(() =>
            {
                // an object with a one-frame sprite filled in one colour, shown in all its states
                EntityBase Thing(string name, Color colour, params ComponentBase[] parts)
                {
                    EntityBase thing = new EntityBase(name, game);
                    thing.AddComponent(new CTransform(game));
                    thing.AddComponent(new CTileMapTile(game));
                    thing.AddComponent(new CSpriteAnimator(game));
                    thing.AddComponent(new CPropertyBag(game));
                    foreach (ComponentBase part in parts)
                    {
                        thing.AddComponent(part);
                    }
                    var sprites = game.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(thing);
                    SpriteAnimation look = sprites.CreateAnimation("Look");
                    SpriteImage image = sprites.AddNewFrameToAnimation(look.SerializedAssetId, 0.1f).FrameImage.Ref;
                    sprites.DisposeTool();
                    Rectangle area = image.SourceRectangle;
                    var pixels = Enumerable.Range(0, area.Width * area.Height).Select(n => new Point(area.X + n % area.Width, area.Y + n / area.Width)).ToArray();
                    image.SourceAtlas.Texture.Ref.SetColors(pixels, Enumerable.Repeat(colour, pixels.Length).ToArray());
                    thing.GetComponent<CSpriteAnimator>().Ref.DefaultAnimation = game.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(look);
                    thing.AddComponent(new CSpriteRender(image, DrawCommandBase.BlendState.AlphaBlend, DrawCommandBase.DepthBuffer.DepthRead, game));
                    var bag = thing.GetComponent<CPropertyBag>().Ref;
                    foreach (string property in bag.FriendlyNameMapping.Keys.Where(n => n.Contains("Anim")).ToList())
                    {
                        bag.GetProperty<ObjectHandle<SpriteAnimation>>(property).Value = game.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(look);
                    }
                    return thing;
                }
                EntityBase wall = Thing("Wall", Color.Gray);
                wall.GetComponent<CTileMapTile>().Ref.CollisionLayers.Add("Ground");
                Paint(editor, wall, Enumerable.Range(-3, 7).Select(y => new Vector3(3, y, 0)).ToArray());
                var pickupBox = new CRectangleCollider(new Vector2(-.4f, .4f), new Vector2(.4f, -.4f), game) { IsTrigger = true };
                Paint(editor, Thing("Heart", Color.Green, new CRigidBody(0, 0, game), pickupBox, new CMaxHealthUpgrade(game)), new Vector3(1, 0, 0));
                // a second pickup, off the path, whose idle animation is left unset
                EntityBase bare = Thing("Bare Heart", Color.Pink, new CRigidBody(0, 0, game), new CRectangleCollider(new Vector2(-.4f, .4f), new Vector2(.4f, -.4f), game) { IsTrigger = true }, new CMaxHealthUpgrade(game));
                bare.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>(CMaxHealthUpgrade.PropertyBagNameDefaultAnimation).Value = null;
                Paint(editor, bare, new Vector3(-2, 2, 0));
                EntityBase patroller = Thing("Patroller", Color.Blue, new CRigidBody(1, 0, game), new CRectangleCollider(new Vector2(-.45f, .45f), new Vector2(.45f, -.45f), game), new TopDownPatrolMonster(game));
                var patrolBag = patroller.GetComponent<CPropertyBag>().Ref;
                patrolBag.GetProperty<bool>(TopDownPatrolMonster.PropertyBagNameUpDownToggle).Value = true;
                patrolBag.GetProperty<bool>(TopDownPatrolMonster.PropertyBagNameDirectionFlipped).Value = true;
                patrolBag.GetProperty<ObjectHandle<SpriteAnimation>>(TopDownPatrolMonster.PropertyBagNameMoveLeftDownAnimation).Value = null;
                Paint(editor, patroller, new Vector3(-3, 3, 0));
                EntityBase charger = Thing("Charger", Color.Orange, new CRigidBody(1, 0, game), new CRectangleCollider(new Vector2(-.45f, .45f), new Vector2(.45f, -.45f), game), new TopDownChargingMonster(game));
                charger.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TopDownChargingMonster.PropertyBagNameDeathAnimation).Value = null;
                Paint(editor, charger, new Vector3(-3, -3, 0));
                // a monster, off the path, whose move animation is left unset and which never chases
                EntityBase idle = Thing("Idle Monster", Color.Purple, new TopDownRPGMonster(game));
                idle.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>(TopDownRPGMonster.PropertyBagMoveAnimation).Value = null;
                idle.GetComponent<CPropertyBag>().Ref.GetProperty<float>(TopDownRPGMonster.PropertyNameMonsterAggroRadius).Value = 0;
                Paint(editor, idle, new Vector3(-2, -2, 0));
                Paint(editor, Thing("Hero", Color.Red, new CRigidBody(1, 0, game), new CRectangleCollider(new Vector2(-.45f, .45f), new Vector2(.45f, -.45f), game), new CMazePlayer(game)), Vector3.Zero);
            });

            app.OnGameThread(() => editor.HandleGoToPlayMode((int)LevelEditorPageConstants.PLAY_MODE_RETURN_ID));
            WaitForPopups();
            var play = app.Shown().OfType<PlayGameScreen>().Single();
            var (start, moved, health, shown, patrolY, chargerLeft) = app.OnGameThread(() =>
            {
                var hero = (CMazePlayer)editor.CurrentScene.Ref.FindComponentsOfBaseType(typeof(CMazePlayer)).Single().BaseRef;
                var at = hero.EntityHandle.Ref.Transform.Ref;
                Vector3 from = at.Position;
                var overlay = game.GetSystem<IEngineSystem>().Engine.FindComponent<CGameOverlayStateManager>().Ref.ManagedUIScreen.Ref.Children[0];
                overlay.Children.OfType<InputJoystickWidget>().Single().SnapToSingleAxis = true;
                Hold(game, play, c => c is InputJoystickWidget, 0.9f, 240);
                Vector3 walked = at.Position;
                ((TopDownChargingMonster)editor.CurrentScene.Ref.FindComponentsOfBaseType(typeof(TopDownChargingMonster)).Single().BaseRef).getHit(1);
                Frames(game, new Point(400, 300), ButtonState.Released, 30);
                float patrolAt = editor.CurrentScene.Ref.Entities.Single(e => e.Ref.Name == "Patroller").Ref.Transform.Ref.Position.Y;
                return (from, walked, hero.getHealth(), ((GenericUIButtonOverlayModel)overlay.DataContext).CShooterHealthBarNumber,
                    patrolAt, editor.CurrentScene.Ref.Entities.Any(e => e.Ref.Name == "Charger"));
            });
            Assert.Equal(0f, start.X, 1);
            // the wall's left edge is at 2.5; the player's box reaches 0.45 right of its centre
            Assert.InRange(moved.X, 1.9f, 2.1f);
            Assert.Equal(start.Y, moved.Y, 1);
            Assert.Equal(2f, health);
            Assert.Equal(2f, shown);
            Assert.True(patrolY < 2.5f, patrolY.ToString());
            Assert.False(chargerLeft);

            app.OnGameThread(() => typeof(PlayGameScreen).GetMethod("BackButton_ButtonClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(play, new object[] { null, null }));
            WaitForPopups();
            Assert.DoesNotContain(app.Shown(), c => c is PlayGameScreen);
            Assert.Equal(LoadedGameEngineRenderStateManager.GameMode.EditMode, editor.GameEngineRenderStateManager.CurrentGameMode);
            var editorScreen = app.Shown().OfType<GameEditorScreen>().Last();
            app.OnGameThread(() => editor.UIResponse_BackClicked(editorScreen, null));
            var confirm = app.Shown().Select(c => c.DataContext).OfType<PocketGameDeveloper.src.UI.Screens.Modules.ConfirmActionVM>().Single();
            app.OnGameThread(() => confirm.ConfirmDelete_ButtonClicked(null, null));
            for (int i = 0; i < 100 && app.Screens.AllScreens.Count != screensBefore; i++)
            {
                Thread.Sleep(300);
            }
            Assert.Equal(screensBefore, app.Screens.AllScreens.Count);
        }

        /// <summary>
        /// A level whose scene acceleration is zero and that has no following camera, played in an
        /// engine of its own as play mode runs it: a Doomba, hit, is pushed back without an upward
        /// push; an NPC whose default animation is left unset stands by without stopping the game;
        /// a puzzle player with a Move Speed of 3, steered right, accelerates at 3; a game over with
        /// no game-over screen set leaves the level's screen in place when the level ends; the
        /// level's overlay manager, with no screen set and none named in the game's metadata,
        /// starts the level without showing one.
        /// </summary>
        [Fact]
        public void PlayObjectsInALevelWithoutGravity()
        {
            var (knockback, acceleration, screens) = app.OnGameThread(() =>
            {
                EngineInstance game = app.Engine.CreateNewInstance();
                IAssetCacheSystem cache = game.GetSystem<IAssetCacheSystem>();
                ObjectHandle<Scene> scene = game.GetSystem<IAssetFactorySystem>().AssetFactory<SceneFactory>().CreateEmptyScene("Level");
                EntityBase Thing(string name, Vector3 at, params ComponentBase[] parts)
                {
                    EntityBase thing = new EntityBase(name, game);
                    thing.AddComponent(new CTransform(at, game));
                    thing.AddComponent(new CTileMapTile(game));
                    thing.AddComponent(new CSpriteAnimator(game));
                    thing.AddComponent(new CPropertyBag(game));
                    thing.AddComponent(new CRigidBody(1, 0, game));
                    thing.AddComponent(new CRectangleCollider(new Vector2(-.45f, .45f), new Vector2(.45f, -.45f), game));
                    foreach (ComponentBase part in parts)
                    {
                        thing.AddComponent(part);
                    }
                    scene.Ref.AddEntity(cache.RequestHandleForAsset(thing));
                    return thing;
                }
                EntityBase gravity = new EntityBase("Gravity", game);
                gravity.AddComponent(new CForceAccumulatorAcceleration(Vector3.Zero, false, ForceCategories.Acceleration, game));
                scene.Ref.AddEntity(cache.RequestHandleForAsset(gravity));
                EntityBase ui = new EntityBase("UI", game);
                ui.AddComponent(new CTransform(game));
                CUIManager uiManager = new CUIManager(32, 18, null, game);
                ui.AddComponent(uiManager);
                GenericGameLifeCycle lifeCycle = new GenericGameLifeCycle(uiManager, game);
                ui.AddComponent(lifeCycle);
                ui.AddComponent(new CGameOverlayStateManager(uiManager.ScreenManager.Ref, null, game));
                scene.Ref.AddEntity(cache.RequestHandleForAsset(ui));
                CDoombaBehavior doomba = new CDoombaBehavior(game);
                Thing("Doomba", new Vector3(-10, 5, 0), doomba);
                Thing("NPC", new Vector3(10, 5, 0), new CNPCBehavior(game));
                CPuzzlePlayer player = new CPuzzlePlayer(game);
                Thing("Player", Vector3.Zero, player).GetComponent<CPropertyBag>().Ref.GetProperty<float>(CPuzzlePlayer.PropertyBagNameMoveSpeed).Value = 3;
                InputMapping mapping = game.GetSystem<IInputSystem>().Mapping;
                if (mapping.TryGetButton("PGDRight", out ButtonMap right))
                {
                    right.AddButtonMapImplementation(new VirtualButtonImplementer { ButtonStatus = true });
                }
                else
                {
                    mapping.AddButtonMapping(new ButtonMap("PGDRight", new VirtualButtonImplementer { ButtonStatus = true }));
                }

                game.AddScene(scene.Ref.Name, scene);
                game.SceneManager.SetActiveScene(scene);
                game.Process();
                foreach (ObjectHandle handler in scene.Ref.FindComponentsOfBaseType<IGameStateMessageHandler>())
                {
                    ((IGameStateMessageHandler)handler.BaseRef).LevelStart();
                }
                ScreenManager levelScreens = uiManager.ScreenManager.Ref;
                levelScreens.TransitionTo(levelScreens.ActivateNewScreen());
                var frames = new LoadedGameEngineRenderStateManager(app.Engine, game, LoadedGameEngineRenderStateManager.GameMode.PlayMode);
                TimeSpan step = TimeSpan.FromSeconds(1d / 60d);
                for (int i = 1; i <= 10; i++)
                {
                    frames.Update(new GameTime(step * i, step));
                }
                doomba.getHit(1, 0);
                Vector3 pushed = doomba.EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Velocity;
                Vector3 accelerating = player.EntityHandle.Ref.GetComponent<CRigidBody>().Ref.Acceleration;
                lifeCycle.GameOver("");
                lifeCycle.LevelEnd();
                int left = levelScreens.AllScreens.Count;
                game.UnloadScene(scene.Ref.Name);
                return (pushed, accelerating, left);
            });

            Assert.Equal(0f, knockback.Y);
            Assert.Equal(new Vector3(3, 0, 0), acceleration);
            Assert.Equal(1, screens);
        }

        /// <summary>
        /// A level's overlay manager asked to load the level it is in, as a "Load Level" button on
        /// a screen the levels share does, stays; asked next for another level, it loads that one.
        /// </summary>
        [Fact]
        public void LoadTheLevelShownThenAnother()
        {
            string shown = app.OnGameThread(() =>
            {
                EngineInstance game = app.Engine.CreateNewInstance();
                IAssetCacheSystem cache = game.GetSystem<IAssetCacheSystem>();
                SceneFactory scenes = game.GetSystem<IAssetFactorySystem>().AssetFactory<SceneFactory>();
                ObjectHandle<Scene> first = scenes.CreateEmptyScene("First"), second = scenes.CreateEmptyScene("Second");
                EntityBase camera = new EntityBase("Camera", game);
                camera.AddComponent(new CTransform(game));
                camera.AddComponent(new Camera2D(20, 9, game));
                second.Ref.AddEntity(cache.RequestHandleForAsset(camera));
                EntityBase ui = new EntityBase("UI", game);
                CUIManager uiManager = new CUIManager(32, 18, null, game);
                ui.AddComponent(uiManager);
                CGameOverlayStateManager overlay = new CGameOverlayStateManager(uiManager.ScreenManager.Ref, null, game);
                ui.AddComponent(overlay);
                first.Ref.AddEntity(cache.RequestHandleForAsset(ui));
                game.AddScene(first.Ref.Name, first);
                game.SceneManager.SetActiveScene(first);
                game.Process();
                foreach (ulong level in new[] { first.Ref.SerializedAssetId, second.Ref.SerializedAssetId })
                {
                    overlay.TransitionToNewScene(level);
                    foreach (IThreadedAction action in game.GetSystem<IThreadingSyncSystem>().DequeueActions())
                    {
                        action.DoAction();
                    }
                }
                string name = game.SceneManager.ActiveScene.Ref.Name;
                game.UnloadScene(name);
                return name;
            });

            Assert.Equal("Second", shown);
        }

        /// <summary>
        /// A level with a side-scrolling camera: an NPC set to wander at speed 3 keeps within its
        /// wander distance (3) of where it stands over two seconds of play.
        /// </summary>
        [Fact]
        public void PlayAWanderingNPCUnderASideScrollingCamera()
        {
            float x = app.OnGameThread(() =>
            {
                EngineInstance game = app.Engine.CreateNewInstance();
                IAssetCacheSystem cache = game.GetSystem<IAssetCacheSystem>();
                ObjectHandle<Scene> scene = game.GetSystem<IAssetFactorySystem>().AssetFactory<SceneFactory>().CreateEmptyScene("Level");
                EntityBase camera = new EntityBase("Camera", game);
                camera.AddComponent(new CTransform(game));
                camera.AddComponent(new C2DFollowingCamera(game) { sideScrollingCamera = true });
                EntityBase npc = new EntityBase("NPC", game);
                npc.AddComponent(new CTransform(new Vector3(10, 5, 0), game));
                npc.AddComponent(new CSpriteAnimator(game));
                npc.AddComponent(new CPropertyBag(game));
                npc.AddComponent(new CRigidBody(1, 0, game));
                npc.AddComponent(new CRectangleCollider(new Vector2(-.45f, .45f), new Vector2(.45f, -.45f), game));
                CNPCBehavior behavior = new CNPCBehavior(game);
                npc.AddComponent(behavior);
                npc.GetComponent<CPropertyBag>().Ref.GetProperty<bool>(CNPCBehavior.PropertyNameWander).Value = true;
                npc.GetComponent<CPropertyBag>().Ref.GetProperty<int>(CNPCBehavior.PropertyBagNameMoveSpeed).Value = 3;
                scene.Ref.AddEntity(cache.RequestHandleForAsset(camera));
                scene.Ref.AddEntity(cache.RequestHandleForAsset(npc));

                game.AddScene(scene.Ref.Name, scene);
                game.SceneManager.SetActiveScene(scene);
                game.Process();
                behavior.LevelStart();
                var frames = new LoadedGameEngineRenderStateManager(app.Engine, game, LoadedGameEngineRenderStateManager.GameMode.PlayMode);
                TimeSpan step = TimeSpan.FromSeconds(1d / 60d);
                for (int i = 1; i <= 120; i++)
                {
                    frames.Update(new GameTime(step * i, step));
                }
                float at = npc.Transform.Ref.Position.X;
                game.UnloadScene(scene.Ref.Name);
                return at;
            });

            Assert.InRange(x, 7f, 13f);
        }
    }
}
