/*
 * Keeps a local on-disk cache for cloud data under one root folder in the app's private storage.
 * It holds protobuf files for the IAP catalog, stores and player inventory, versioned localization
 * manifests and asset pack catalogs, PNG preview images, and unzipped asset pack downloads.
 * Initialize must run first, since it resolves every path and creates the folders. Versioned items
 * are written to per-version files. A CachedVersions index, loaded lazily and saved to its own
 * protobuf file, records which versions of each key are on disk and which is latest. A read that
 * fails to open or deserialize is logged to analytics and the bad file is deleted, so the next
 * read reports a miss.
 */
using System;
using System.IO;
using ProtoBuf;
using System.Collections.Generic;
using CaldaTra.Platform;
using CaldaTra.Localization;
using CaldaTra.AssetPacks;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;

namespace CaldaTra.Extended.Cloud.Common
{
    public class CloudCache : ICloudCache
    {
        /// <summary>
        /// Folder layout built in Initialize: CloudCache/ holds CachedVersions.proto, AssetPacks/
        /// (catalog files, PreviewImages/, DownloadedAssetPacks/), Localization/, IAP/ (catalog,
        /// inventory, Stores/) and Temp/.
        /// </summary>
        const string FolderNameForRootCache = "CloudCache";
        const string FolderNameForAssetPacksRoot = "AssetPacks";
        const string FolderNameForPreviewImageLocalCache = "PreviewImages";
        const string FolderNameForAssetPackFullDownloadLocalCache = "DownloadedAssetPacks";
        const string FolderNameForLocalizationManifests = "Localization";
        const string FolderNameForIAPCacheRoot = "IAP";
        const string FolderNameForIAPStores = "Stores";

        const string FolderNameForTemporaryFolder = "Temp";

        const string FileNameOfCachedVersion = "CachedVersions.proto";

        /// <summary>
        /// Placeholders are manifest name, language code and version; for example "Main", "en", 3
        /// gives Main_en_3_LocalizationManifest.proto.
        /// </summary>
        const string FileNameFormatOfLocalizationManifest = "{0}_{1}_{2}_LocalizationManifest.proto";
        const string KeyFormatOfLocalizationManifest = "{0}_{1}_LocalizationManifest"; // {0} = Manifest Name, {1} = Manifest Language Code
        /// <summary>
        /// Placeholders are catalog name then version, so "Store", 5 gives
        /// Store_5_AssetPackCatalog.proto. The matching key leaves out the version, so all versions
        /// share one entry in CachedVersions.
        /// </summary>
        const string FileNameFormatOfAssetPackageCatalog = "{0}_{1}_AssetPackCatalog.proto";
        const string KeyFormatOfAssetPackageCatalog = "{0}_AssetPackCatalog"; // {0} = Catalog Name

        const string FileNameIAPCatalog = "IAPCatalog.proto";
        const string FileNameFormatOfIAPStores = "{0}_IAPStore.proto"; // {0} = Storefront Id
        const string FileNameIAPPlayerInventory = "IAPPlayerInventory.proto";

        /// <summary>
        /// All paths below stay null until Initialize sets them, so every cache member depends on
        /// Initialize having run.
        /// </summary>
        string pathToRootCacheFolder;
        string pathToAssetPackCacheFolder;
        string pathToFolderForPreviewImages;
        string pathToFolderForAssetPackFullDownloads;
        string pathToFolderForLocalizationManifests;

        string pathToFolderForIAPCacheRoot;
        string pathToFolderForTempRoot;

        string pathToFileForCachedVersions;

        string pathToFileForIAPCatalog;
        string pathToFolderForIAPStores;
        string pathToFileForIAPInventory;

        /// <summary>
        /// These hold the full folder path joined with a file name format, so string.Format is
        /// applied to the whole path to fill in name, language and version.
        /// </summary>
        string pathToFileFormatForLocalizationManifests;
        string pathToFileFormatForAssetPackageCatalogs;

