using CaldaTra.Engine.Animation;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.GameObjects;
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using PocketGameDeveloper.src.UI.Screens.GameEditor;
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder;
using CaldaTra.Platform;
using CaldaTra.Structures;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    [Collection("Device")]
    public class SpriteEditorTests
    {
        private readonly App app;

        public SpriteEditorTests(App app)
        {
            this.app = app;
        }

        private ScreenLocationClickedArgs Click()
        {
            return new ScreenLocationClickedArgs(app.Engine.GetSystem<IInputSystem>(), Vector2.Zero, Vector2.Zero);
        }

        /// <summary>A tap on a button: its ButtonClicked event, as the input system raises it.</summary>
        private void Press(Button button)
        {
            var clicked = (EventHandler<ScreenLocationClickedArgs>)typeof(Button).GetField("ButtonClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(button);
            app.OnGameThread(() => clicked.Invoke(button, Click()));
        }

        /// <summary>The controls of the screens shown now, with all their descendants.</summary>
        private IEnumerable<UIControl> All()
        {
            var stack = new Stack<UIControl>(app.Shown());
            while (stack.Count > 0)
            {
                UIControl c = stack.Pop();
                yield return c;
                for (int i = 0; i < c.Children.Count; i++)
                {
                    if (c.Children[i] != null)
                    {
                        stack.Push(c.Children[i]);
                    }
                }
            }
        }

        /// <summary>The shown control whose event is bound to the named method of its DataContext.</summary>
        private UIControl Bound(string method)
        {
            var bindings = typeof(CaldaTra.Engine.Referencing.BaseObject).GetProperty("EventDataBindings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            return All().Last(c => ((List<CaldaTra.Engine.Binding.SimpleEventBinding>)bindings.GetValue(c)).Any(b => b.TargetMethodName == method));
        }

        /// <summary>Back out of the object overview, then the editor's back, "save and quit" confirmed.</summary>
        private void LeaveEditor(int screensBefore)
        {
            var overview = app.Shown().OfType<ObjectOverviewScreen>().SingleOrDefault();
            if (overview != null)
            {
                var back = Bound("BackArrowButton_ButtonClicked");
                app.OnGameThread(() => ((ObjectOverviewModel)overview.DataContext).BackArrowButton_ButtonClicked(back, Click()));
            }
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

        private LevelEditorVM CreateGame(string templateName)
        {
            var engine = app.Engine;
            var opening = (OpeningScreenModel)app.ShownAtStart.OfType<OpeningScreen>().Single().DataContext;
            app.OnGameThread(() => engine.GetSystem<CaldaTra.Platform.IFileSystemAccessor>().RequestDirectoryPermissions(CaldaTra.Platform.FileSystemLocationType.GlobalExternalDocuments));
            app.OnGameThread(() => opening.CreateGame(new Button(engine), null));
            var picker = (ExistingGamePickerModel)app.Shown().OfType<ExistingGamePickerScreen>().Last().DataContext;
            var owned = picker.GamesInDirectory.OfType<GamePickerOwnedGameContextModel>().Single();
            app.OnGameThread(() => owned.NewGameButton_ButtonClicked(new Button(engine), null));
            var templates = (GameTemplatePickerModel)app.Shown().OfType<GameTemplatePickerScreen>().Single().DataContext;
            app.OnGameThread(() =>
            {
                templates.AllGameTemplates.Single(t => t.TemplateName == templateName).HandleGameTemplateSelected(null, null);
                if (!templates.IncludeDefaultObjects)
                {
                    templates.HandleDefaultObjectsToggled(null, null);
                }
                templates.HandleSelectionConfirmed(null, null);
            });
            for (int i = 0; i < 200 && app.Shown().Any(c => c is CaldaTra.UI.Widgets.Complex.NotifyingRecursiveProgressBarPopup); i++)
            {
                Thread.Sleep(300);
            }
            return ((GameEditorModel)app.Shown().OfType<GameEditorScreen>().Last().DataContext).LevelEditorModel;
        }

        /// <summary>
        /// A "Hero" object in the open game: an entity with a sprite animator and a property bag,
        /// saved as a prefab, with one 16 px animation made through the sprite animation tool.
        /// </summary>
        private AvailableEntityVM AddHero(LevelEditorVM editor)
        {
            return app.OnGameThread(() =>
            {
                var game = editor.LoadedGameEngine;
                var cache = game.GetSystem<IAssetCacheSystem>();
                var files = game.GetSystem<IFilePathSystem>();
                var hero = new EntityBase("Hero", game);
                hero.AddComponent(new CTransform(Vector3.Zero, game));
                hero.AddComponent(new CPropertyBag(game));
                var prefab = new PrefabWrapper(cache.RequestHandleForAsset(hero), game);
                cache.SaveAssetToDisk(prefab, files.CreateAssetFileLocation<PrefabWrapper>("Prefab_Hero"));
                var tool = game.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(hero);
                tool.AssetDefaultFrameAnimation = 16;
                SpriteAnimation idle = tool.CreateAnimation("Idle");
                tool.AddNewFrameToAnimation(idle.SerializedAssetId);
                hero.AddComponent(new CSpriteAnimator(idle, game));
                cache.ResaveAsset(prefab);
                var available = new AvailableEntityVM(cache.RequestHandleForAsset(prefab), null, game);
                editor.setSelectedAvailableEntity(available);
                editor.goToObjectOverviewForSelected();
                return available;
            });
        }

        /// <summary>
        /// The object overview's "+", then "32 x 32" on the sprite selection screen: the sprite
        /// editor opens on the object's animation, now one blank 32 px frame.
        /// </summary>
        private ClickableImagePanelModel OpenSpriteEditor(LevelEditorVM editor)
        {
            AddHero(editor);
            var plus = Bound("AddNewSprite_ButtonClicked");
            app.OnGameThread(() => ((EntityTemplateModel)plus.DataContext).AddNewSprite_ButtonClicked(plus, Click()));
            var size32 = All().OfType<Button>().Single(b => b.DataContext is newSpriteButtonVM size && size.size == 32);
            var clicked = typeof(SpriteSelectionScreen).GetMethod("ButtonButton_ButtonClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            app.OnGameThread(() => clicked.Invoke(app.Shown().OfType<SpriteSelectionScreen>().Single(), new object[] { size32, Click() }));
            return (ClickableImagePanelModel)app.Shown().OfType<SpriteEditorPanel>().Single().DataContext;
        }

        /// <summary>A tap on the canvas at a pixel of the current frame, as the canvas reports it.</summary>
        private void Tap(ClickableImagePanelModel sprite, int x, int y, int toX = -1, int toY = -1)
        {
            Rectangle frame = sprite.CurrentAnimationFrameSourceRectangle;
            var from = new Point(frame.X + x, frame.Y + y);
            var to = toX < 0 ? from : new Point(frame.X + toX, frame.Y + toY);
            app.OnGameThread(() =>
            {
                sprite.ClickablePanel_ImageClicked(null, new ClickableImageClickedEventArgs(from));
                sprite.ClickablePanel_ImageReleased(null, new ClickableImageReleasedEventArgs(new List<Point> { from }, to));
            });
        }

        private static Color Pixel(ClickableImagePanelModel sprite, int x, int y)
        {
            Rectangle frame = sprite.CurrentAnimationFrameBaseRectangle;
            STexture atlas = sprite.CurrentAnimationFrameSourceTexture.Ref;
            return atlas.GetColorArrayReference()[(frame.Y + y) * atlas.Width + frame.X + x];
        }

        /// <summary>
        /// From the object overview to the sprite editor on a new 32 px sprite: an undo with
        /// nothing to undo changes nothing; a brush dot in black, a red fill around it (undone and
        /// redone); a second frame with a blue line; zoom 2 shows a quarter of the frame; the line
        /// moved down, the move still pending, then back saves the animation, and the game loaded
        /// again from disk shows the object's two frames.
        /// </summary>
        [Fact]
        public void DrawAnimateAndSave()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            LevelEditorVM editor = CreateGame("Platformer");
            ClickableImagePanelModel sprite = OpenSpriteEditor(editor);
            Assert.Equal(new Rectangle(0, 0, 32, 32), new Rectangle(0, 0, sprite.CurrentAnimationFrameBaseRectangle.Width, sprite.CurrentAnimationFrameBaseRectangle.Height));

            app.OnGameThread(() => sprite.ToolButtonClicked(ClickableImagePanelModel.BrushType.Undo));
            Assert.Equal(Color.Transparent, Pixel(sprite, 3, 3));
            Tap(sprite, 3, 3);
            app.OnGameThread(() =>
            {
                sprite.UIResponse_ColorPaletteColorChanged(this, new ColorPaletteColorChangedArgs(Color.Red));
                sprite.ToolButtonClicked(ClickableImagePanelModel.BrushType.FillBucket);
            });
            Tap(sprite, 10, 10);
            Color[] filled = { Pixel(sprite, 3, 3), Pixel(sprite, 0, 0), Pixel(sprite, 31, 31) };
            app.OnGameThread(() => sprite.ToolButtonClicked(ClickableImagePanelModel.BrushType.Undo));
            Color undone = Pixel(sprite, 31, 31);
            app.OnGameThread(() => sprite.ToolButtonClicked(ClickableImagePanelModel.BrushType.Redo));
            Assert.Equal(new[] { Color.Black, Color.Red, Color.Red }, filled);
            Assert.Equal(Color.Transparent, undone);
            Assert.Equal(Color.Red, Pixel(sprite, 31, 31));

            app.OnGameThread(() =>
            {
                sprite.CurrentAnimation.InsertFrame(1, 0.1f);
                sprite.UIResponse_ColorPaletteColorChanged(this, new ColorPaletteColorChangedArgs(Color.Blue));
                sprite.ToolButtonClicked(ClickableImagePanelModel.BrushType.Line);
            });
            Assert.Same(sprite.CurrentAnimation.AnimationFrames[1], sprite.CurrentAnimationFrame);
            Tap(sprite, 0, 16, 31, 16);
            Assert.Equal(new[] { Color.Blue, Color.Blue, Color.Transparent }, new[] { Pixel(sprite, 0, 16), Pixel(sprite, 31, 16), Pixel(sprite, 0, 0) });
            // a line, then a square, dragged just above the canvas draw nothing, and undoing them changes nothing
            foreach (var tool in new[] { ClickableImagePanelModel.BrushType.Line, ClickableImagePanelModel.BrushType.Square })
            {
                app.OnGameThread(() => sprite.ToolButtonClicked(tool));
                Tap(sprite, 3, 3, 3, -1);
                app.OnGameThread(() => sprite.ToolButtonClicked(ClickableImagePanelModel.BrushType.Undo));
            }
            Assert.Equal(new[] { Color.Blue, Color.Transparent }, new[] { Pixel(sprite, 0, 16), Pixel(sprite, 3, 3) });
            app.OnGameThread(() => sprite.SetZoomLevel(2, new Vector2(0.5f, 0.5f)));
            Assert.Equal(16, sprite.CurrentAnimationFrameSourceRectangle.Width);
            // a Move of the frame two pixels down, still pending when the editor is left, is saved too
            app.OnGameThread(() =>
            {
                sprite.SetZoomLevel(1, new Vector2(0.5f, 0.5f));
                sprite.ToolButtonClicked(ClickableImagePanelModel.BrushType.Move);
            });
            Tap(sprite, 5, 16, 5, 18);

            string folder = editor.LoadedGameEngine.GetSystem<IFilePathSystem>().GameDirectory();
            ulong heroId = sprite.SourceEntity.SerializedAssetId;
            app.OnGameThread(() => sprite.UI_BackButtonClicked(null, null));
            Assert.DoesNotContain(app.Shown(), c => c is SpriteEditorPanel);
            app.OnGameThread(() =>
            {
                var reloaded = app.Engine.CreateNewInstance();
                reloaded.GetSystem<IAssetCacheSystem>().LoadGame(Path.GetFileName(folder), false, new FileDriveTypeDefinition(FileDriveType.Base));
                EntityBase hero = reloaded.GetSystem<IAssetCacheSystem>().LoadObject<EntityBase>(heroId).Ref;
                SpriteAnimation idle = hero.GetComponent<CSpriteAnimator>().Ref.DefaultAnimation.Ref;
                Assert.Equal("Idle", idle.AnimationName);
                Assert.Equal(2, idle.AnimationFrames.Count);
                SpriteImage second = idle.AnimationFrames[1].Ref.FrameImage.Ref;
                Color[] pixels = second.SourceAtlas.Texture.Ref.GetColorArrayReference();
                Assert.Equal(Color.Blue, pixels[(second.SourceRectangle.Y + 18) * second.SourceAtlas.Texture.Ref.Width + second.SourceRectangle.X + 5]);
            });
            LeaveEditor(screensBefore);
        }

        /// <summary>
        /// The fill bucket on a blank 512 px canvas fills it to the far corner, and undo clears it.
        /// </summary>
        [Fact]
        public void FillOfALargeCanvas()
        {
            app.OnGameThread(() =>
            {
                var texture = app.Engine.GetSystem<IAssetFactorySystem>().AssetFactory<TextureFactory>().CreateTexture(512, 512, new TextureSamplerKey(), Color.Transparent);
                Color[] colors = texture.Ref.GetColorArrayReference();
                var fill = new FillBucketCommand(Tuple.Create(0, 0), 0, 512, 0, 512, 512, 512, ref colors, Color.Transparent, Color.Red, texture);
                fill.Excecute();
                Assert.Equal(Color.Red, colors[512 * 512 - 1]);
                fill.Undo();
                Assert.Equal(Color.Transparent, colors[512 * 512 - 1]);
            });
        }

        /// <summary>
        /// A brush stroke on the sixteenth frame, the last in the atlas's top row, dragged past the
        /// canvas's right edge leaves the first frame as it was; on the seventeenth frame, the
        /// first of the next row, the brush paints.
        /// </summary>
        [Fact]
        public void BrushAtTheAtlasEdges()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            LevelEditorVM editor = CreateGame("Platformer");
            ClickableImagePanelModel sprite = OpenSpriteEditor(editor);
            app.OnGameThread(() =>
            {
                for (int i = 1; i < 16; i++)
                {
                    sprite.CurrentAnimation.InsertFrame(i, 0.1f);
                }
            });
            Tap(sprite, 28, 3, 35, 3);
            STexture atlas = sprite.CurrentAnimationFrameSourceTexture.Ref;
            Assert.All(Enumerable.Range(0, 32 * 32), i => Assert.Equal(Color.Transparent, atlas.GetColorArrayReference()[i / 32 * atlas.Width + i % 32]));
            app.OnGameThread(() => sprite.CurrentAnimation.InsertFrame(16, 0.1f));
            Tap(sprite, 3, 3);
            Assert.Equal(Color.Black, Pixel(sprite, 3, 3));
            app.OnGameThread(() => sprite.UI_BackButtonClicked(null, null));
            LeaveEditor(screensBefore);
        }

        /// <summary>
        /// Sprite settings, Export: the atlas and preview PNGs and the .anims-j manifest land in
        /// ExportedAssets/gameId_assetId, which "Use Saved Sprite" then lists; Lock, with the
        /// player logged in, locks the sprite to that player, and a locked sprite is not exported
        /// again.
        /// </summary>
        [Fact]
        public void ExportShareAndLock()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            LevelEditorVM editor = CreateGame("Platformer");
            ClickableImagePanelModel sprite = OpenSpriteEditor(editor);
            Tap(sprite, 3, 3);
            var panel = app.Shown().OfType<SpriteEditorPanel>().Single();
            var open = typeof(SpriteEditorPanel).GetMethod("SpriteSettingsButton_ButtonClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            app.OnGameThread(() => open.Invoke(panel, new object[] { panel, Click() }));
            var export = Bound("ExportSpritesClick");
            var settings = (PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models.SpriteEditorSettingsModel)export.DataContext;
            app.OnGameThread(() => settings.ExportSpritesClick(export, Click()));

            string key = editor.LoadedGameEngine.GetSystem<IGameMetadataSystem>().UniqueGameId + "_" + sprite.SourceEntity.SerializedAssetId;
            string folder = Path.Combine(app.Engine.GetSystem<IFilePathSystem>().DefaultGameLocation(FileDriveType.Local), "ExportedAssets", key);
            var saved = app.OnGameThread(() => new ImportableSpritesModel(sprite.SourceEntity, editor.LoadedGameEngine, app.Engine));
            Thread.Sleep(500);
            Assert.Equal(new[] { key + "_Atlas_0.png", key + ".anims-j", "Preview.png" }.OrderBy(f => f), Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Contains(saved.ImportableSprites, s => s.PathToDirectory == folder);


            var lockButton = Bound("LockSpriteClicked");
            int screens = app.Screens.AllScreens.Count;
            app.OnGameThread(() => settings.LockSpriteClicked(lockButton, Click()));
            var tool = editor.LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(sprite.SourceEntity);
            Assert.True(settings.IsLoggedIn);
            Assert.Equal("LOCKED", settings.LockString);
            Assert.True(tool.isLockedByUser);
            Assert.Equal(settings.UserID, tool.owningUser);
            Directory.Delete(folder, true);
            app.OnGameThread(() => settings.ExportSpritesClick(export, Click()));
            Assert.False(Directory.Exists(folder));
            Assert.Equal(screens + 1, app.Screens.AllScreens.Count);
            // The popup and the settings screen closed, then the sprite editor's back.
            app.OnGameThread(() => app.Screens.TransitionBack(null, null, true));
            app.OnGameThread(() => app.Screens.TransitionBack(null, null, true));
            app.OnGameThread(() => sprite.UI_BackButtonClicked(null, null));
            LeaveEditor(screensBefore);
        }

        /// <summary>
        /// The Endless Runner's starter Running Player, not drawn yet: its object overview offers
        /// "+", whose screen has the four new sizes and, under "Use Saved Sprite", a sprite
        /// exported from another object; taking that one opens the sprite editor on it, and the
        /// player's animations are the imported one.
        /// </summary>
        [Fact]
        public void StarterObjectUsesASavedSprite()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            LevelEditorVM editor = CreateGame("Endless Runner");
            ClickableImagePanelModel hero = OpenSpriteEditor(editor);
            Tap(hero, 3, 3);
            var panel = app.Shown().OfType<SpriteEditorPanel>().Single();
            var open = typeof(SpriteEditorPanel).GetMethod("SpriteSettingsButton_ButtonClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            app.OnGameThread(() => open.Invoke(panel, new object[] { panel, Click() }));
            var export = Bound("ExportSpritesClick");
            app.OnGameThread(() => ((SpriteEditorSettingsModel)export.DataContext).ExportSpritesClick(export, Click()));
            string key = editor.LoadedGameEngine.GetSystem<IGameMetadataSystem>().UniqueGameId + "_" + hero.SourceEntity.SerializedAssetId;
            app.OnGameThread(() => app.Screens.TransitionBack(null, null, true));
            app.OnGameThread(() => hero.UI_BackButtonClicked(null, null));
            var back = Bound("BackArrowButton_ButtonClicked");
            app.OnGameThread(() => ((ObjectOverviewModel)back.DataContext).BackArrowButton_ButtonClicked(back, Click()));

            app.OnGameThread(() =>
            {
                editor.setSelectedAvailableEntity(editor.AvailableEntities.Single(e => e.Name == HorribleTemplateStaticClassOfDespair.ObjectTemplateName_RunningPlayer));
                editor.goToObjectOverviewForSelected();
            });
            var plus = Bound("AddNewSprite_ButtonClicked");
            Assert.True(plus.UIIsVisible);
            app.OnGameThread(() => ((EntityTemplateModel)plus.DataContext).AddNewSprite_ButtonClicked(plus, Click()));
            Assert.Equal(new[] { 8, 16, 32, 64 }, All().OfType<Button>().Select(b => b.DataContext).OfType<newSpriteButtonVM>().Select(b => b.size).OrderBy(n => n));
            Button saved = null;
            for (int i = 0; i < 50 && saved == null; i++)
            {
                Thread.Sleep(100);
                saved = All().OfType<Button>().FirstOrDefault(b => b.DataContext is ImportableSpriteAnimationCollectionModel m && m.PathToDirectory.EndsWith(key));
            }
            Press(saved);
            var player = (ClickableImagePanelModel)app.Shown().OfType<SpriteEditorPanel>().Single().DataContext;
            Assert.Equal(Color.Black, Pixel(player, 3, 3));
            var (idle, jump) = app.OnGameThread(() =>
            {
                EntityBase entity = player.SourceEntity;
                return (entity.GetComponent<CSpriteAnimator>().Ref.DefaultAnimation.Ref, entity.GetComponent<CPropertyBag>().Ref.GetProperty<CaldaTra.Engine.Referencing.ObjectHandle<SpriteAnimation>>(CRunningPlayer.PropertyBagNameJumpingAnimation).Value.Ref);
            });
            Assert.Same(player.CurrentAnimation.AnimationToPlay.Ref, idle);
            Assert.Same(idle, jump);
            app.OnGameThread(() => player.UI_BackButtonClicked(null, null));
            LeaveEditor(screensBefore);
        }

        /// <summary>
        /// Tools, frame options and animation options in the sprite editor: the eraser clears a
        /// brush dot; the palette's colour picker gives a colour that the square and the circle
        /// draw (on the canvas's texture too) and the eyedropper picks back; a second frame (0.1 s)
        /// shows as the active one and gets 0.2 s from its options, which its button shows, and
        /// their share button sends it as a PNG; the first frame is deleted; a new
        /// animation is renamed "Walk" and set to 11 fps in its options, and the list shows it;
        /// the game loaded again from disk keeps both animations.
        /// </summary>
        [Fact]
        public void AnimationAndFrameOptions()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            LevelEditorVM editor = CreateGame("Platformer");
            ClickableImagePanelModel sprite = OpenSpriteEditor(editor);
            Button Tool(ClickableImagePanelModel.BrushType type) => All().OfType<Button>().Last(b => b.DataContext is IndividualToolVM t && t.ToolType == type);
            Tap(sprite, 3, 3);
            Color dot = Pixel(sprite, 3, 3);
            Press(Tool(ClickableImagePanelModel.BrushType.Eraser));
            Tap(sprite, 3, 3);
            Assert.Equal(new[] { Color.Black, Color.Transparent }, new[] { dot, Pixel(sprite, 3, 3) });

            var panel = app.Shown().OfType<SpriteEditorPanel>().Single();
            // a tap another control has already taken opens no picker and leaves the colour button shown
            var colorClicked = App.Field<EventHandler<ScreenLocationClickedArgs>>(App.Field<Button>(panel, "colorButton"), "ButtonClicked");
            app.OnGameThread(() =>
            {
                var taken = Click();
                taken.InputSystem.Handled = true;
                colorClicked.Invoke(App.Field<Button>(panel, "colorButton"), taken);
                taken.InputSystem.Handled = false;
            });
            Assert.Empty(app.Shown().OfType<PocketGameDeveloper.src.UI.Screens.Modules.GenericColorPickerScreen>());
            Assert.True(App.Field<Button>(panel, "colorButton").IsVisible);
            Press(App.Field<Button>(panel, "colorButton"));
            var picker = app.Shown().OfType<PocketGameDeveloper.src.UI.Screens.Modules.GenericColorPickerScreen>().Single();
            Button swatch = All().OfType<Button>().First(b => b.DataContext is Color c && c != Color.Black && c.A == 255);
            Press(swatch);
            Press((Button)picker.closingButtonStack.Children[0]);
            Color picked = (Color)swatch.DataContext;
            Assert.Equal(picked, sprite.CurrentColor);
            Press(Tool(ClickableImagePanelModel.BrushType.Square));
            Tap(sprite, 2, 2, 8, 8);
            Press(Tool(ClickableImagePanelModel.BrushType.Circle));
            Tap(sprite, 20, 20, 20, 24);
            Color[] shown = app.OnGameThread(() =>
            {
                var texture = sprite.CurrentAnimationFrameSourceTexture.Ref.Texture;
                var data = new Color[texture.Width * texture.Height];
                texture.GetData(data);
                return data;
            });
            Rectangle frame = sprite.CurrentAnimationFrameBaseRectangle;
            Assert.Equal(picked, shown[(frame.Y + 20) * sprite.CurrentAnimationFrameSourceTexture.Ref.Width + frame.X + 20]);
            Assert.Equal(new[] { picked, picked, Color.Transparent, picked, picked, Color.Transparent }, new[] { Pixel(sprite, 2, 2), Pixel(sprite, 8, 5), Pixel(sprite, 9, 9), Pixel(sprite, 20, 20), Pixel(sprite, 23, 20), Pixel(sprite, 24, 24) });
            app.OnGameThread(() => sprite.UIResponse_ColorPaletteColorChanged(this, new ColorPaletteColorChangedArgs(Color.Blue)));
            Press(Tool(ClickableImagePanelModel.BrushType.Square));
            Press(Tool(ClickableImagePanelModel.BrushType.EyeDrop));
            Tap(sprite, 8, 8);
            Assert.Equal(picked, sprite.CurrentColor);
            Assert.Equal(ClickableImagePanelModel.BrushType.Square, sprite.brushTools.ListOfTools.Single(t => t.ToolSelected).ToolType);

            SpriteEditorAnimationModel idle = sprite.CurrentAnimationsCollection.AllAnimations[1];
            Press((Button)Bound("AddFrameAtEnd"));
            Assert.Equal(2, idle.AnimationFrames.Count);
            Button FrameButton(int i) => All().OfType<Button>().Single(b => b.DataContext == idle.AnimationFrames[i]);
            app.OnGameThread(() => { });
            Assert.Equal(new[] { Color.White, new Color(67, 76, 109) }, new[] { FrameButton(0).BackgroundSkinColor, FrameButton(1).BackgroundSkinColor });
            Press(FrameButton(1));
            Press((Button)Bound("frameOptions"));
            var duration = All().Select(c => c.DataContext).OfType<PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors.GenericFloatEditorVM>().Distinct().Single();
            app.OnGameThread(() => duration.UpButton_ButtonClicked(null, Click()));
            int sent = AndroidStandIn.Device.SentIntents.Count;
            Press((Button)Bound("DuplicatedButton_ButtonClicked"));
            string icon = Path.Combine(app.Engine.GetSystem<IFileSystemAccessor>().DefaultGameLocation(FileDriveType.AppData), "Icon.png");
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(icon).Take(4));
            Assert.Equal(sent + 1, AndroidStandIn.Device.SentIntents.Count);
            Button Exit<T>() => app.Shown().OfType<T>().Cast<UIControl>().Single().Children[0].Children.OfType<PocketGameDeveloper.src.UI.Screens.Modules.ExitButton>().Single().exitButton;
            Press(Exit<PocketGameDeveloper.src.UI.Screens.SpriteBuilder.ManageSprites.FrameOptionsScreen>());
            Assert.Equal("0.2", FrameButton(1).Children.OfType<TextBlock>().Single().Text);
            Press(FrameButton(0));
            Press((Button)Bound("frameOptions"));
            Press((Button)Bound("deleteButton_ButtonClicked"));
            var confirm = app.Shown().Select(c => c.DataContext).OfType<PocketGameDeveloper.src.UI.Screens.Modules.ConfirmActionVM>().Single();
            app.OnGameThread(() => confirm.ConfirmDelete_ButtonClicked(null, null));
            Assert.Single(idle.AnimationFrames);
            Assert.Equal(0.2f, idle.AnimationFrames[0].FrameDuration, 3);
            Assert.True(app.Shown().Last() is not PocketGameDeveloper.src.UI.Screens.SpriteBuilder.ManageSprites.FrameOptionsScreen);

            Press((Button)Bound("NewAnimationButton_ButtonClicked"));
            SpriteEditorAnimationModel walk = sprite.CurrentAnimationsCollection.AllAnimations.Last();
            Press(All().OfType<AnimationsPanel.AnimationAnimatedButton>().Single(b => b.AnimationModel == walk));
            Press((Button)Bound("AnimationButton_ContextSettings"));
            var options = (PocketGameDeveloper.src.UI.Screens.SpriteBuilder.ManageSprites.AnimationOptionsVM)app.Shown().OfType<PocketGameDeveloper.src.UI.Screens.SpriteBuilder.ManageSprites.AnimationOptionsScreen>().Single().DataContext;
            Environment.SetEnvironmentVariable("ANDROID_STANDIN_KEYBOARD_TEXT", "Walk");
            try
            {
                app.OnGameThread(() => options.RenameButton_ButtonClicked(null, Click()));
                for (int i = 0; i < 50 && options.AnimationName != "Walk"; i++)
                {
                    Thread.Sleep(100);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("ANDROID_STANDIN_KEYBOARD_TEXT", null);
            }
            app.OnGameThread(() => options.UpButton_ButtonClicked(null, Click()));
            Press(Exit<PocketGameDeveloper.src.UI.Screens.SpriteBuilder.ManageSprites.AnimationOptionsScreen>());
            Assert.Equal(new[] { "Idle", "Walk" }, sprite.CurrentAnimationsCollection.AllAnimations.Skip(1).Select(a => a.AnimationNameShort));
            Assert.Equal(11f, walk.CalculatedFPS, 3);
            Press((Button)Bound("AnimationButton_ContextSettings"));
            options = (PocketGameDeveloper.src.UI.Screens.SpriteBuilder.ManageSprites.AnimationOptionsVM)app.Shown().OfType<PocketGameDeveloper.src.UI.Screens.SpriteBuilder.ManageSprites.AnimationOptionsScreen>().Single().DataContext;
            app.OnGameThread(() => options.UpButton_ButtonClicked(null, Click()));
            Press(Exit<PocketGameDeveloper.src.UI.Screens.SpriteBuilder.ManageSprites.AnimationOptionsScreen>());
            app.OnGameThread(() => { });
            Assert.Equal(12f, walk.CalculatedFPS, 3);
            Assert.Equal((1f / 12f).ToString(), All().OfType<Button>().Single(b => b.DataContext == walk.AnimationFrames[0]).Children.OfType<TextBlock>().Single().Text);

            string folder = editor.LoadedGameEngine.GetSystem<IFilePathSystem>().GameDirectory();
            ulong heroId = sprite.SourceEntity.SerializedAssetId;
            app.OnGameThread(() => sprite.UI_BackButtonClicked(null, null));
            app.OnGameThread(() =>
            {
                var reloaded = app.Engine.CreateNewInstance();
                reloaded.GetSystem<IAssetCacheSystem>().LoadGame(Path.GetFileName(folder), false, new FileDriveTypeDefinition(FileDriveType.Base));
                EntityBase hero = reloaded.GetSystem<IAssetCacheSystem>().LoadObject<EntityBase>(heroId).Ref;
                var animations = reloaded.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(hero).AllAnimationsForThisEntity().Select(a => a.Ref).ToList();
                Assert.Equal(new[] { "Idle", "Walk" }, animations.Select(a => a.AnimationName));
                Assert.Equal(new[] { 1, 1 }, animations.Select(a => a.AnimationFrames.Count));
                Assert.Equal(0.2f, animations[0].AnimationFrames[0].Ref.FrameDuration, 3);
                Assert.Equal(1f / 12f, animations[1].AnimationFrames[0].Ref.FrameDuration, 3);
            });
            LeaveEditor(screensBefore);
        }
    }
}
