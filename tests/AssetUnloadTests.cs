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
    }
}