        ISystemProvider systemProvider;
        ICloudServiceSystem cloudSystem;
        IFileSystemAccessor fileSystem;
        IAnalyticsSystem analytics;
        /// <summary>
        /// Used only by GetPathToNewTempFile to pick numeric file names.
        /// </summary>
        Random random;

        /// <summary>
        /// Backing field for CachedVersions. It is null until the first access loads it, and after
        /// that every read and update works on this same instance.
        /// </summary>
        CachedVersions inMemoryCachedVersions;
        CachedVersions CachedVersions
        {
            get
            {
                if(inMemoryCachedVersions != null)
                {
                    return inMemoryCachedVersions;
                }

                // A missing file, or one that fails to deserialize (which also deletes it), falls
                // through to a fresh empty index instead of an error.
                if (TryGetLocalFileAsProtoBufType<CachedVersions>(pathToFileForCachedVersions, out CloudLocalCacheResult<CachedVersions> versionResult) == true
                    && versionResult.WasSuccess == true)
                {
                    inMemoryCachedVersions = versionResult.Result;
                }
                else
                {
                    inMemoryCachedVersions = new CachedVersions();
                }

                return inMemoryCachedVersions;
            }
        }

        /// <summary>
        /// Only seeds the random generator; Initialize does the rest of the setup.
        /// </summary>
        public CloudCache()
        {
            random = new Random();
        }

        /// <summary>
        /// Stores the services and resolves the file system and analytics systems from the
        /// provider. It then builds every cache path and creates any missing folders. Must be
        /// called before any other member.
        /// </summary>
        public void Initialize(ICloudServiceSystem cloudSystem, ISystemProvider systemProvider)
        {
            this.cloudSystem = cloudSystem;
            this.systemProvider = systemProvider;

            fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();
            analytics = systemProvider.GetSystem<IAnalyticsSystem>();

            // All cache content lives under a CloudCache folder inside the app-private folder
            // returned by the file system accessor.
            pathToRootCacheFolder = Path.Combine(fileSystem.GetAppPrivateFolderPath("Pocket Game Developer"), FolderNameForRootCache);
            pathToAssetPackCacheFolder = Path.Combine(pathToRootCacheFolder, FolderNameForAssetPacksRoot);
            pathToFolderForPreviewImages = Path.Combine(pathToAssetPackCacheFolder, FolderNameForPreviewImageLocalCache);
            pathToFolderForAssetPackFullDownloads = Path.Combine(pathToAssetPackCacheFolder, FolderNameForAssetPackFullDownloadLocalCache);
            pathToFolderForLocalizationManifests = Path.Combine(pathToRootCacheFolder, FolderNameForLocalizationManifests);

            pathToFolderForIAPCacheRoot = Path.Combine(pathToRootCacheFolder, FolderNameForIAPCacheRoot);
            pathToFolderForTempRoot = Path.Combine(pathToRootCacheFolder, FolderNameForTemporaryFolder);

            pathToFileForCachedVersions = Path.Combine(pathToRootCacheFolder, FileNameOfCachedVersion);
            pathToFileForIAPCatalog = Path.Combine(pathToFolderForIAPCacheRoot, FileNameIAPCatalog);
            pathToFileForIAPInventory = Path.Combine(pathToFolderForIAPCacheRoot, FileNameIAPPlayerInventory);
            pathToFolderForIAPStores = Path.Combine(pathToFolderForIAPCacheRoot, FolderNameForIAPStores);

            pathToFileFormatForLocalizationManifests = Path.Combine(pathToFolderForLocalizationManifests, FileNameFormatOfLocalizationManifest);
            pathToFileFormatForAssetPackageCatalogs = Path.Combine(pathToAssetPackCacheFolder, FileNameFormatOfAssetPackageCatalog);

            // Each folder is created only when absent, so calling Initialize again leaves existing
            // cached files in place.
            if (fileSystem.DirectoryExists(pathToRootCacheFolder) == false)
            {
                fileSystem.CreateDirectory(pathToRootCacheFolder);
            }

            if (fileSystem.DirectoryExists(pathToFolderForPreviewImages) == false)
            {
                fileSystem.CreateDirectory(pathToFolderForPreviewImages);
            }

            if (fileSystem.DirectoryExists(pathToFolderForAssetPackFullDownloads) == false)
            {
                fileSystem.CreateDirectory(pathToFolderForAssetPackFullDownloads);
            }

            if (fileSystem.DirectoryExists(pathToFolderForLocalizationManifests) == false)
            {
                fileSystem.CreateDirectory(pathToFolderForLocalizationManifests);
            }

            if (fileSystem.DirectoryExists(pathToFolderForIAPCacheRoot) == false)
            {
                fileSystem.CreateDirectory(pathToFolderForIAPCacheRoot);
            }

            if (fileSystem.DirectoryExists(pathToFolderForTempRoot) == false)
            {
                fileSystem.CreateDirectory(pathToFolderForTempRoot);
            }

            if (fileSystem.DirectoryExists(pathToFolderForIAPStores) == false)
            {
                fileSystem.CreateDirectory(pathToFolderForIAPStores);
            }
        }

