using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.Cameras;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.Platform;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    [Collection("Device")]
    public class SceneTests
    {
        private readonly App app;

        public SceneTests(App app)
        {
            this.app = app;
        }

        /// <summary>
        /// A game made as the app makes one (a new engine instance of Game1's engine loading a new
        /// game folder): a scene with a camera and a red animated sprite is saved, loaded back
        /// by a second instance from disk, and one frame of it draws the sprite in the middle.
        /// </summary>
        [Fact]
        public void SpriteSceneSavesLoadsBackAndDraws()
        {
            string gameName = "SceneGame " + Guid.NewGuid().ToString("N");
            var drive = new FileDriveTypeDefinition(FileDriveType.Base);
            app.OnGameThread(() =>
            {
                EngineInstance game = app.Engine.CreateNewInstance();
                var cache = game.GetSystem<IAssetCacheSystem>();
                var files = game.GetSystem<IFilePathSystem>();
                var factories = game.GetSystem<IAssetFactorySystem>();
                cache.LoadGame(gameName, true, drive);

                var texture = factories.AssetFactory<TextureFactory>().CreateTexture(8, 8, new TextureSamplerKey(), Color.Red);
                var atlas = factories.AssetFactory<SpriteAtlasFactory>().CreateSprite(texture, new Vector2(4, 4), new Rectangle(0, 0, 8, 8));
                cache.SaveAssetToDisk(texture, files.CreateAssetFileLocation<STexture>("Texture_0"));
                cache.SaveAssetToDisk(atlas, files.CreateAssetFileLocation<SpriteAtlas>("SpriteAtlas_0"));
                var animation = new SpriteAnimation("Idle", game);
                animation.AddFrame(new SpriteAnimationFrame(atlas.Ref.SpriteImages[0], .25f, game));
                cache.SaveAssetToDisk(animation, files.CreateAssetFileLocation<SpriteAnimation>("Idle"));

                var scene = factories.AssetFactory<SceneFactory>().CreateEmptyScene("Level 1");
                var cam = new EntityBase("MainCam", game);
                cam.AddComponent(new CTransform(new Vector3(0, 0, 11), game));
                cam.AddComponent(new Camera2D(16, 9, game));
                scene.Ref.AddEntity(cache.RequestHandleForAsset(cam));
                var player = new EntityBase("Player", game);
                player.AddComponent(new CTransform(new Vector3(1, -1, 0), game));
                player.AddComponent(new CSpriteRender(atlas.Ref.SpriteImages[0], game));
                player.AddComponent(new CSpriteAnimator(animation, game));
                scene.Ref.AddEntity(cache.RequestHandleForAsset(player));
                scene.Ref.BackgroundColor = Color.Black;
                cache.SaveAssetToDisk(scene, files.CreateAssetFileLocation<Scene>("Level 1"));
                cache.SaveGame();

                EngineInstance reloaded = app.Engine.CreateNewInstance();
                // a type met before the load takes an id that the saved game gives another type
                var types = reloaded.GetSystem<ITypeManifestSystem>();
                types.RetrieveIdByType(typeof(System.Text.StringBuilder));
                reloaded.GetSystem<IAssetCacheSystem>().LoadGame(gameName, false, drive);
                Assert.Equal(typeof(System.Text.StringBuilder), types.RetrieveTypeById(types.RetrieveIdByType(typeof(System.Text.StringBuilder))));
                Scene loaded = reloaded.GetSystem<IAssetCacheSystem>().LoadObject<Scene>(scene.SerializedReferenceId).Ref;
                Assert.NotSame(scene.Ref, loaded);
                Assert.Equal("Level 1", loaded.Name);
                Assert.Equal(Color.Black, loaded.BackgroundColor);
                Assert.Equal(new[] { "MainCam", "Player" }, loaded.Entities.Select(e => e.Ref.Name));
                // the camera asked for by its base type
                Assert.IsType<Camera2D>(loaded.Entities[0].Ref.GetComponent<CameraBase>().Ref);
                Assert.IsType<Camera2D>(loaded.Entities[0].Ref.GetComponentWithTag<CameraBase>(0).Ref);
                EntityBase loadedPlayer = loaded.Entities[1].Ref;
                Assert.Equal(new Vector3(1, -1, 0), loadedPlayer.GetComponent<CTransform>().Ref.Position);
                SpriteImage image = loadedPlayer.GetComponent<CSpriteRender>().Ref.SpriteToDraw.Ref;
                Assert.Equal(new Rectangle(0, 0, 8, 8), image.SourceRectangle);
                Assert.Equal(Color.Red, image.SourceAtlas.Texture.Ref.GetColorArrayReference()[0]);
                SpriteAnimation loadedAnimation = loadedPlayer.GetComponent<CSpriteAnimator>().Ref.DefaultAnimation.Ref;
                Assert.Equal("Idle", loadedAnimation.AnimationName);
                Assert.Equal(.25f, loadedAnimation.AnimationFrames.Single().Ref.FrameDuration);
                Assert.Equal(image.SerializedAssetId, loadedAnimation.AnimationFrames[0].Ref.FrameImage.SerializedReferenceId);

                reloaded.AddScene("Level 1", loaded.Entities[0].Ref.ParentScene);
                reloaded.Process();
                var device = app.Game.GraphicsDevice;
                reloaded.SetScreenResolution(device.Viewport.Width, device.Viewport.Height);
                reloaded.Update(new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1 / 60.0)));
                reloaded.Render(new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1 / 60.0)));
                var pixels = new Color[device.PresentationParameters.BackBufferWidth * device.PresentationParameters.BackBufferHeight];
                device.GetBackBufferData(pixels);
                Assert.Equal(Color.Black, pixels[0]);
                Assert.Equal(Color.Red, pixels[pixels.Length / 2 + device.PresentationParameters.BackBufferWidth / 2]);
                reloaded.UnloadScene("Level 1");

                // a copy of the player, not the first asset of the scene's group, gets a new id
                Assert.True(reloaded.GetSystem<IAssetCacheSystem>().TryLoadCopyOfObject(loadedPlayer.SerializedAssetId, out ObjectHandle copy));
                Assert.Equal("Player", ((EntityBase)copy.BaseRef).Name);
                Assert.NotEqual(loadedPlayer.SerializedAssetId, copy.SerializedReferenceId);

                // a metadata file that cannot be read is kept as it is, not replaced by an empty one
                string metadata = System.IO.Path.Combine(files.GameDirectory(), "GameMetadata.json");
                System.IO.File.WriteAllText(metadata, "{ broken");
                app.Engine.CreateNewInstance().GetSystem<IGameMetadataSystem>().SetLoadedGame(files.GameDirectory());
                Assert.Equal("{ broken", System.IO.File.ReadAllText(metadata));
            });
        }

        /// <summary>
        /// An animator given no default animation plays a two-frame jump once and then rests.
        /// </summary>
        [Fact]
        public void OneShotAnimationWithoutADefaultPlaysToItsEnd()
        {
            app.OnGameThread(() =>
            {
                EngineInstance game = app.Engine.CreateNewInstance();
                var factories = game.GetSystem<IAssetFactorySystem>();
                var texture = factories.AssetFactory<TextureFactory>().CreateTexture(8, 8, new TextureSamplerKey(), Color.Red);
                var atlas = factories.AssetFactory<SpriteAtlasFactory>().CreateSprite(texture, new Vector2(4, 4), new Rectangle(0, 0, 8, 8));
                var jump = new SpriteAnimation("Jump", game);
                jump.AddFrame(new SpriteAnimationFrame(atlas.Ref.SpriteImages[0], .25f, game));
                jump.AddFrame(new SpriteAnimationFrame(atlas.Ref.SpriteImages[0], .25f, game));
                var animator = new CSpriteAnimator(game);
                animator.StartAnimation(jump, true, false);
                animator.Update(.6f);
                Assert.True(animator.IsSleeping);
            });
        }

        /// <summary>
        /// A tile placed under a layer moves with the layer when the layer is moved.
        /// </summary>
        [Fact]
        public void MovedLayerCarriesItsTile()
        {
            app.OnGameThread(() =>
            {
                EngineInstance game = app.Engine.CreateNewInstance();
                var layer = new EntityBase("Layer", game);
                layer.AddComponent(new CTransform(game));
                var tile = new EntityBase("Tile", game);
                tile.AddComponent(new CTransform(game));
                CTransform at = tile.GetComponent<CTransform>().Ref;
                at.SetParent(layer.GetComponent<CTransform>());
                at.LocalPosition = new Vector3(2, 1, 0);
                layer.GetComponent<CTransform>().Ref.Position = new Vector3(5, 0, 0);
                Assert.Equal(new Vector3(7, 1, 0), at.Position);
            });
        }
    }
}
