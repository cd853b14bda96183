/*
 * Declares an enum that tags where data came from, and a local cache interface. The cache covers
 * the IAP catalog, stores and inventory, localization manifests, asset pack catalogs, preview
 * images and downloaded asset pack zips. Reads return a bool and hand the entry back through an
 * out parameter; writes go through the Cache methods.
 */
using CaldaTra.AssetPacks;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;
using CaldaTra.Localization;
using System.IO;

namespace CaldaTra.Extended.Cloud.Common
{
    public enum CacheLocation
    {
        Cloud,
        LocalCache,
        /// <summary>
        /// Nothing came from a cache or the cloud.
        /// </summary>
        Error,
        /// <summary>
        /// Straight from a native store, which no cache stands in front of.
        /// </summary>
        NoCache,
        /// <summary>
        /// Web is an alias with the same value as Cloud, so the two compare equal and cannot be
        /// told apart at run time.
        /// </summary>
        Web = Cloud,
    }

    public interface ICloudCache
    {
        void Initialize(ICloudServiceSystem cloudService, ISystemProvider systemProvider);

        string GetPathToNewTempFile();

        /// <summary>
        /// The catalog and inventory are single entries, while stores are keyed by store id.
        /// </summary>
        bool TryGetIAPCatalogFromCache(out CloudLocalCacheResult<IAPCatalog> catalog);
        void CacheIAPCatalog(IAPCatalog toCache);
        bool TryGetIAPStoreFromCache(string storeId, out CloudLocalCacheResult<IAPStore> store);
        void CacheIAPStore(string storeId, IAPStore toCache);
        bool TryGetIAPInventoryFromCache(out CloudLocalCacheResult<IAPUserInventory> inventory);
        void CacheIAPInventory(IAPUserInventory inventory);

        /// <summary>
        /// Localization manifests are keyed by name and language code and stored under uint
        /// versions. One call reports the latest cached version, one reads a given version, and one
        /// reads the latest without a version argument.
        /// </summary>
        bool TryGetLatestVersionForLocalizationManifest(string manifestName, string manifestLanguageCode, out uint version);
        bool TryGetLocalizationManifestFromCache(string manifestName, string manifestLanguageCode, uint manifestVersion, out CloudLocalCacheResult<LocalizationManifest> manifest);
        bool TryGetLatestLocalizationManifestFromCache(string manifestName, string manifestLanguageCode, out CloudLocalCacheResult<LocalizationManifest> manifest);
        /// <summary>
        /// Caching takes only the manifest name, not a language code or version.
        /// </summary>
        void CacheLocalizationManifest(string manifestName, LocalizationManifest toCache);


        /// <summary>
        /// Asset pack catalogs follow the same versioned pattern, keyed by catalog name alone.
        /// </summary>
        bool TryGetLatestVersionForAssetPackCatalog(string catalogName, out uint version);
        bool TryGetAssetPackCatalogFromCache(string catalogName, uint version, out CloudLocalCacheResult<AssetPackCatalogMetadata> assetPackCatalog);
        bool TryGetLatestAssetPackCatalogFromCache(string catalogName, out CloudLocalCacheResult<AssetPackCatalogMetadata> assetPackCatalog);
        void CacheAssetPackCatalog(string catalogName, AssetPackCatalogMetadata toCache);

        /// <summary>
        /// Preview images are keyed by IAP id and passed as streams.
        /// </summary>
        bool TryGetPreviewImageFromCache(string iapId, out CloudLocalCacheResult<Stream> previewImage);
        void CachePreviewImage(string iapId, Stream toCache);

        /// <summary>
        /// Downloaded packs are found by pack id for the version and by metadata for the path.
        /// Caching a zip stream returns a string, and invalidation takes the same metadata.
        /// </summary>
        bool TryGetLatestVersionForDownloadedAssetPack(string assetPackId, out uint version);
        bool TryGetPathForDownloadedAssetPackFromCache(AssetPackMetadata metadata, out CloudLocalCacheResult<string> resultingPath);
        string CacheDownloadedAssetPackZip(AssetPackMetadata metadata, Stream zipStream);
        void InvalidateCachedDownloadedAssetPack(AssetPackMetadata metadata);
    }
}