        /// <summary>
        /// Picks a random name from 0 to 9999 in Temp and redraws while a file of that name exists,
        /// then returns the path. The file itself is not created here.
        /// </summary>
        public string GetPathToNewTempFile()
        {
            string folder = pathToFolderForTempRoot;
            string path = random.Next(0, 10000).ToString();

            string finalPath = Path.Combine(folder, path);
            while (fileSystem.FileExists(finalPath, new FileDriveTypeDefinition(default(FileDriveType))))
            {
                path = random.Next(0, 10000).ToString();
                finalPath = Path.Combine(folder, path);
            }

            return finalPath;
        }

        /// <summary>
        /// The IAP catalog, stores and inventory are single unversioned files. Each Cache call
        /// overwrites them, and none is recorded in CachedVersions.
        /// </summary>
        public bool TryGetIAPCatalogFromCache(out CloudLocalCacheResult<IAPCatalog> catalog)
        {
            return TryGetLocalFileAsProtoBufType(pathToFileForIAPCatalog, out catalog);
        }
        public void CacheIAPCatalog(IAPCatalog toCache)
        {
            CacheProtoFile(pathToFileForIAPCatalog, toCache);
        }

        /// <summary>
        /// For store id "main" this gives IAP/Stores/main_IAPStore.proto, so each storefront has
        /// its own file.
        /// </summary>
        private string BuildPathForStoreFile(string storeId)
        {
            string fileName = string.Format(FileNameFormatOfIAPStores, storeId);
            return Path.Combine(pathToFolderForIAPStores, fileName);
        }
        public bool TryGetIAPStoreFromCache(string storeId, out CloudLocalCacheResult<IAPStore> store)
        {
            return TryGetLocalFileAsProtoBufType(BuildPathForStoreFile(storeId), out store);
        }
        public void CacheIAPStore(string storeId, IAPStore toCache)
        {
            CacheProtoFile(BuildPathForStoreFile(storeId), toCache);
        }

        public bool TryGetIAPInventoryFromCache(out CloudLocalCacheResult<IAPUserInventory> inventory)
        {
            return TryGetLocalFileAsProtoBufType(pathToFileForIAPInventory, out inventory);
        }
        public void CacheIAPInventory(IAPUserInventory inventory)
        {
            CacheProtoFile(pathToFileForIAPInventory, inventory);
        }

