using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.AssetManagement
{
    /// <summary>
    /// Creates scene assets and registers them with the asset cache.
    /// </summary>
    public class SceneFactory : AssetFactoryBase
    {
        IAssetCacheSystem assetCache;
        ISystemProvider systemProvider;
        ILogSystem Log;

        public override string EmptyAssetName => "<NO-NAME SCENE>";

        public override void Initialize(ISystemProvider systemProvider)
        {
            base.Initialize(systemProvider);

            this.systemProvider = systemProvider;
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            Log = systemProvider.GetSystem<ILogSystem>();
        }

        /// <summary>
        /// A scene with the given name and no entities or prefab instances; it is not loaded in
        /// the engine yet.
        /// </summary>
        public ObjectHandle<Scene> CreateEmptyScene(string sceneName)
        {
            var scene = new Scene(sceneName, systemProvider);
            var sceneHandle = assetCache.RequestHandleForAsset(scene);

            Log.LogInfoSource("Created empty Scene {0} with name {1}", "Assets", scene.SerializedAssetId, sceneName);

            return sceneHandle;
        }
    }
}
