namespace CaldaTra.Engine.Systems
{
    /// <summary>
    /// Denotes a set of assets that are shared and builtin to all games as StrayPixel assets
    /// available for developers.
    /// </summary>
    public static class AssetCacheBuiltinIds
    {
        /// <summary>
        /// IDs for built-in shaders. They are fixed and sit at the bottom of the ID range, so IDs
        /// from RequestAssetId must not collide with them.
        /// </summary>
        public const ulong PrimitiveShaderId = 1;

        public const ulong BasicEffectShaderId = 2;

        public const ulong StrayComplexShaderId = 3;

        public const ulong BasicEffectPositionNormalTextureColorShaderId = 4;

        public const ulong BasicEffectPositionNormalTextureShaderId = 5;

        public const ulong BasicEffectPositionTextureShaderId = 6;
    }
}
