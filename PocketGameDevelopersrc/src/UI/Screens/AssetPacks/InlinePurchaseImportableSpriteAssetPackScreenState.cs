/*
 * States of an inline asset-pack purchase screen: loading, a failed load, a successful load split
 * by ownership, purchasing, and the purchase outcome.
 */
namespace PocketGameDeveloper.src.UI.Screens.AssetPacks {
    public enum InlinePurchaseImportableSpriteAssetPackScreenState {
        LoadingData,
        LoadingDataFailed,
        LoadingDataSuccessAndOwned,
        LoadingDataSuccessAndNotOwned,
        Purchasing,
        PurchaseSuccess,
        PurchaseFailure
    } 
}
