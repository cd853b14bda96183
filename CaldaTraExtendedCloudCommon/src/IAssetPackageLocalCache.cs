/*
 * Declares the local cache service for asset packs. It covers preview images, the pack catalog,
 * paths of downloaded packs, localized strings, and local data per pack. Every lookup is
 * asynchronous and returns a CloudOperationResult. Most lookups let the caller set a minimum cache
 * level, a login behaviour, a progress handler and a task reporting context. Initialize hands it
 * the cloud service and the system provider.
 */
using CaldaTra.AssetPacks;
using CaldaTra.Engine.Systems;
using CaldaTra.UI.Widgets.Complex;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace CaldaTra.Extended.Cloud.Common
{
    public interface IAssetPackageLocalCache
    {
        void Initialize(ICloudServiceSystem cloudService, ISystemProvider systemProvider);
        /// <summary>
        /// When options are omitted, the login is refreshed if it fails, and no progress handler or
        /// reporting context is used.
        /// </summary>
        Task<CloudOperationResult<byte[]>> GetPreviewImageForAssetPack(AssetPackMetadata assetPack, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, IDownloadProgressHandler downloadProgress = null, ITaskReportingContext taskReporting = null);
        Task<CloudOperationResult<AssetPackCatalogMetadata>> GetAssetPackCatalog(RequestedMinimumCacheLevel cacheLevel = RequestedMinimumCacheLevel.FromCloudThisSession, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, ITaskReportingContext taskReporting = null);
        Task<CloudOperationResult<string>> GetPathForLocallyDownloadedAssetPack(AssetPackMetadata assetPack, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, IDownloadProgressHandler downloadProgress = null, ITaskReportingContext taskReporting = null);

        /// <summary>
        /// Localized strings share the catalog's default cache level of FromCloudThisSession and
        /// also accept a progress handler.
        /// </summary>
        Task<CloudOperationResult<string>> GetLocalizedString(string key, RequestedMinimumCacheLevel cacheLevel = RequestedMinimumCacheLevel.FromCloudThisSession, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, IDownloadProgressHandler downloadProgress = null, ITaskReportingContext taskReporting = null);

        /// <summary>
        /// Unlike every other query here, this one takes no cache level, login, progress or
        /// reporting arguments.
        /// </summary>
        Task<CloudOperationResult<List<AssetPackLocalCacheData>>> GetOwnedAssetPacksBasedOnlyOnLocalCache();
        /// <summary>
        /// Catalog and inventory each get their own minimum cache level; forceInventoryCheck is a
        /// required flag that comes before them.
        /// </summary>
        Task<CloudOperationResult<List<AssetPackLocalCacheData>>> GetLocalDataForAssetPacks(bool forceInventoryCheck, RequestedMinimumCacheLevel catalogCacheData = RequestedMinimumCacheLevel.FromCloudThisSession, RequestedMinimumCacheLevel inventoryCacheData = RequestedMinimumCacheLevel.FromCloudThisSession, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, IDownloadProgressHandler downloadProgress = null, ITaskReportingContext taskReporting = null);
        /// <summary>
        /// Single-pack form of GetLocalDataForAssetPacks, with the same options and defaults.
        /// </summary>
        Task<CloudOperationResult<AssetPackLocalCacheData>> GetLocalDataForAssetPack(AssetPackMetadata assetPack, bool forceInventoryCheck, RequestedMinimumCacheLevel cacheLevel = RequestedMinimumCacheLevel.FromCloudThisSession, RequestedMinimumCacheLevel inventoryCacheData = RequestedMinimumCacheLevel.FromCloudThisSession, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, IDownloadProgressHandler downloadProgress = null, ITaskReportingContext taskReporting = null);
    }
}
