using CaldaTra.Engine;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.Cameras;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using Microsoft.Xna.Framework;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    [Collection("Device")]
    public class AssetUnloadTests
    {
        private readonly App app;

        public AssetUnloadTests(App app)
        {
            this.app = app;
        }

        /// <summary>A forced unload disposes every handle held to the asset, not every other one.</summary>
        [Fact]
        public void ForcedUnloadDisposesEveryHandle()
        {
            app.OnGameThread(() =>
            {
                EngineInstance game = app.Engine.CreateNewInstance();
                var cache = game.GetSystem<IAssetCacheSystem>();
                var entity = new EntityBase("Held", game);
                var handles = Enumerable.Range(0, 4).Select(i => cache.RequestHandleForAsset(entity)).ToList();

                cache.ForceUnload(entity);

                Assert.All(handles, h => Assert.False(h.ReferenceIsValid));
                Assert.False(cache.IsLoadedAndCachedInMemory(entity.SerializedAssetId));

                // a part unloaded on its own first leaves its entity a handle to nothing
                var shooter = new EntityBase("Shooter", game);
                var shot = new CTransform(Vector3.Zero, game);
                shooter.AddComponent(shot);
                var held = cache.RequestHandleForAsset(shooter);
                cache.ForceUnload(shot);
                cache.ForceUnload(shooter);
                Assert.False(held.ReferenceIsValid);
            });
        }

        /// <summary>
        /// A component given by its base type gets a handle of that type, a copy of an id the game
        /// has no place for answers false, and a deleted asset no longer held is no longer listed.
        /// </summary>
        [Fact]
        public void HandlesCopiesAndDeletesAnswerForTheirAsset()
        {
            app.OnGameThread(() =>
            {
                EngineInstance game = app.Engine.CreateNewInstance();
                var cache = game.GetSystem<IAssetCacheSystem>();
                cache.LoadGame("AssetGame " + Guid.NewGuid().ToString("N"), true, new FileDriveTypeDefinition(FileDriveType.Base));

                var cam = new EntityBase("MainCam", game);
                CameraBase camera = new Camera2D(16, 9, game);
                cam.AddComponent(camera);
                Assert.Same(camera, cam.GetComponent<CameraBase>().Ref);

                Assert.False(cache.TryLoadCopyOfObject(987654321ul, out ObjectHandle copy));
                Assert.Null(copy);

                var scene = game.GetSystem<IAssetFactorySystem>().AssetFactory<SceneFactory>().CreateEmptyScene("Level 2");
                cache.SaveAssetToDisk(scene, game.GetSystem<IFilePathSystem>().CreateAssetFileLocation<Scene>("Level 2"));
                ulong sceneId = scene.SerializedReferenceId;
                scene.DisposeHandle();
                cache.DeleteAsset(sceneId, typeof(Scene));
                Assert.DoesNotContain(sceneId, cache.AllAssetIdsOfType<Scene>());
            });
        }
    }
}