        /// <summary>
        /// The key omits the version, so all versions of one manifest and language share an entry
        /// in CachedVersions, while file paths include the version.
        /// </summary>
        private string BuildLocalizationManifestKeyWithoutVersion(string manifestName, string manifestLanguageCode)
        {
            return string.Format(KeyFormatOfLocalizationManifest, manifestName, manifestLanguageCode);
        }
        private string BuildLocalizationManifestFilePath(string manifestName, string manifestLanguageCode, uint version)
        {
            return string.Format(pathToFileFormatForLocalizationManifests, manifestName, manifestLanguageCode, version);
        }
        /// <summary>
        /// Reads the index, not the disk. Returns false with version 0 when no version of this name
        /// and language has been recorded.
        /// </summary>
        public bool TryGetLatestVersionForLocalizationManifest(string manifestName, string manifestLanguageCode, out uint version)
        {
            string key = BuildLocalizationManifestKeyWithoutVersion(manifestName, manifestLanguageCode);
            return CachedVersions.TryGetLatestVersionForKey(key, out version);
        }
        public bool TryGetLocalizationManifestFromCache(string manifestName, string manifestLanguageCode, uint manifestVersion, out CloudLocalCacheResult<LocalizationManifest> manifest)
        {
            string path = BuildLocalizationManifestFilePath(manifestName, manifestLanguageCode, manifestVersion);
            return TryGetLocalFileAsProtoBufType(path, out manifest);
        }
        /// <summary>
        /// Looks up the latest recorded version and reads that file. If the index has a version but
        /// the file is gone or unreadable, the returned result reports that failure.
        /// </summary>
        public bool TryGetLatestLocalizationManifestFromCache(string manifestName, string manifestLanguageCode, out CloudLocalCacheResult<LocalizationManifest> manifest)
        {
            uint version = 0;
            if (TryGetLatestVersionForLocalizationManifest(manifestName, manifestLanguageCode, out version) == true)
            {
                string path = BuildLocalizationManifestFilePath(manifestName, manifestLanguageCode, version);
                return TryGetLocalFileAsProtoBufType(path, out manifest);
            }
            else
            {
                manifest = new CloudLocalCacheResult<LocalizationManifest>(null, false, "No value in cache");
                return false;
            }
        }
        /// <summary>
        /// The language code and version come from the manifest itself, so the same name in
        /// different languages goes to separate files and index keys.
        /// </summary>
        public void CacheLocalizationManifest(string manifestName, LocalizationManifest toCache)
        {
            string path = BuildLocalizationManifestFilePath(manifestName, toCache.LanguageCode, toCache.Version);
            string key = BuildLocalizationManifestKeyWithoutVersion(manifestName, toCache.LanguageCode);
            
            // The index is updated only after the file write succeeds, and the index file is
            // rewritten only when this version was not already recorded. Re-caching the same
            // version overwrites the file without touching the index.
            if (CacheProtoFile(path, toCache) == true && CachedVersions.UpdateWithLatestCachedVersion(key, toCache.Version) == true)
            {
                SerializeCachedVersions();
            }
        }

        private string BuildAssetPackCatalogKeyWithoutVersion(string catalogName)
        {
            return string.Format(KeyFormatOfAssetPackageCatalog, catalogName);
        }
        private string BuildAssetPackCatalogFilePath(string catalogName, uint version)
        {
            return string.Format(pathToFileFormatForAssetPackageCatalogs, catalogName, version);
        }

        public bool TryGetLatestVersionForAssetPackCatalog(string catalogName, out uint version)
        {
            string key = BuildAssetPackCatalogKeyWithoutVersion(catalogName);
            return CachedVersions.TryGetLatestVersionForKey(key, out version);
        }

        public bool TryGetAssetPackCatalogFromCache(string catalogName, uint version, out CloudLocalCacheResult<AssetPackCatalogMetadata> assetPackCatalog)
        {
            string path = BuildAssetPackCatalogFilePath(catalogName, version);
            return TryGetLocalFileAsProtoBufType(path, out assetPackCatalog);
        }

        /// <summary>
        /// Same pattern as the localization lookup: index first, then the versioned file, with a
        /// "No value in cache" result when the index has no entry.
        /// </summary>
        public bool TryGetLatestAssetPackCatalogFromCache(string catalogName, out CloudLocalCacheResult<AssetPackCatalogMetadata> assetPackCatalog)
        {
            uint version = 0;
            if (TryGetLatestVersionForAssetPackCatalog(catalogName, out version) == true)
            {
                string path = BuildAssetPackCatalogFilePath(catalogName, version);
                return TryGetLocalFileAsProtoBufType(path, out assetPackCatalog);
            }
            else
            {
                assetPackCatalog = new CloudLocalCacheResult<AssetPackCatalogMetadata>(null, false, "No value in cache");
                return false;
            }
        }

