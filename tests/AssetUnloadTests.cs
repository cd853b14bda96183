using CaldaTra.Engine;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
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
            // Everything runs through app.OnGameThread, as the other tests do, so the engine
            // instance, cache and entity are made and used on the game thread.
            app.OnGameThread(() =>
            {
                EngineInstance game = app.Engine.CreateNewInstance();
                var cache = game.GetSystem<IAssetCacheSystem>();
                var entity = new EntityBase("Held", game);
                // Four separate handles to the same asset, so the check below covers more than the
                // first one.
                var handles = Enumerable.Range(0, 4).Select(i => cache.RequestHandleForAsset(entity)).ToList();

                cache.ForceUnload(entity);

                // Every handle must be invalid, not just most of them.
                Assert.All(handles, h => Assert.False(h.ReferenceIsValid));
                Assert.False(cache.IsLoadedAndCachedInMemory(entity.SerializedAssetId));
            });
        }
    }
}
