/*
 * Loads a built-in XNA Effect through the NativeAssetFactory, wraps it in a Shader that has an
 * asset id chosen by the caller, registers it with the asset cache and logs the path. Initialize
 * must run before LoadBuiltinShader, because it fetches the native factory and the cache that the
 * method uses.
 */
using System;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework.Graphics;

namespace CaldaTra.Engine.AssetManagement
{
    public class ShaderFactory : AssetFactoryBase
    {
        NativeAssetFactory nativeAssetFactory;
        IAssetCacheSystem assetCache;
        public override string EmptyAssetName => "<NO-NAME SHADER>";

        public override void Initialize(ISystemProvider systemProvider)
        {
            base.Initialize(systemProvider);

            nativeAssetFactory = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<NativeAssetFactory>();
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
        }

        public ObjectHandle<Shader> LoadBuiltinShader(String effectPath, UInt64 shaderId)
        {
            var shader = new Shader(nativeAssetFactory.Load<Effect>(effectPath), ContentExporter);
            shader.SerializedAssetId = shaderId;

            var handle = assetCache.RequestHandleForAsset(shader);
            
            // Logs through the static LogSystem rather than through an ILogSystem fetched from the
            // provider.
            LogSystem.LogInfoSource("Loaded included shader {0}", "Assets", effectPath);

            return handle;
        }
    }
}
