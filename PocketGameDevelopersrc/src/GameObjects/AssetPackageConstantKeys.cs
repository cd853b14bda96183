/*
 * Constant string keys for an asset package's name, type color, icon, description and filter key,
 * so every caller uses the same spelling.
 */
namespace PocketGameDeveloper.src.GameObjects {
    public static class AssetPackageConstantKeys {
		public const string PackName = "AssetPackName";
        public const string TypeColor = "AssetTypeColor";
        public const string AssetPackIcon = "AssetPackIcon";
        public const string AssetPackDesc = "AssetPackDesc";
        public const string AssetPackFilterKey = "AssetPackFilterKey";
    }
}
