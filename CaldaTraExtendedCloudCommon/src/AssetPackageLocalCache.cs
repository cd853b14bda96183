/*
 * Resolves asset pack data for the store: the pack catalog, an English localization manifest,
 * preview images, downloaded pack files and, combined with the user's purchase inventory, per-pack
 * ownership and local-download state. Catalog and manifest requests pass through a tiered lookup
 * of in-memory result, then on-disk cache, then cloud, and the requested minimum cache level
 * decides how far down those tiers a call may go. Cloud freshness is judged by version numbers
 * read from title data, which is fetched once and kept in memory. Each of the three lookups is
 * serialized by its own single-slot semaphore. Initialize must run before any other public method,
 * because it supplies the cloud storage, purchasing and disk-cache services every path uses.
 */
using Newtonsoft.Json;
using CaldaTra.AssetPacks;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;
using CaldaTra.Localization;
using CaldaTra.Platform;
using CaldaTra.UI.Widgets.Complex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CaldaTra.Extended.Cloud.Common
{
	/// <summary>
	/// Holds the in-memory copies of cloud results for the life of the instance, so repeated calls
	/// in a session reuse earlier successes instead of going back to the cloud.
	/// </summary>
	public class AssetPackageLocalCache : IAssetPackageLocalCache
	{
		ISystemProvider systemProvider;
		ILogSystem log;
		IFileSystemAccessor fileSystem;
		IAssetCacheSystem assetCache;
		IFilePathSystem filePath;
		IAnalyticsSystem analytics;
		ICloudFileStorage cloudFileStorage;
		IInAppPurchasing iapService;
		ICloudCache cache;

		/// <summary>
		/// Last catalog or manifest result, success or failure; the tiered lookups read and replace
		/// these, and a stored success is never overwritten by a later failure.
		/// </summary>
		CloudOperationResult<LocalizationManifest> lastRetrievedLocManifest = null;
		CloudOperationResult<AssetPackCatalogMetadata> lastRetrievedCatalogMetadata = null;
		/// <summary>
		/// Title data result, replaced only by GetTitleData; a failure stays stored so the retry
		/// limit can apply to it.
		/// </summary>
		CloudOperationResult<Dictionary<string, string>> lastRetrievedTitleData = null;
		/// <summary>
		/// Cached version numbers parsed from title data; only a successful value is kept, so a
		/// failed parse is attempted again on the next call.
		/// </summary>
		CloudOperationResult<uint> lastRetrievedCloudLocManifestVersion = null;
		CloudOperationResult<uint> lastRetrievedAssetPackCatalogVersion = null;

		/// <summary>
		/// Consecutive title data download failures, reset to 0 on the first success.
		/// </summary>
		int titleDataRetryCount = 0;

		/// <summary>
		/// Fixed source id stamped on every pack built from the purchasing catalog.
		/// </summary>
		public static readonly Guid PocketSourceId = Guid.Parse("00000000-0001-0000-0001-000100010001");

		private const string AssetPackCatalogCacheName = "DefaultAssetPackCatalog";
		private const string LocManifestCacheName = "DefaultAssetPackLocManifest";
		/// <summary>
		/// Title data keys whose values are the current cloud versions of the catalog and the
		/// localization manifest.
		/// </summary>
		public const string CatalogVersionKeyName = "AssetStoreCatalogVersion";
		public const string AssetStoreLocManifestKeyName = "AssetStoreLocManifestVersion";
		/// <summary>
		/// Only purchasing catalog items with exactly this item class are turned into asset packs.
		/// </summary>
		public const string SpriteAssetClassName = "SpriteAssetPack";
		/// <summary>
		/// Filled with the catalog item id to form the localization keys for a pack's name and
		/// description, e.g. id "abc" gives "abc_name" and "abc_description".
		/// </summary>
		public const string FormatPathToLocAssetPackName = "{0}_name";
		public const string FormatPathToLocAssetPackDescription = "{0}_description";

		int titleDataCallCount = 0;
		int locManifestCallCount = 0;
		int assetCatalogCallCount = 0;

		/// <summary>
		/// Each semaphore starts with one free slot, so it acts as an async mutex; every return
		/// path below must call Release, or the next caller waits forever.
		/// </summary>
		SemaphoreSlim titleDataLock;
		SemaphoreSlim locManifestLock;
		SemaphoreSlim assetCatalogLock;

		/// <summary>
		/// Takes only the local systems here; the cloud-backed services come later through
		/// Initialize.
		/// </summary>
		public AssetPackageLocalCache(ISystemProvider provider)
		{
			systemProvider = provider;
			log = systemProvider.GetSystem<ILogSystem>();
			fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();
			assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
			filePath = systemProvider.GetSystem<IFilePathSystem>();
			analytics = systemProvider.GetSystem<IAnalyticsSystem>();

			titleDataLock = new SemaphoreSlim(1);
			locManifestLock = new SemaphoreSlim(1);
			assetCatalogLock = new SemaphoreSlim(1);
		}

		/// <summary>
		/// Must run before any download or cache lookup, since cloudFileStorage, iapService and
		/// cache stay null until then.
		/// </summary>
		public void Initialize(ICloudServiceSystem cloudService, ISystemProvider systemProvider)
		{
			cloudFileStorage = cloudService.CloudFileStorage;
			iapService = cloudService.InAppPurchasing;
			cache = cloudService.CloudCache;
		}

		/// <summary>
		/// Downloads a pack's preview through the purchasing service and copies it fully into a
		/// byte array, so the caller gets no open stream.
		/// </summary>
		public async Task<CloudOperationResult<byte[]>> GetPreviewImageForAssetPack(AssetPackMetadata assetPack, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, IDownloadProgressHandler downloadProgress = null, ITaskReportingContext taskReporting = null)
		{
			// The pack id is passed as lowercase text, the same form used for inventory matching
			// elsewhere in this class.
			CloudOperationResult<Stream> previewImage = await iapService.GetPreviewImage(assetPack.AssetPackId.ToString().ToLower(), assetPack.PathToPreview, loginBehavior, downloadProgress, taskReporting);
			if (previewImage.WasSuccess)
			{
				byte[] imageBytes = null;
				using (MemoryStream ms = new MemoryStream())
				{
					// The whole image is buffered in memory before the source stream is disposed,
					// so the returned bytes do not depend on the stream staying open.
					previewImage.Result.CopyTo(ms);
					imageBytes = ms.ToArray();
				}

				previewImage.Result.Dispose();

				return new CloudOperationResult<byte[]>(imageBytes, previewImage.Origin, true, "");
			}

			// On failure both a crash log line and an unthrown exception are recorded, and the
			// result carries a null byte array.
			string failureReason = "Failed to get preview image with error " + previewImage.ErrorMessage;
			analytics.CrashLog(failureReason);
			analytics.CrashRecordUnthrownException(new InvalidOperationException(failureReason));
			return new CloudOperationResult<byte[]>(null, previewImage.Origin, false, failureReason);
		}

		/// <summary>
		/// Thin public entry; all caching decisions are made in GetMostUpToDateAssetPackCatalog.
		/// </summary>
		public async Task<CloudOperationResult<AssetPackCatalogMetadata>> GetAssetPackCatalog(RequestedMinimumCacheLevel cacheLevel = RequestedMinimumCacheLevel.FromCloudThisSession, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, ITaskReportingContext taskReporting = null)
		{
			return await GetMostUpToDateAssetPackCatalog(cacheLevel, loginBehavior, taskReporting);
		}
		
		/// <summary>
		/// Looks a key up in the current localization manifest, getting the manifest through the
		/// same tiered lookup and cache level as the catalog.
		/// </summary>
		public async Task<CloudOperationResult<string>> GetLocalizedString(string key, RequestedMinimumCacheLevel cacheLevel = RequestedMinimumCacheLevel.FromCloudThisSession, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, IDownloadProgressHandler downloadProgress = null, ITaskReportingContext taskReporting = null)
		{
			CloudOperationResult<LocalizationManifest> locManifestAttempt = await GetMostUpToDateLocManifest(cacheLevel, loginBehavior, downloadProgress, taskReporting);
			if (!locManifestAttempt.WasSuccess)
			{
				string failureReason = "Failed to get loc manifest, failed with error " + locManifestAttempt.ErrorMessage;
				analytics.CrashLog(failureReason);
				return new CloudOperationResult<string>(string.Empty, locManifestAttempt.Origin, false, failureReason);
			}

			LocalizationManifest locManifest = locManifestAttempt.Result;

			// A key missing from the manifest is a failure with an empty string result, not an
			// exception.
			if (!locManifest.Values.TryGetValue(key, out string value))
			{
				string failureReason = $"Failed to get key {key} from loc manifest {locManifest.ManifestName} : {locManifest.LanguageCode} : {locManifest.Version}";
				analytics.CrashLog(failureReason);
				analytics.CrashRecordUnthrownException(new InvalidOperationException(failureReason));
				return new CloudOperationResult<string>(string.Empty, locManifestAttempt.Origin, false, failureReason);
			}

			return new CloudOperationResult<string>(value, locManifestAttempt.Origin, true, "");
		}

		/// <summary>
		/// Returns a filesystem path to a pack's cached download, downloading and caching the zip
		/// first when the disk cache has no entry.
		/// </summary>
		public async Task<CloudOperationResult<string>> GetPathForLocallyDownloadedAssetPack(AssetPackMetadata assetPack, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, IDownloadProgressHandler downloadProgress = null, ITaskReportingContext taskReporting = null)
		{
			// Check if we already have the asset pack downloaded.
			if (cache.TryGetPathForDownloadedAssetPackFromCache(assetPack, out CloudLocalCacheResult<string> result) && result.WasSuccess)
			{
				// A cache hit skips the download and reports the local cache as origin.
				return new CloudOperationResult<string>(result.Result, CacheLocation.LocalCache, true, "");
			}

			// Download it!
			log.LogWarningSource($"Failed to find cached copy of asset {assetPack.AssetPackId} where it should be, downloading now", "AdManager");
			// The download lands in a temp file first, so the disk cache only receives a completed
			// file.
			string pathToTemp = cache.GetPathToNewTempFile();

			CloudOperationResult<Stream> cloudDownloadResult = null;
			ulong cloudDownloadSize = 0;
			try
			{
				// The write stream is closed at the end of this using block, before the same temp
				// file is reopened for reading below.
				using (Stream fsIn = fileSystem.FileWriteStream(pathToTemp, new FileDriveTypeDefinition(FileDriveType.Temp)))
				{
					cloudDownloadResult = await cloudFileStorage.DownloadFileWithProgressAsync(assetPack.PathToAssetDownload, fsIn, loginBehavior, downloadProgress, taskReporting);
					if (!cloudDownloadResult.WasSuccess)
					{
						string failureReason = "Failed to download the asset pack with error: " + cloudDownloadResult.ErrorMessage;
						analytics.CrashLog(failureReason);
						return new CloudOperationResult<string>(string.Empty, CacheLocation.Cloud, false, failureReason);
					}

					// The downloaded byte count is taken from the returned stream's position after
					// the copy.
					cloudDownloadSize = (ulong)cloudDownloadResult.Result.Position;
				}
			}
			catch (Exception e)
			{
				// Any exception during download also removes a partly written temp file; errors
				// from that cleanup are swallowed so the download failure is what gets reported.
				string failureReason = $"Failed to download asset pack from " + assetPack.PathToAssetDownload;
				analytics.CrashLog(failureReason);
				analytics.CrashRecordException(e);

				try
				{
					if (fileSystem.FileExists(pathToTemp, new FileDriveTypeDefinition(FileDriveType.Temp)))
					{
						fileSystem.DeleteFile(pathToTemp);
					}
				}
				catch (Exception) { }
				return new CloudOperationResult<string>(string.Empty, CacheLocation.Cloud, false, failureReason);
			}
			// check sizes
			ulong expectedSize = assetPack.SizeOnDisk;
			// Holds the path later returned on success; an empty value after caching is treated as
			// failure.
			string toReport = string.Empty;
			if (expectedSize != cloudDownloadSize)
			{
				toReport = $"downloaded size {cloudDownloadSize} did not match excepted size {expectedSize}";
				// continue it out
			}

			// download success, cache
			try
			{
				// The cache service reads the zip from the temp file and returns the path of the
				// cached result.
				using (Stream fsIn = fileSystem.FileReadStream(pathToTemp, new FileDriveTypeDefinition(FileDriveType.Temp)))
				{
					toReport = cache.CacheDownloadedAssetPackZip(assetPack, fsIn);
				}
			}
			catch (Exception e)
			{
				string failureReason = $"Failed trying to cache downloaded asset pack";
				analytics.CrashLog(failureReason);
				analytics.CrashRecordException(e);
				return new CloudOperationResult<string>(string.Empty, CacheLocation.Cloud, false, failureReason);
			}
			finally
			{
				// The finally block deletes the temp file whether caching succeeded or threw.
				if (fileSystem.FileExists(pathToTemp, new FileDriveTypeDefinition(FileDriveType.Temp)))
				{
					try
					{
						fileSystem.DeleteFile(pathToTemp);
					}
					catch (Exception) { }
				}
			}

			if (string.IsNullOrWhiteSpace(toReport))
			{
				string failureReason = $"Caching failed for SOMERISING";
				analytics.CrashLog(failureReason);
				analytics.CrashRecordUnthrownException(new InvalidOperationException(failureReason));
				return new CloudOperationResult<string>(string.Empty, CacheLocation.Cloud, false, failureReason);
			}

			// A fresh download reports the cloud as origin even though the returned path points at
			// the local cache.
			return new CloudOperationResult<string>(toReport, CacheLocation.Cloud, true, "");
		}

		/// <summary>
		/// Lists only packs the user owns, using the on-disk catalog and on-disk inventory levels
		/// so it can work without fresh cloud data.
		/// </summary>
		public async Task<CloudOperationResult<List<AssetPackLocalCacheData>>> GetOwnedAssetPacksBasedOnlyOnLocalCache()
		{
			// This has to go get the asset pack catalog data.
			CloudOperationResult<AssetPackCatalogMetadata> rootCatalog = await GetAssetPackCatalog(RequestedMinimumCacheLevel.OnDiskCache, LoginBehavior.RefreshLoginIfNoLogin, null);
			// Either lookup failing ends the call with an empty list rather than a partial one.
			if (!rootCatalog.WasSuccess)
			{
				string failureReason = "Can't get local data for asset packs because getting catalog data failed with " + rootCatalog.ErrorMessage;
				analytics.CrashLog(failureReason);
				return new CloudOperationResult<List<AssetPackLocalCacheData>>(new List<AssetPackLocalCacheData>(), CacheLocation.LocalCache, false, failureReason);
			}

			CloudOperationResult<IAPUserInventory> purchasedAttempt = await iapService.GetUserInventory(RequestedMinimumCacheLevel.OnDiskCache, LoginBehavior.RefreshLoginIfNoLogin, null);
			if (!purchasedAttempt.WasSuccess)
			{
				string failureReason = "Can't get purchased data for asset packs because getting userInventory failed with " + purchasedAttempt.ErrorMessage;
				analytics.CrashLog(failureReason);
				return new CloudOperationResult<List<AssetPackLocalCacheData>>(new List<AssetPackLocalCacheData>(), CacheLocation.LocalCache, false, failureReason);
			}

			List<AssetPackLocalCacheData> toReturn = new List<AssetPackLocalCacheData>();
			// Check the cache against the catalog
			foreach (AssetPackMetadata entry in rootCatalog.Result.AllAssetPacks)
			{
				// Inventory item ids are compared case-sensitively against this lowercase text
				// form of the Guid.
				string lowercaseId = entry.AssetPackId.ToString().ToLower();
				// If we own one, and we have the file for it, then we can use it.
				if (purchasedAttempt.Result.Items.FirstOrDefault((a) => { return a.ItemId.Equals(lowercaseId); }) != null)
				{
					// Unlike GetLocalDataForAssetPacks, only owned packs enter the list, so
					// isPurchased is always true here and only IsLocal and the path vary.
					string pathToDownload = string.Empty;
					bool foundLocalCopy = false;
					bool isPurchased = true;

					// We do own it, let's see if it's downloaded.
					if (cache.TryGetPathForDownloadedAssetPackFromCache(entry, out CloudLocalCacheResult<string> result) && result.WasSuccess)
					{
						foundLocalCopy = true;
						pathToDownload = result.Result;
					}

					AssetPackLocalCacheData newData = new AssetPackLocalCacheData()
					{
						AssetPackId = entry.AssetPackId,
						AssetPackSourceId = entry.SourceId,
						IsLocal = foundLocalCopy,
						IsOwned = isPurchased,
						SourceMetadata = entry,
						PathToLocalDownload = pathToDownload
					};

					toReturn.Add(newData);
				}
			}

			// Success with an empty list means the catalog had no pack the inventory owns.
			return new CloudOperationResult<List<AssetPackLocalCacheData>>(toReturn, CacheLocation.LocalCache, true, "");
		}

		/// <summary>
		/// Builds one record for every pack in the catalog, marking each as downloaded or not and
		/// owned or not.
		/// </summary>
		public async Task<CloudOperationResult<List<AssetPackLocalCacheData>>> GetLocalDataForAssetPacks(bool forceInventoryCheck, RequestedMinimumCacheLevel catalogCacheData = RequestedMinimumCacheLevel.FromCloudThisSession, RequestedMinimumCacheLevel inventoryCacheData = RequestedMinimumCacheLevel.FromCloudThisSession, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, IDownloadProgressHandler downloadProgress = null, ITaskReportingContext taskReporting = null)
		{
			// This has to go get the asset pack catalog data.
			CloudOperationResult<AssetPackCatalogMetadata> rootCatalog = await GetAssetPackCatalog(catalogCacheData, loginBehavior, taskReporting);
			if (!rootCatalog.WasSuccess)
			{
				string failureReason = "Can't get local data for asset packs because getting catalog data failed with " + rootCatalog.ErrorMessage;
				analytics.CrashLog(failureReason);
				return new CloudOperationResult<List<AssetPackLocalCacheData>>(new List<AssetPackLocalCacheData>(), catalogCacheData.GetLocationFromMinimum(), false, failureReason);
			}

			// Now go get user purchases
			CloudOperationResult<IAPUserInventory> purchasedAttempt = await iapService.GetUserInventory(inventoryCacheData, loginBehavior, taskReporting);
			// When forceInventoryCheck is false, a failed inventory lookup is only logged and
			// every pack is then reported as not owned.
			if (!purchasedAttempt.WasSuccess)
			{
				string failureReason = "Can't get purchased data for asset packs because getting userInventory failed with " + purchasedAttempt.ErrorMessage;
				analytics.CrashLog(failureReason);
				if (forceInventoryCheck)
				{
					return new CloudOperationResult<List<AssetPackLocalCacheData>>(new List<AssetPackLocalCacheData>(), catalogCacheData.GetLocationFromMinimum(), false, failureReason);
				}
			}

			// The list follows catalog order and has exactly one entry per catalog pack.
			List<AssetPackLocalCacheData> toReturn = new List<AssetPackLocalCacheData>();
			// Check the cache against the catalog
			foreach (AssetPackMetadata entry in rootCatalog.Result.AllAssetPacks)
			{
				string lowercaseId = entry.AssetPackId.ToString().ToLower();
				string pathToDownload = string.Empty;
				bool foundLocalCopy = false;
				bool isPurchased = false;

				// Local state is checked for each pack independently of ownership, so an unowned
				// pack can still show IsLocal.
				if (cache.TryGetPathForDownloadedAssetPackFromCache(entry, out CloudLocalCacheResult<string> result) && result.WasSuccess)
				{
					foundLocalCopy = true;
					pathToDownload = result.Result;
				}

				// The WasSuccess guard is what keeps a failed inventory from being read when
				// forceInventoryCheck let execution continue.
				if (purchasedAttempt.WasSuccess && purchasedAttempt.Result.Items.FirstOrDefault((a) => { return a.ItemId.Equals(lowercaseId); }) != null)
				{
					isPurchased = true;
				}

				AssetPackLocalCacheData newData = new AssetPackLocalCacheData()
				{
					AssetPackId = entry.AssetPackId,
					AssetPackSourceId = entry.SourceId,
					IsLocal = foundLocalCopy,
					IsOwned = isPurchased,
					SourceMetadata = entry,
					PathToLocalDownload = pathToDownload
				};

				toReturn.Add(newData);
			}

			// The reported origin comes from the requested catalog level, not from where the data
			// actually came from.
			return new CloudOperationResult<List<AssetPackLocalCacheData>>(toReturn, catalogCacheData.GetLocationFromMinimum(), true, "");
		}
		

		/// <summary>
		/// Same rules as GetLocalDataForAssetPacks, applied to one pack given by the caller.
		/// </summary>
		public async Task<CloudOperationResult<AssetPackLocalCacheData>> GetLocalDataForAssetPack(AssetPackMetadata assetPack, bool forceInventoryCheck, RequestedMinimumCacheLevel catalogCacheData = RequestedMinimumCacheLevel.FromCloudThisSession, RequestedMinimumCacheLevel inventoryCacheData = RequestedMinimumCacheLevel.FromCloudThisSession, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, IDownloadProgressHandler downloadProgress = null, ITaskReportingContext taskReporting = null)
		{
			// This has to go get the asset pack catalog data.
			CloudOperationResult<AssetPackCatalogMetadata> assetPackCatalog = await GetAssetPackCatalog(catalogCacheData, loginBehavior, taskReporting);
			// The catalog only gates success here; the record is filled from the passed-in
			// metadata, not from a catalog lookup.
			if (!assetPackCatalog.WasSuccess)
			{
				string failureReason = "Can't get local data for asset packs because getting catalog data failed with " + assetPackCatalog.ErrorMessage;
				analytics.CrashLog(failureReason);
				analytics.CrashRecordUnthrownException(new InvalidOperationException(failureReason));
				return new CloudOperationResult<AssetPackLocalCacheData>(null, catalogCacheData.GetLocationFromMinimum(), false, failureReason);
			}

			// Now go get user purchases
			CloudOperationResult<IAPUserInventory> purchasedAttempt = await iapService.GetUserInventory(inventoryCacheData, loginBehavior, taskReporting);
			// Unlike the list version, inventory failure also records an unthrown exception,
			// whatever forceInventoryCheck is.
			if (!purchasedAttempt.WasSuccess)
			{
				string failureReason = "Can't get purchased data for asset packs because getting userInventory failed with " + purchasedAttempt.ErrorMessage;
				analytics.CrashLog(failureReason);
				analytics.CrashRecordUnthrownException(new InvalidOperationException(failureReason));
				if (forceInventoryCheck)
				{
					return new CloudOperationResult<AssetPackLocalCacheData>(null, catalogCacheData.GetLocationFromMinimum(), false, failureReason);
				}
			}

			// Lowercased to match inventory ids, as in the list methods.
			string lowercaseId = assetPack.AssetPackId.ToString().ToLower();
			string pathToDownload = string.Empty;
			bool foundLocalCopy = false;
			bool isPurchased = false;

			if (cache.TryGetPathForDownloadedAssetPackFromCache(assetPack, out CloudLocalCacheResult<string> result) && result.WasSuccess)
			{
				foundLocalCopy = true;
				pathToDownload = result.Result;
			}

			// Without a successful inventory the pack stays not owned, even if the caller allowed
			// the inventory failure.
			if (purchasedAttempt.WasSuccess && purchasedAttempt.Result.Items.FirstOrDefault((a) => { return a.ItemId.Equals(lowercaseId); }) != null)
			{
				isPurchased = true;
			}


			AssetPackLocalCacheData toReturn = new AssetPackLocalCacheData()
			{
				AssetPackId = assetPack.AssetPackId,
				AssetPackSourceId = assetPack.SourceId,
				IsLocal = foundLocalCopy,
				IsOwned = isPurchased,
				SourceMetadata = assetPack,
				PathToLocalDownload = pathToDownload
			};

			// Origin again reflects the requested catalog level.
			return new CloudOperationResult<AssetPackLocalCacheData>(toReturn, catalogCacheData.GetLocationFromMinimum(), true, "");
		}

		/// <summary>
		/// Keeps title data in memory after the first success; after a failure it downloads again
		/// until the failure count reaches 5, then keeps returning the stored failure. Called only
		/// while titleDataLock is held.
		/// </summary>
		private async Task<CloudOperationResult<Dictionary<string, string>>> GetTitleData(LoginBehavior loginBehavior, ITaskReportingContext taskReporting)
		{
			// Example: four failures leave the count at 4, so a fifth download is tried; if that
			// fails too, the count becomes 5 and later calls skip the download.
			if (lastRetrievedTitleData == null || (!lastRetrievedTitleData.WasSuccess && titleDataRetryCount < 5))
			{
				log.LogWarningSource("GetTitleData not in memory cache, grabbing it from cloud", "AssetPackCache");

				CloudOperationResult<Dictionary<string, string>> titleDataAttempt = await cloudFileStorage.DownloadTitleData(loginBehavior, taskReporting);
				if (!titleDataAttempt.WasSuccess)
				{
					string failureReason = "Failed to download title data with error " + titleDataAttempt.ErrorMessage;
					analytics.CrashLog(failureReason);
					analytics.CrashRecordUnthrownException(new InvalidOperationException(failureReason));
					lastRetrievedTitleData = new CloudOperationResult<Dictionary<string, string>>(null, CacheLocation.Cloud, false, failureReason);
					// The failure is stored so later calls can see it and apply the retry limit.
					titleDataRetryCount++;
				}
				else
				{
					// Success clears the failure count and the stored title data is then reused
					// for the rest of the instance's life.
					titleDataRetryCount = 0;
					lastRetrievedTitleData = new CloudOperationResult<Dictionary<string, string>>(titleDataAttempt.Result, CacheLocation.Cloud, true, "");
				}	
			}

			return lastRetrievedTitleData;
		}

		/// <summary>
		/// Caches only a successful version; while it fails, each call goes through
		/// ParseVersionFromTitleData again.
		/// </summary>
		public async Task<CloudOperationResult<uint>> GetAssetPackCatalogCloudVersion(LoginBehavior loginBehavior, ITaskReportingContext taskReporting)
		{
			if (lastRetrievedAssetPackCatalogVersion == null || !lastRetrievedAssetPackCatalogVersion.WasSuccess)
			{
				lastRetrievedAssetPackCatalogVersion = await ParseVersionFromTitleData(CatalogVersionKeyName, loginBehavior, taskReporting);
			}

			return lastRetrievedAssetPackCatalogVersion;
		}

		/// <summary>
		/// Same caching rule as the catalog version, under the manifest's title data key.
		/// </summary>
		public async Task<CloudOperationResult<uint>> GetAssetStoreLocManifestCloudVersion(LoginBehavior loginBehavior, ITaskReportingContext taskReporting)
		{
			if (lastRetrievedCloudLocManifestVersion == null || !lastRetrievedCloudLocManifestVersion.WasSuccess)
			{
				lastRetrievedCloudLocManifestVersion = await ParseVersionFromTitleData(AssetStoreLocManifestKeyName, loginBehavior, taskReporting);
			}

			return lastRetrievedCloudLocManifestVersion;
		}

		/// <summary>
		/// Reads one key from title data and parses it as an unsigned integer, e.g. "42" gives 42;
		/// a missing key or text such as "v42" or "-1" fails with version 0.
		/// </summary>
		private async Task<CloudOperationResult<uint>> ParseVersionFromTitleData(string keyToParse, LoginBehavior loginBehavior, ITaskReportingContext taskReporting)
		{
			// Serializes title data access, so concurrent version requests share one download
			// instead of starting several.
			await titleDataLock.WaitAsync();
			titleDataCallCount++;

			CloudOperationResult<Dictionary<string, string>> cloudTitleData = await GetTitleData(loginBehavior, taskReporting);
			if (cloudTitleData.WasSuccess)
			{
				Dictionary<string, string> titleData = cloudTitleData.Result;
				string foundValue = string.Empty;
				// The error lists every key that was present, to help find a misnamed key.
				if (!titleData.TryGetValue(keyToParse, out foundValue))
				{
					string errorMessage = $"Could not find loc manifest version since key {keyToParse} was not among {string.Join(",", titleData.Keys.ToList())}";

					analytics.CrashLog(errorMessage);
					analytics.CrashRecordUnthrownException(new InvalidOperationException(errorMessage));
					// Released before each early return so the next waiter can proceed.
					titleDataLock.Release();
					return new CloudOperationResult<uint>(0, CacheLocation.Cloud, false, errorMessage);
				}

				// parse catalog version
				uint foundVersion = 0;
				if (!uint.TryParse(foundValue, out foundVersion))
				{
					string failureReason = "Failed to parse version for key " + keyToParse + " the version string was " + foundValue;
					analytics.CrashLog(failureReason);
					analytics.CrashRecordUnthrownException(new InvalidOperationException(failureReason));
					titleDataLock.Release();
					return new CloudOperationResult<uint>(0, CacheLocation.Cloud, false, failureReason);
				}

				titleDataLock.Release();
				return new CloudOperationResult<uint>(foundVersion, CacheLocation.Cloud, true, "");
			}

			// Reached when title data itself failed, including the case where the retry limit has
			// been used up.
			string cantFindFailureReason = "Failed to get title data, can't return loc manifest version, failure was " + cloudTitleData.ErrorMessage;
			analytics.CrashLog(cantFindFailureReason);
			titleDataLock.Release();
			return new CloudOperationResult<uint>(0, CacheLocation.Cloud, false, cantFindFailureReason);
		}

		/// <summary>
		/// Tiered manifest lookup: memory, then disk, then a cloud version check, then a download,
		/// each tier allowed only if the requested level is at or above its threshold in the enum's
		/// order.
		/// </summary>
		private async Task<CloudOperationResult<LocalizationManifest>> GetMostUpToDateLocManifest(RequestedMinimumCacheLevel cacheLevel, LoginBehavior loginBehavior, IDownloadProgressHandler downloadProgress, ITaskReportingContext taskReporting)
		{
			// Held for the whole lookup, including cloud awaits, so concurrent callers run one at
			// a time and later ones see the earlier result.
			await locManifestLock.WaitAsync();

			// RequestedMinimumCacheLevel.LocalDiskThisSession
			if (cacheLevel >= RequestedMinimumCacheLevel.LocalDiskThisSession)
			{
				// At this level any success already in memory is returned without checking how old
				// it is.
				if (lastRetrievedLocManifest != null && lastRetrievedLocManifest.WasSuccess)
				{
					locManifestLock.Release();
					return lastRetrievedLocManifest;
				}
				else
				{
					// Only English is looked up; the newest cached version on disk is taken and
					// marked as coming from the local cache.
					if (cache.TryGetLatestLocalizationManifestFromCache(LocManifestCacheName, "en", out CloudLocalCacheResult<LocalizationManifest> cacheResult))
					{
						lastRetrievedLocManifest = new CloudOperationResult<LocalizationManifest>(cacheResult.Result, CacheLocation.LocalCache, true, "");
						locManifestLock.Release();
						return lastRetrievedLocManifest;
					}
				}
			}

			// We have something local in memory, and we don't want anything from the cloud, so just return the last thing we got
			if (cacheLevel >= RequestedMinimumCacheLevel.FromLocalSessionCache && lastRetrievedLocManifest != null && lastRetrievedLocManifest.WasSuccess && lastRetrievedLocManifest.Origin == CacheLocation.LocalCache)
			{
				// A memory copy from disk is reused here only while it is still marked local; once
				// confirmed against the cloud its origin becomes Cloud.
				locManifestLock.Release();
				return lastRetrievedLocManifest;
			}

			// Go get the cloud data if we're allowed.
			if (cacheLevel >= RequestedMinimumCacheLevel.FromCloudThisSession)
			{
				// Get version
				CloudOperationResult<uint> locManifestCloudVersionAttempt = await GetAssetStoreLocManifestCloudVersion(loginBehavior, taskReporting);
				// Without a cloud version nothing can be compared, so the call fails even when an
				// older manifest is in memory.
				if (!locManifestCloudVersionAttempt.WasSuccess)
				{
					locManifestLock.Release();
					return new CloudOperationResult<LocalizationManifest>(null, CacheLocation.Cloud, false, "Failed to get cloud version");
				}

				uint cloudVersion = locManifestCloudVersionAttempt.Result;

				// If we already had something, check if the cloud version matches. If it's the same, return.
				// This is a one winning situation for loc manifest since even the newest possible version of the code will only
				// be prefix sorted differently.
				if (lastRetrievedLocManifest != null && lastRetrievedLocManifest.WasSuccess)
				{
					// Example: memory holds version 7 from disk and the cloud reports 7, so no
					// download is made and the entry is relabelled as Cloud.
					if (lastRetrievedLocManifest.Result.Version == cloudVersion)
					{
						if (lastRetrievedLocManifest.Origin == CacheLocation.LocalCache)
						{
							lastRetrievedLocManifest = new CloudOperationResult<LocalizationManifest>(lastRetrievedLocManifest.Result, CacheLocation.Cloud, true, "");
						}

						locManifestLock.Release();
						return lastRetrievedLocManifest;
					}
				}

				// Version doesn't match? See if we have something on disk that does.
				uint cachedLocVersion = 0;
				// Checks whether the newest disk version equals the cloud version before loading
				// it, so a stale disk copy is never returned from here.
				if (cache.TryGetLatestVersionForLocalizationManifest(LocManifestCacheName, "en", out cachedLocVersion) && cachedLocVersion == cloudVersion)
				{
					// We did have something, so grab it, set it, and return it.
					CloudLocalCacheResult<LocalizationManifest> cacheResult = null;
					if (cache.TryGetLocalizationManifestFromCache(LocManifestCacheName, "en", cachedLocVersion, out cacheResult))
					{
						// A disk copy that matches the cloud version is labelled as Cloud, since
						// its freshness has just been checked.
						lastRetrievedLocManifest = new CloudOperationResult<LocalizationManifest>(cacheResult.Result, CacheLocation.Cloud, true, "");
						locManifestLock.Release();
						return lastRetrievedLocManifest;
					}
				}

				// Nope, we neither have last retrieved, or a disk cache of the new version.
				// Go download the new version.
				CloudOperationResult<LocalizationManifest> newManifestAttempt = await DownloadCloudLocalizationManifest(loginBehavior, downloadProgress, taskReporting);
				if (newManifestAttempt.WasSuccess)
				{
					// New downloads are written to the disk cache before becoming the memory copy,
					// so the next session can find them on disk.
					cache.CacheLocalizationManifest(LocManifestCacheName, newManifestAttempt.Result);
					lastRetrievedLocManifest = newManifestAttempt;
					locManifestLock.Release();
					return lastRetrievedLocManifest;
				}

				// Failed to grab the new version, if we have any version, return that one.
				CloudOperationResult<LocalizationManifest> failureToReturn = new CloudOperationResult<LocalizationManifest>(null, CacheLocation.Cloud, false, "Failed to download, error was: " + newManifestAttempt.ErrorMessage);
				// If an earlier success exists it is kept and returned, so a failed download can
				// still yield a successful but older manifest.
				if (lastRetrievedLocManifest == null || !lastRetrievedLocManifest.WasSuccess)
				{
					lastRetrievedLocManifest = failureToReturn;
				}

				locManifestLock.Release();
				return lastRetrievedLocManifest;
			}

			// Reached only when the requested level is below every threshold checked above;
			// records an unthrown exception and returns a failure.
			analytics.CrashRecordUnthrownException(new InvalidOperationException($"JORDAN HOWTF DID YOU GET TO THIS STATE FOR GETTING MOST RECENT CATALOG DATA!?!? {cacheLevel} : {loginBehavior}"));
			locManifestLock.Release();
			return new CloudOperationResult<LocalizationManifest>(null, CacheLocation.Cloud, false, "?!?!?!");
		}

		/// <summary>
		/// Same tiered rules as GetMostUpToDateLocManifest, applied to the asset pack catalog and
		/// its own lock, cache name and version key.
		/// </summary>
		private async Task<CloudOperationResult<AssetPackCatalogMetadata>> GetMostUpToDateAssetPackCatalog(RequestedMinimumCacheLevel cacheLevel, LoginBehavior loginBehavior, ITaskReportingContext taskReporting)
		{
			// Holding this lock while awaiting the version is safe from self-waiting because the
			// version path takes titleDataLock, a separate semaphore.
			await assetCatalogLock.WaitAsync();

			// RequestedMinimumCacheLevel.LocalDiskThisSession
			if (cacheLevel >= RequestedMinimumCacheLevel.LocalDiskThisSession)
			{
				// Any successful catalog in memory satisfies this level with no cloud check.
				if (lastRetrievedCatalogMetadata != null && lastRetrievedCatalogMetadata.WasSuccess)
				{
					assetCatalogLock.Release();
					return lastRetrievedCatalogMetadata;
				}
				else
				{
					// We're good, and we haven't done this this session yet, go grab anything that's on disk.
					if (cache.TryGetLatestAssetPackCatalogFromCache(AssetPackCatalogCacheName, out CloudLocalCacheResult<AssetPackCatalogMetadata> cacheResult))
					{
						// Newest disk catalog, marked local so the later cloud path can tell it
						// has not been checked against the cloud.
						lastRetrievedCatalogMetadata = new CloudOperationResult<AssetPackCatalogMetadata>(cacheResult.Result, CacheLocation.LocalCache, true, "");
						assetCatalogLock.Release();
						return lastRetrievedCatalogMetadata;
					}
				}
			}

			// We have something local in memory, and we don't want anything from the cloud, so just return the last thing we got
			if (cacheLevel >= RequestedMinimumCacheLevel.FromLocalSessionCache && lastRetrievedCatalogMetadata != null && lastRetrievedCatalogMetadata.WasSuccess && lastRetrievedCatalogMetadata.Origin == CacheLocation.LocalCache)
			{
				// Returns the disk-sourced memory copy only while its origin is still local.
				assetCatalogLock.Release();
				return lastRetrievedCatalogMetadata;
			}

			// Go get the cloud data if we're allowed.
			if (cacheLevel >= RequestedMinimumCacheLevel.FromCloudThisSession)
			{
				// Get version
				CloudOperationResult<uint> catalogCloudVersionAttempt = await GetAssetPackCatalogCloudVersion(loginBehavior, taskReporting);
				// Failing to read the cloud version fails the call even if an older catalog is in
				// memory.
				if (!catalogCloudVersionAttempt.WasSuccess)
				{
					assetCatalogLock.Release();
					return new CloudOperationResult<AssetPackCatalogMetadata>(null, CacheLocation.Cloud, false, "Failed to get cloud version");
				}

				uint cloudVersion = catalogCloudVersionAttempt.Result;

				// If we already had something, check if the cloud version matches. If it's the same, return.
				if (lastRetrievedCatalogMetadata != null && lastRetrievedCatalogMetadata.WasSuccess)
				{
					// Matching versions mean no rebuild is needed; a local copy is relabelled as
					// Cloud once confirmed.
					if (lastRetrievedCatalogMetadata.Result.Version == cloudVersion)
					{
						if (lastRetrievedCatalogMetadata.Origin == CacheLocation.LocalCache)
						{
							lastRetrievedCatalogMetadata = new CloudOperationResult<AssetPackCatalogMetadata>(lastRetrievedCatalogMetadata.Result, CacheLocation.Cloud, true, "");
						}

						assetCatalogLock.Release();
						return lastRetrievedCatalogMetadata;
					}
				}

				// Version doesn't match? See if we have something on disk that does.
				uint cachedCatalogVersion = 0;
				// A disk catalog is used only when its version equals the cloud version exactly.
				if (cache.TryGetLatestVersionForAssetPackCatalog(AssetPackCatalogCacheName, out cachedCatalogVersion) && cachedCatalogVersion == cloudVersion)
				{
					// We did have something, so grab it, set it, and return it.
					CloudLocalCacheResult<AssetPackCatalogMetadata> cacheResult = null;
					if (cache.TryGetAssetPackCatalogFromCache(AssetPackCatalogCacheName, cachedCatalogVersion, out cacheResult))
					{
						lastRetrievedCatalogMetadata = new CloudOperationResult<AssetPackCatalogMetadata>(cacheResult.Result, CacheLocation.Cloud, true, "");
						assetCatalogLock.Release();
						return lastRetrievedCatalogMetadata;
					}
				}

				// Nope, we neither have last retrieved, or a disk cache of the new version.
				// Go download the new version.
				CloudOperationResult<AssetPackCatalogMetadata> newCatalogAttempt = await DownloadCloudCatalogMetadata(taskReporting);
				// A rebuilt catalog goes to disk first, then to memory.
				if (newCatalogAttempt.WasSuccess)
				{
					cache.CacheAssetPackCatalog(AssetPackCatalogCacheName, newCatalogAttempt.Result);
					lastRetrievedCatalogMetadata = newCatalogAttempt;
					assetCatalogLock.Release();
					return lastRetrievedCatalogMetadata;
				}

				// Failed to grab the new version, if we have any version, return that one.
				CloudOperationResult<AssetPackCatalogMetadata> failureToReturn = new CloudOperationResult<AssetPackCatalogMetadata>(null, CacheLocation.Cloud, false, "Failed to download, error was: " + newCatalogAttempt.ErrorMessage);
				// Keeps an earlier successful catalog over a failed rebuild, so callers may get
				// success with older data.
				if (lastRetrievedCatalogMetadata == null || !lastRetrievedCatalogMetadata.WasSuccess)
				{
					lastRetrievedCatalogMetadata = failureToReturn;
				}

				assetCatalogLock.Release();
				return lastRetrievedCatalogMetadata;
			}

			// Reached only for a requested level below every threshold above.
			analytics.CrashRecordUnthrownException(new InvalidOperationException($"JORDAN HOWTF DID YOU GET TO THIS STATE FOR GETTING MOST RECENT CATALOG DATA!?!? {cacheLevel} : {loginBehavior}"));
			assetCatalogLock.Release();
			return new CloudOperationResult<AssetPackCatalogMetadata>(null, CacheLocation.Cloud, false, "?!?!?!");
		}

		// These assume loc manifest call was made before
		private async Task<CloudOperationResult<LocalizationManifest>> DownloadCloudLocalizationManifest(LoginBehavior loginBehavior, IDownloadProgressHandler downloadProgress, ITaskReportingContext taskReporting)
		{
			// Reads the version again from memory or title data, so the file name below matches
			// the version that was compared.
			CloudOperationResult<uint> versionAttempt = await GetAssetStoreLocManifestCloudVersion(loginBehavior, taskReporting);
			if (!versionAttempt.WasSuccess)
			{
				string failureReason = "Failed to get version number, so unable to know what version we're downloading for Loc Manifest";
				analytics.CrashLog(failureReason);
				return new CloudOperationResult<LocalizationManifest>(null, CacheLocation.Cloud, false, failureReason);
			}

			// Example: cloud version 12 gives the file LocManifests/Loc_StoreNames_en_12.json.
			string locManifestFilePath = $"LocManifests/Loc_StoreNames_en_{versionAttempt.Result}.json";
			using (MemoryStream ms = new MemoryStream())
			{
				locManifestCallCount++;
				CloudOperationResult<Stream> locManifestDownload = await cloudFileStorage.DownloadFileWithProgressAsync(locManifestFilePath, ms, loginBehavior, downloadProgress, taskReporting);
				if (!locManifestDownload.WasSuccess)
				{
					string failureReason = "Failed to download the loc manifest with error: " + locManifestDownload.ErrorMessage;
					analytics.CrashLog(failureReason);
					analytics.CrashRecordUnthrownException(new InvalidOperationException(failureReason));
					return new CloudOperationResult<LocalizationManifest>(null, CacheLocation.Cloud, false, failureReason);
				}

				// Set position to 0 else the JSON read will only start at the end and return null.
				ms.Seek(0, SeekOrigin.Begin);
				try
				{
					// ToArray copies the whole buffer whatever the position, and the text is
					// decoded as UTF-8 before JSON parsing; malformed JSON is caught below.
					byte[] msBuffer = ms.ToArray();
					return new CloudOperationResult<LocalizationManifest>(JsonConvert.DeserializeObject<LocalizationManifest>(Encoding.UTF8.GetString(msBuffer, 0, msBuffer.Length)), CacheLocation.Cloud, true, "");
				}
				catch (Exception e)
				{
					string failureReason = "Failed to deserialize loc manifest";
					analytics.CrashLog(failureReason);
					analytics.CrashRecordException(e);
					return new CloudOperationResult<LocalizationManifest>(null, CacheLocation.Cloud, false, failureReason);
				}
			}
		}

		// These assume loc manifest call was made before
		private async Task<CloudOperationResult<AssetPackCatalogMetadata>> DownloadCloudCatalogMetadata(ITaskReportingContext taskReporting)
		{
			// Get version number.
			CloudOperationResult<uint> getVersionAttempt = await GetAssetPackCatalogCloudVersion(LoginBehavior.RefreshLoginIfFailed, taskReporting);
			// The catalog version comes from title data, while the pack entries come from the
			// purchasing service's catalog, always requested straight from the cloud.
			if (!getVersionAttempt.WasSuccess)
			{
				string failureReason = "Failed to get version number, so unable to know what version we're downloading for Cloud Catalog Metadata";
				analytics.CrashLog(failureReason);
				return new CloudOperationResult<AssetPackCatalogMetadata>(null, CacheLocation.Cloud, false, failureReason);
			}

			assetCatalogCallCount++;
			CloudOperationResult<IAPCatalog> iapCatalogAttempt = await iapService.GetCatalog(RequestedMinimumCacheLevel.FromCloudImmediate, LoginBehavior.RefreshLoginIfFailed, taskReporting);
			if (!iapCatalogAttempt.WasSuccess)
			{
				string failureReason = "Failed to get the IAP Catalog, can't build the asset pack catalog. Error message was " + iapCatalogAttempt.ErrorMessage;
				analytics.CrashLog(failureReason);
				return new CloudOperationResult<AssetPackCatalogMetadata>(null, CacheLocation.Cloud, false, failureReason);
			}

			var catalog = iapCatalogAttempt.Result;

			// Parse version
			uint toUseVersion = getVersionAttempt.Result;

			log.LogWarningSource($"Downloading catalog playfab data for version {toUseVersion}", "AssetPackCache");

			// Parse out the tags to build out the asset metadata
			AssetPackCatalogMetadata newAssetCatalog = new AssetPackCatalogMetadata()
			{
				AllAssetPacks = new List<AssetPackMetadata>(),
				Version = toUseVersion
			};

			// Any exception while building entries fails the whole catalog, so one malformed item
			// means no catalog is returned.
			try
			{
			// Items with any other class are skipped, so the result can be an empty but successful
			// catalog.
			foreach (var entry in catalog.IAPItemsById)
			{
				IAPCatalogItem catalogItem = entry.Value;
				if (!string.IsNullOrEmpty(catalogItem.ItemClass) && catalogItem.ItemClass.Equals(SpriteAssetClassName))
				{
					// This is our custom content
					List<string> tags = catalogItem.Tags;
					// First throws when a tag is absent, so each pack item needs a "v:" version
					// tag and an "s:" size tag.
					string versionString = tags.First(a => a.StartsWith("v:", StringComparison.InvariantCulture));
					string sizeString = tags.First(a => a.StartsWith("s:", StringComparison.InvariantCulture));

					// Example: tags "v:3" and "s:2048" give version 3 and a size of 2048 bytes; a
					// non-numeric part after the colon throws.
					uint parsedVersion = uint.Parse(versionString.Split(':')[1]);
					ulong parsedSize = ulong.Parse(sizeString.Split(':')[1]);
					// Guid.Parse requires each item id to be a Guid; the id plus version also
					// names the zip to download, e.g. AssetPacks/{id}_3.zip.
					AssetPackMetadata newAssetPack = new AssetPackMetadata()
					{
						AssetPackId = Guid.Parse(catalogItem.Id),
						SourceId = PocketSourceId,
						FriendlyNameKey = string.Format(FormatPathToLocAssetPackName, catalogItem.Id),
						DescriptionKey = string.Format(FormatPathToLocAssetPackDescription, catalogItem.Id),
						Tags = new Dictionary<string, List<string>>(), // We're abandoning this here because catalog item doesn't do type safe tags, but it does do dictionaries.
						PathToPreview = catalogItem.ImageURI,
						PathToAssetDownload = $"AssetPacks/{catalogItem.Id}_{parsedVersion}.zip",
						SizeOnDisk = parsedSize,
						Version = parsedVersion
					};

					// The size is stored as SizeOnDisk, which GetPathForLocallyDownloadedAssetPack
					// compares with the downloaded byte count.
					newAssetCatalog.AllAssetPacks.Add(newAssetPack);
				}
			}
			}
			catch (Exception e)
			{
				string failureReason = "Failed to build the asset pack catalog from the IAP catalog";
				analytics.CrashLog(failureReason);
				analytics.CrashRecordException(e);
				return new CloudOperationResult<AssetPackCatalogMetadata>(null, CacheLocation.Cloud, false, failureReason);
			}

			// The new catalog is returned with the title data version, not a version read from the
			// items.
			return new CloudOperationResult<AssetPackCatalogMetadata>(newAssetCatalog, CacheLocation.Cloud, true, "");
		}
	}
}