        public void CacheAssetPackCatalog(string catalogName, AssetPackCatalogMetadata toCache)
        {
            string path = BuildAssetPackCatalogFilePath(catalogName, toCache.Version);
            string key = BuildAssetPackCatalogKeyWithoutVersion(catalogName);

            // As with manifests, a failed write leaves the index unchanged, and only a newly
            // recorded version causes the index file to be saved.
            if (CacheProtoFile(path, toCache) == true && CachedVersions.UpdateWithLatestCachedVersion(key, toCache.Version) == true)
            {
                SerializeCachedVersions();
            }
        }

        /// <summary>
        /// Preview images are keyed by IAP id alone and stored as &lt;id&gt;.png with no version,
        /// so a new image for the same id overwrites the old one.
        /// </summary>
        private string BuildPathForPreviewImage(string iapId)
        {
            return Path.Combine(pathToFolderForPreviewImages, iapId + ".png");
        }
        public bool TryGetPreviewImageFromCache(string iapId, out CloudLocalCacheResult<Stream> previewImage)
        {
            string path = BuildPathForPreviewImage(iapId);
            return TryGetLocalFileAsStream(path, out previewImage);
        }
        /// <summary>
        /// Copies from the stream's current position to its end; the caller keeps toCache and
        /// disposes it. A write failure is logged and not reported back.
        /// </summary>
        public void CachePreviewImage(string iapId, Stream toCache)
        {
            string path = BuildPathForPreviewImage(iapId);
            CacheStream(path, toCache);
        }

