using System;
using System.Threading.Tasks;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;
using CaldaTra.UI.Widgets.Complex;

namespace CaldaTra.Extended.Cloud.Common
{
    /// <summary>
    /// Interface for platform-compatible In-App-Purchasing calls.
    /// Depends on an <see cref="ICloudServiceSystem"/> for cloud metadata, and auth credentials.
    /// </summary>
    public interface IInAppPurchasing
    {
        /// <summary>
        /// Raised for purchases that complete outside a PurchaseItem call, so listeners must not
        /// assume a request of their own is pending.
        /// </summary>
        event EventHandler<IAPPurchaseItemResult> OnOutOfBandPurchaseResolved;

        /// <summary>
        /// Must run before any other member, since every call relies on the cloud service for
        /// metadata and auth credentials.
        /// </summary>
        void Initialize(CaldaTra.Extended.Cloud.Common.ICloudServiceSystem cloudService, IAppLifecycleEvents appLifecycle, ISystemProvider systemProvider);

        /// <param name="requestedCacheLevel">Will consult with cache, optionally hitting cloud if necessary or forced.</param>
        /// <param name="loginBehavior">based on if we should prompt login, should we prompt login if it fails.</param>
        Task<CloudOperationResult<IAPCatalog>> GetCatalog(RequestedMinimumCacheLevel requestedCacheLevel = RequestedMinimumCacheLevel.FromCloudThisSession, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, ITaskReportingContext taskReporting = null);

        /// <param name="requestedCacheLevel">Will consult with cache, optionally hitting cloud if necessary or forced.</param>
        /// <param name="loginBehavior">based on if we should prompt login, should we prompt login if it fails.</param>
        Task<CloudOperationResult<IAPStore>> GetStore(string storeId, RequestedMinimumCacheLevel requestedCacheLevel = RequestedMinimumCacheLevel.FromCloudThisSession, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, ITaskReportingContext taskReporting = null);

        /// <param name="requestedCacheLevel">Will consult with cache, optionally hitting cloud if necessary or forced.</param>
        /// <param name="loginBehavior">based on if we should prompt login, should we prompt login if it fails.</param>
        Task<CloudOperationResult<IAPUserInventory>> GetUserInventory(RequestedMinimumCacheLevel requestedCacheLevel = RequestedMinimumCacheLevel.FromCloudImmediate, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, ITaskReportingContext taskReporting = null);

        /// <summary>
        /// Returns a stream rather than a cached object, so the caller owns it and must dispose it.
        /// </summary>
        Task<CloudOperationResult<System.IO.Stream>> GetPreviewImage(string itemId, string pathToCloudLocation, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, IDownloadProgressHandler downloadProgress = null, ITaskReportingContext reporting = null);

        /// <summary>
        /// Purchase an item, making sure that one can afford it.
        /// </summary>
        /// <param name="updateInventoryCacheWithResult">If true, will attempt to update the inventory cache locally to prevent a refresh.</param>
        /// <param name="validateCurrency">Should we check against the cached inventory first? If validateCurrency is true, yet updateInventoryCacheWithResult is false, we will be forced to see if our inventory is cached, or immediately act in error if it doesn't exist.</param>
        /// <param name="loginBehavior">based on if we should prompt login, should we prompt login if it fails.</param>
        Task<IAPPurchaseItemResult> PurchaseItem(IAPCatalogItem catalogItem, IAPStore storePurchasedFrom, IAPStoreItem toPurchase, IAPCurrencyValue currencyToPurchaseWith, bool validateCurrency = true, bool updateInventoryCacheWithResult = true, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, ITaskReportingContext reporting = null);

        /// <summary>
        /// Get all rewards from the <paramref name="adIdentifier"/> on the <paramref name="appId"/>.
        /// NOTE: this will return rewards the player has access to, but hasn't received yet.
        /// </summary>
        /// <param name="appId">The application by which these rewards are linked to</param>
        /// <param name="adIdentifier">The ad-placement that will grant the rewards</param>
        Task<CloudOperationResult<IAPRewardedAdPlacementDetails[]>> GetAvailableRewards(string appId, string adIdentifier, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, ITaskReportingContext reporting = null);
        /// <summary>
        /// report metadata on the server for analytic purposes.
        /// </summary>
        Task ReportRewardedAdStatus(string adIdentifier, string rewardIdentifier, IAPRewardedAdStatus adStatus, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, ITaskReportingContext reporting = null);

        /// <summary>
        /// Rewarded ad is complete, grant the player their Reward.
        /// </summary>
        Task<CloudOperationResult<IAPRewardedAdCompleteResult>> OnRewardedAdComplete(string adIdentifier, string rewardIdentifier, bool updatePlayerInventory = true, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, ITaskReportingContext reporting = null);
    }
}
