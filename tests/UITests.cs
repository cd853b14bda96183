using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.Structures;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.SpriteViewingScreen;
using PocketGameDeveloper.src.UI.Screens.TUTRIAL.Screens;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    [Collection("Device")]
    public class UITests
    {
        private readonly App app;

        public UITests(App app)
        {
            this.app = app;
        }

        /// <summary>The screen that opens the app's confirm dialog: it keeps what comes back.</summary>
        private class Opener : ITransitionEventDataContext
        {
            public TransitionIntent Returned;

            public void TransitionReturnedWithIntentResult(TransitionIntent intent)
            {
                Returned = intent;
            }

            public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
            {
            }
        }

        /// <summary>
        /// A screen of a StackPanel holding a TextBlock and a Button, put on the app's screen stack,
        /// is laid out and drawn with the theme; a press and release, read from the mouse by the
        /// app's CUIManager, clicks the button, which opens the app's confirm dialog with an intent;
        /// tapping its Yes returns the intent, OK, to the opener.
        /// </summary>
        [Fact]
        public void ScreenLaysOutDrawsClicksAndGetsItsResult()
        {
            var engine = app.Engine;
            var ui = App.Field<CUIManager>(app.Game, "uiManager");
            var opener = new Opener();
            var intent = new TransitionIntent(91, "frame");
            var stack = new StackPanel(engine);
            var text = new TextBlock(engine);
            var button = new Button(engine);
            ConfirmActionScreen confirm = null;
            ObjectHandle<UIScreen> screen = null;
            int depth = 0;
            var draws = new List<DrawCommandBase>();

            void Tap(UIControl target) => app.OnGameThread(() =>
            {
                // CUIManager maps window pixels over the viewport onto the UI's units.
                Viewport view = engine.GetSystem<IGraphicsSystem>().Graphics.Viewport;
                int x = (int)(view.X + (target.ActualX + target.ActualWidth / 2) / app.Screens.Width * view.Width);
                int y = (int)(view.Y + (target.ActualY + target.ActualHeight / 2) / app.Screens.Height * view.Height);
                var up = new MouseState(x, y, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                var down = new MouseState(x, y, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                var time = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
                // The two frames of a tap as the engine's mouse snapshot holds them, each read by
                // CUIManager.Update and handed through the ScreenManager down to the controls.
                var mouse = engine.Input.RawMouse;
                mouse.PreviousState = up;
                mouse.CurrentState = down;
                ui.Update(time);
                mouse.PreviousState = down;
                mouse.CurrentState = up;
                ui.Update(time);
                mouse.PreviousState = up;
            });

            app.OnGameThread(() =>
            {
                stack.Direction = StackPanelDirection.Vertical;
                stack.X = 0.25f;
                stack.Y = 0.2f;
                stack.Width = 0.5f;
                stack.Height = 0.6f;
                text.Text = "Delete this frame?";
                text.Height = 0.4f;
                button.Height = 0.4f;
                button.UIStyleVariant = 3;
                stack.AddChild(text);
                stack.AddChild(button);
                stack.DataContext = opener;
                button.ButtonClicked += (sender, e) =>
                {
                    confirm = new ConfirmActionScreen(engine);
                    confirm.DataContext = new ConfirmActionVM("Delete this frame?", "trash", engine);
                    button.ScreenManager.Ref.TransitionToNewScreenForControl(confirm, null, null, intent);
                };
                screen = app.Screens.ActivateNewScreen();
                screen.Ref.AddChild(stack);
                app.Screens.TransitionTo(screen);
            });
            app.OnGameThread(() => screen.Ref.CalculateTextureRenderQuads(Matrix.Identity, new GameTime(), true, ref draws, ref depth));

            var inside = new RectangleFloat(0, 0, app.Screens.Width, app.Screens.Height);
            Assert.All(new UIControl[] { stack, text, button }, c =>
            {
                Assert.True(c.ActualWidth > 0 && c.ActualHeight > 0);
                Assert.True(inside.Contains(new Vector2(c.ActualX + c.ActualWidth, c.ActualY + c.ActualHeight)));
            });
            Assert.Equal(stack.ActualY, text.ActualY);
            Assert.Equal(text.ActualY + text.ActualHeight, button.ActualY, 3);
            Assert.True(button.BackgroundSkin.ReferenceIsValid);
            Assert.True(draws.Count >= 2);

            Tap(button);
            Assert.NotNull(confirm);
            Assert.Same(confirm, app.Shown().Last());
            Tap(((UIControl)confirm.Children[1]).Children.OfType<Button>().First());
            app.OnGameThread(() => app.Screens.TransitionBack(null, null, true));

            Assert.Same(intent, opener.Returned);
            Assert.Equal(TransitionIntentResult.Success, opener.Returned.IntentResult);
            Assert.Equal(1, opener.Returned.ResultValue);
            Assert.DoesNotContain(app.Screens.AllScreens, s => ReferenceEquals(s, screen));
        }

        /// <summary>
        /// A flow panel whose first row holds a tall child puts each later row right under the row
        /// before it, not under the tallest child so far.
        /// </summary>
        [Fact]
        public void FlowPanelRowsFollowThePreviousRow()
        {
            var flow = app.OnGameThread(() =>
            {
                var panel = new FlowPanel(app.Engine);
                foreach (float height in new[] { 0.5f, 0.1f, 0.1f })
                {
                    panel.AddChild(new UIControl(app.Engine) { Width = 0.6f, Height = height });
                }
                panel.Measure(new Vector2(100, 100));
                panel.Layout(Vector2.Zero, new Vector2(100, 100));
                return panel;
            });

            Assert.Equal(flow.Children[1].ActualY + flow.Children[1].ActualHeight, flow.Children[2].ActualY, 3);
        }

        /// <summary>
        /// A scroll panel inside another clips what it holds to its own rectangle, also when drawn
        /// again after the panels moved.
        /// </summary>
        [Fact]
        public void NestedScrollPanelClipsToItsOwnRectangle()
        {
            app.OnGameThread(() =>
            {
                var outer = new ScrollPanel(app.Engine);
                var inner = new ScrollPanel(app.Engine) { Width = 0.5f, Height = 0.5f };
                var lines = new PrimitiveRenderWidget(app.Engine);
                lines.LineSegmentsToDraw.Add(new PrimitiveRenderWidgetLineSegment(Vector2.Zero, Vector2.One, Color.White, Color.White));
                inner.AddChild(lines);
                outer.AddChild(inner);
                outer.Measure(new Vector2(100, 100));
                foreach (float x in new[] { 0f, 10f })
                {
                    var draws = new List<DrawCommandBase>();
                    int depth = 0;
                    outer.Layout(new Vector2(x, 0), new Vector2(100, 100));
                    outer.CalculateTextureRenderQuads(Matrix.Identity, new GameTime(), false, ref draws, ref depth);
                    Assert.Equal(new Vector4(x, 0, 0, 1), draws.Single().ScissorRectangleWorldTopLeft);
                    Assert.Equal(new Vector4(x + 50, -50, 0, 1), draws.Single().ScissorRectangleWorldBottomRight);
                }
            });
        }

        /// <summary>
        /// A sprite image panel 100 units square draws an 8x4 sprite in the sprite's shape: 100x50
        /// with its default fill, and 8x4 with Absolute.
        /// </summary>
        [Fact]
        public void SpriteImagePanelKeepsTheSpriteShape()
        {
            app.OnGameThread(() =>
            {
                var factories = app.Engine.GetSystem<IAssetFactorySystem>();
                var texture = factories.AssetFactory<TextureFactory>().CreateTexture(8, 4, new TextureSamplerKey(), Color.Red);
                var atlas = factories.AssetFactory<SpriteAtlasFactory>().CreateSprite(texture, Vector2.One, new Rectangle(0, 0, 8, 4));
                var panel = new SpriteImagePanel(app.Engine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(atlas.Ref.SpriteImages[0]), app.Engine);
                panel.Measure(new Vector2(100, 100));
                panel.Layout(Vector2.Zero, new Vector2(100, 100));
                foreach (var (fill, size) in new[] { (AspectRatioFillOptions.FillKeepRatio, new Vector2(100, 50)), (AspectRatioFillOptions.Absolute, new Vector2(8, 4)) })
                {
                    panel.ImageFillOptions = fill;
                    var draws = new List<DrawCommandBase>();
                    int depth = 0;
                    panel.CalculateTextureRenderQuads(Matrix.Identity, new GameTime(), true, ref draws, ref depth);
                    var world = (Matrix)((DrawCommandIndexedPrimitives)draws.Last()).MaterialPropertyBlocks[0].Ref.MaterialProperties["World"].BaseValue;
                    Assert.Equal(size, new Vector2(world.M11, world.M22));
                }
            });
        }

        /// <summary>
        /// The tutorial's play screen, shown with its PlayScreenModel, shows the model's conflict
        /// phrase.
        /// </summary>
        [Fact]
        public void TutorialPlayScreenShowsTheConflict()
        {
            var phrase = app.OnGameThread(() =>
            {
                var play = new PlayScreen(app.Engine);
                play.DataContext = new PlayScreenModel(app.Engine);
                return (TextBlock)play.Children[0].Children[0].Children[1];
            });

            Assert.Equal("This is the default phrase.", phrase.Text);
        }

        /// <summary>
        /// A platform button overlay made with only the provider, given a PlatformButtonOverlayModel,
        /// shows the NPC text set on that model through a binding of its parts.
        /// </summary>
        [Fact]
        public void PlatformOverlayShowsTheModelItIsGiven()
        {
            var text = app.OnGameThread(() =>
            {
                var overlay = new PlatformButtonOverlay(app.Engine);
                var line = new TextBlock(app.Engine);
                line.AddBinding(new DataBinding("UITextBlockText", PlatformButtonOverlayModel.PropertyNameTopDownNPCText, app.Engine));
                overlay.AddChild(line);
                var model = new PlatformButtonOverlayModel(app.Engine);
                model.NPCText = "Hello there";
                overlay.DataContext = model;
                overlay.Update(new GameTime());
                return line.Text;
            });

            Assert.Equal("Hello there", text);
        }

        /// <summary>
        /// Tapping a texture in the sprite strip opens a screen that knows that texture and game.
        /// </summary>
        [Fact]
        public void SpriteStripOpensTheTappedTexture()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            var model = new SpriteViewingModel();
            model.ThisGameProvider = app.Engine;
            var texture = app.OnGameThread(() => app.Engine.GetSystem<IAssetFactorySystem>().AssetFactory<TextureFactory>().CreateTexture(8, 8, new TextureSamplerKey(), Color.Red));
            model.AllTextures.Add(texture);
            var panel = app.OnGameThread(() =>
            {
                var strip = new SpriteViewingPanel(model, app.Engine);
                var screen = app.Screens.ActivateNewScreen();
                screen.Ref.AddChild(strip);
                app.Screens.TransitionTo(screen);
                return strip;
            });
            var tap = new ScreenLocationClickedArgs(app.Engine.Input, Vector2.Zero, Vector2.Zero);
            app.OnGameThread(() => typeof(Button).GetMethod("HandleClickTriggered", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(panel.Children[0].Children[1], new object[] { tap }));
            int screensOpen = app.Screens.AllScreens.Count;
            var opened = app.Screens.AllScreens.Last().Ref.DataContext as LoadSpriteEditorArgs;
            while (app.Screens.AllScreens.Count > screensBefore)
            {
                app.OnGameThread(() => app.Screens.TransitionBack());
            }

            Assert.Equal(screensBefore + 2, screensOpen);
            Assert.NotNull(opened);
            Assert.Same(texture.Ref, opened.TextureToLoad.Ref);
            Assert.Same(app.Engine, opened.LoadedGame);
        }
    }
}