        /// <summary>
        /// Lowercases the pack id and uses it twice: id "ABC" at version 4 gives
        /// DownloadedAssetPacks/abc/4/abc, the id-named folder inside the unzipped content.
        /// </summary>
        private string BuildPathForDownloadedAssetPack(AssetPackMetadata metadata)
        {
            string packIdForCache = metadata.AssetPackId.ToString().ToLower();
            return Path.Combine(pathToFolderForAssetPackFullDownloads, packIdForCache, metadata.Version.ToString(), packIdForCache);
        }
        /// <summary>
        /// The key is built from the id string exactly as passed; the caching and invalidating
        /// methods pass the lowercased id.
        /// </summary>
        private string BuildDownloadedAssetPackKey(string assetPackId)
        {
            return assetPackId + "_AssetPack";
        }
        /// <summary>
        /// Reads only the index. To match entries recorded by CacheDownloadedAssetPackZip, the
        /// caller passes the id in the same lowercased form.
        /// </summary>
        public bool TryGetLatestVersionForDownloadedAssetPack(string assetPackId, out uint version)
        {
            string key = BuildDownloadedAssetPackKey(assetPackId);
            return CachedVersions.TryGetLatestVersionForKey(key, out version);
        }
        /// <summary>
        /// Checks only that the inner id-named folder exists for this exact version, without
        /// consulting the version index. On a miss the path is an empty string.
        /// </summary>
        public bool TryGetPathForDownloadedAssetPackFromCache(AssetPackMetadata metadata, out CloudLocalCacheResult<string> resultingPath)
        {
            string path = BuildPathForDownloadedAssetPack(metadata);
            if (fileSystem.DirectoryExists(path) == true)
            {
                resultingPath = new CloudLocalCacheResult<string>(path, true);
                return true;
            }
            else
            {
                resultingPath = new CloudLocalCacheResult<string>(string.Empty, false, "Cached folder doesn't exist");
                return false;
            }
        }
        /// <summary>
        /// Unzips into DownloadedAssetPacks/&lt;id&gt;/&lt;version&gt;, records the version and
        /// returns the inner &lt;id&gt; folder path. Returns an empty string if unzipping failed.
        /// The index file is saved only when this version is new.
        /// </summary>
        public string CacheDownloadedAssetPackZip(AssetPackMetadata metadata, Stream zipStream)
        {
            string packIdForCache = metadata.AssetPackId.ToString().ToLower();

            string rootPath = Path.Combine(pathToFolderForAssetPackFullDownloads, packIdForCache, metadata.Version.ToString());
            string key = BuildDownloadedAssetPackKey(packIdForCache);

            bool cachedZipFolder = CacheZipStream(rootPath, zipStream);
            if (cachedZipFolder == true)
            {
                if (CachedVersions.UpdateWithLatestCachedVersion(key, metadata.Version) == true)
                {
                    SerializeCachedVersions();
                }

                // The returned folder exists only if the zip's content contains a top-level folder
                // named after the lowercased id, which is what
                // TryGetPathForDownloadedAssetPackFromCache later checks.
                return Path.Combine(rootPath, packIdForCache);
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Asks the file system to delete the version folder's contents and drops this version from
        /// the index. If it was the latest, the next highest remaining version becomes latest. The
        /// index file is saved only when the version had been recorded.
        /// </summary>
        public void InvalidateCachedDownloadedAssetPack(AssetPackMetadata metadata)
        {
            string packIdForCache = metadata.AssetPackId.ToString().ToLower();
            string rootPath = Path.Combine(pathToFolderForAssetPackFullDownloads, packIdForCache, metadata.Version.ToString());
            string key = BuildDownloadedAssetPackKey(packIdForCache);

            fileSystem.SafeDeleteDirectoryContents(rootPath, true);
            if (CachedVersions.RemoveCachedVersion(key, metadata.Version) == true)
            {
                SerializeCachedVersions();
            }
        }

        /// <summary>
        /// On success this returns an open stream that the caller must dispose. After a read
        /// exception it logs, deletes the file and sets the out value to null rather than a failed
        /// result, so callers check the return value first.
        /// </summary>
        private bool TryGetLocalFileAsStream(string path, out CloudLocalCacheResult<Stream> stream)
        {
            if (fileSystem.FileExists(path, new FileDriveTypeDefinition(default(FileDriveType))) == true)
            {
                try
                {
                    Stream s = fileSystem.FileReadStream(path, new FileDriveTypeDefinition(default(FileDriveType)));
                    stream = new CloudLocalCacheResult<Stream>(s, true);
                    return true;
                }
                catch (Exception e)
                {
                    string msg = "Exception encountered trying to get stream from cache";
                    analytics.CrashLog(msg);
                    analytics.CrashRecordException(e);

                    InvalidateCachedBlob(path);
                    stream = null;
                    return false;
                }
            }
            else
            {
                stream = new CloudLocalCacheResult<Stream>(null, false, "Blob didn't exist");
                return false;
            }
        }
        /// <summary>
        /// Opens and deserializes the file with protobuf-net, disposing the stream before
        /// returning. Any exception while opening or deserializing is logged and the file is
        /// deleted, so a corrupt entry becomes a plain miss on the next call.
        /// </summary>
        private bool TryGetLocalFileAsProtoBufType<T>(string path, out CloudLocalCacheResult<T> deserialized)
        {
            if(fileSystem.FileExists(path, new FileDriveTypeDefinition(default(FileDriveType))) == true)
            {
                try
                {
                    using (Stream s = fileSystem.FileReadStream(path, new FileDriveTypeDefinition(default(FileDriveType))))
                    {
                        T deserializedObject = Serializer.Deserialize<T>(s);
                        deserialized = new CloudLocalCacheResult<T>(deserializedObject, true);
                        return true;
                    }
                }
                catch (Exception e)
                {
                    string msg = $"Exception encountered trying to get local file as type {typeof(T)}";
                    analytics.CrashLog(msg);
                    analytics.CrashRecordException(e);
                    InvalidateCachedFile<T>(path);
                    deserialized = new CloudLocalCacheResult<T>(default(T), false, msg);
                    return false;
                }
            }
            else
            {
                deserialized = new CloudLocalCacheResult<T>(default(T), false, "File didn't exist");
                return false;
            }
        }

        /// <summary>
        /// Creates the parent folder if needed, serializes toCache into a write stream and returns
        /// true. Any exception is logged and returned as false, which callers use to skip index
        /// updates.
        /// </summary>
        private bool CacheProtoFile<T>(string pathToFile, T toCache)
        {
            try
            {
                string directory = fileSystem.DirectoryNameFromPath(pathToFile);
                if(fileSystem.DirectoryExists(directory) == false)
                {
                    fileSystem.CreateDirectory(directory);
                }

                using (Stream s = fileSystem.FileWriteStream(pathToFile, new FileDriveTypeDefinition(default(FileDriveType))))
                {
                    Serializer.Serialize<T>(s, toCache);
                    return true;
                }
            }
            catch (Exception e)
            {
                string msg = $"Failure while trying to cache file of type {typeof(T)}";
                analytics.CrashLog(msg);
                analytics.CrashRecordException(e);
            }
            return false;
        }
        /// <summary>
        /// Same flow as CacheProtoFile but copies raw bytes, flushing before the file stream is
        /// closed.
        /// </summary>
        private bool CacheStream(string pathToFile, Stream toCache)
        {
            try
            {
                string directory = fileSystem.DirectoryNameFromPath(pathToFile);
                if (fileSystem.DirectoryExists(directory) == false)
                {
                    fileSystem.CreateDirectory(directory);
                }

                using (Stream file = fileSystem.FileWriteStream(pathToFile, new FileDriveTypeDefinition(default(FileDriveType))))
                {
                    toCache.CopyTo(file);
                    file.Flush();
                    return true;
                }
            }
            catch (Exception e)
            {
                string msg = $"Failure while trying to cache stream to another stream";
                analytics.CrashLog(msg);
                analytics.CrashRecordException(e);
            }
            return false;
        }
        /// <summary>
        /// Creates the target folder and hands the zip stream to the file system to extract into
        /// it; success means no exception was thrown.
        /// </summary>
        private bool CacheZipStream(string rootDirectory, Stream zipStream)
        {
            try
            {
                if (fileSystem.DirectoryExists(rootDirectory) == false)
                {
                    fileSystem.CreateDirectory(rootDirectory);
                }

                fileSystem.UnzipToPath(rootDirectory, zipStream);

                return true;
            }
            catch(Exception e)
            {
                string msg = $"Failure while trying to cache zip stream to a directory";
                analytics.CrashLog(msg);
                analytics.CrashRecordException(e);
            }
            return false;
        }

        /// <summary>
        /// Writes the in-memory index back to CachedVersions.proto, loading it first if it was
        /// never read. A write failure is logged inside CacheProtoFile, and the in-memory copy then
        /// differs from disk.
        /// </summary>
        private void SerializeCachedVersions()
        {
            CachedVersions versions = CachedVersions;
            CacheProtoFile(pathToFileForCachedVersions, versions);
        }

        /// <summary>
        /// Deletes a raw cached file after a failed read. A missing file or a delete failure is
        /// reported to analytics rather than thrown.
        /// </summary>
        private void InvalidateCachedBlob(string pathToFile)
        {
            if (fileSystem.FileExists(pathToFile, new FileDriveTypeDefinition(default(FileDriveType))) == true)
            {
                try
                {
                    fileSystem.DeleteFile(pathToFile);
                }
                catch (Exception e)
                {
                    analytics.CrashLog("Exception encountered trying to invalidate cache for blob");
                    analytics.CrashRecordException(e);
                }
            }
            else
            {
                analytics.CrashRecordUnthrownException(new Exception("Tried to invalidate cache for a file that doesn't exist for stream"));
            }
        }
        /// <summary>
        /// Typed counterpart of InvalidateCachedBlob, with the type name in its log messages;
        /// called after a protobuf read fails.
        /// </summary>
        private void InvalidateCachedFile<T>(string pathToFile)
        {
            if (fileSystem.FileExists(pathToFile, new FileDriveTypeDefinition(default(FileDriveType))) == true)
            {
                try
                {
                    fileSystem.DeleteFile(pathToFile);
                }
                catch(Exception e)
                {
                    analytics.CrashLog($"Exception encountered trying to invalidate cache for file of type {typeof(T)}");
                    analytics.CrashRecordException(e);
                }
            }
            else
            {
                analytics.CrashRecordUnthrownException(new Exception($"Tried to invalidate cache for a file that doesn't exist of type {typeof(T)}"));
            }
        }
        /// <summary>
        /// Folder variant: asks the file system to delete the folder's contents and reports a
        /// missing folder or a failure to analytics.
        /// </summary>
        private void InvalidateCachedFolder(string pathToFolder)
        {
            if (fileSystem.DirectoryExists(pathToFolder) == true)
            {
                try
                {
                    fileSystem.SafeDeleteDirectoryContents(pathToFolder, true);
                }
                catch (Exception e)
                {
                    analytics.CrashLog("Exception encountered trying to invalidate cache for folder");
                    analytics.CrashRecordException(e);
                }
            }
            else
            {
                analytics.CrashRecordUnthrownException(new Exception("Tried to invalidate cache for a folder that doesn't exist"));
            }
        }
    }

    /// <summary>
    /// Version index stored with protobuf-net. For each key it keeps the set of versions on disk
    /// and the highest of them, and the methods below keep the two dictionaries in step.
    /// </summary>
    [ProtoContract]
    public class CachedVersions
    {
        /// <summary>
        /// Maps a key to every cached version number; a key is removed once its set is emptied.
        /// </summary>
        [ProtoMember(1)]
        public Dictionary<string, HashSet<uint>> AllVersionsForFile { get; set; }

        /// <summary>
        /// Maps a key to the highest version held in AllVersionsForFile for that key.
        /// </summary>
        [ProtoMember(2)]
        public Dictionary<string, uint> LatestVersionOfFile { get; set; }

        public CachedVersions()
        {
            AllVersionsForFile = new Dictionary<string, HashSet<uint>>();
            LatestVersionOfFile = new Dictionary<string, uint>();
        }

        /// <summary>
        /// Returns false with version 0 for an unknown key.
        /// </summary>
        public bool TryGetLatestVersionForKey(string key, out uint version)
        {
            if(LatestVersionOfFile.TryGetValue(key, out version) == false)
            {
                version = 0;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes one version and recomputes the latest by scanning what remains. Returns false
        /// when the key or version was not recorded, and then nothing changes. For example,
        /// removing 5 from {2, 5} leaves latest 2; removing the last version drops the key from
        /// both dictionaries.
        /// </summary>
        public bool RemoveCachedVersion(string key, uint versionToRemove)
        {
            if(AllVersionsForFile.TryGetValue(key, out HashSet<uint> versions) == false)
            {
                return false;
            }

            if(versions.Remove(versionToRemove) == false)
            {
                return false;
            }

            // The scan starts at 0 and needs a strictly greater value, so a set left holding only
            // version 0 counts as empty and the key is removed.
            bool foundNewLatestVersion = false;
            uint latestVersion = 0;
            foreach(uint version in versions)
            {
                if(version > latestVersion)
                {
                    latestVersion = version;
                    foundNewLatestVersion = true;
                }
            }

            if(foundNewLatestVersion == true)
            {
                LatestVersionOfFile[key] = latestVersion;
            }
            else
            {
                LatestVersionOfFile.Remove(key);
                AllVersionsForFile.Remove(key);
            }

            return true;
        }

        /// <summary>
        /// Adds a version to the key's set and raises the latest if the new one is higher. Returns
        /// true only when the version was new, which callers use to decide whether to save the
        /// index. For example, with latest 5, adding 3 returns true and keeps 5, and adding 5 again
        /// returns false.
        /// </summary>
        public bool UpdateWithLatestCachedVersion(string key, uint version)
        {
            if(AllVersionsForFile.TryGetValue(key, out HashSet<uint> versions) == false)
            {
                versions = new HashSet<uint>();
                AllVersionsForFile.Add(key, versions);
            }

            if(versions.Add(version) == true)
            {
                if (LatestVersionOfFile.TryGetValue(key, out uint latestVersion) == false)
                {
                    // A first entry starts the latest at 0, so caching version 0 records a latest
                    // of 0 through this line.
                    latestVersion = 0;
                    LatestVersionOfFile[key] = latestVersion;
                }

                if(version > latestVersion)
                {
                    LatestVersionOfFile[key] = version;
                }

                return true;
            }

            return false;
        }
    }
}
