/*
 * Holds the identifier string used for the default asset store.
 */
namespace PocketGameDeveloper.src.UI.Screens.AssetPacks {
    public static class AssetPackConstants {
        public const string DefaultAssetStoreId = "default_asset_store";
    }
}
