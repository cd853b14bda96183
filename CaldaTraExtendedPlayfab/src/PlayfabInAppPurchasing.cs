using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;
using CaldaTra.Extended.Cloud.Common.NativeIAP;
using CaldaTra.Threading;
using CaldaTra.UI.Widgets.Complex;
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;

namespace CaldaTra.Extended.Playfab
{
    /// <summary>
    /// Implements IInAppPurchasing on the PlayFab catalog, stores, inventory and rewarded ads.
    /// Virtual currency purchases go to PlayFab directly; real money purchases go through the
    /// native billing client and are then validated with PlayFab, which grants the item. Native
    /// purchases that complete outside PurchaseItem (pending payments, purchases made while the
    /// app was away) are redeemed the same way and announced through OnOutOfBandPurchaseResolved.
    /// </summary>
    public class PlayfabInAppPurchasing : IInAppPurchasing
    {
        /// <summary>
        /// Raised on the game thread through IThreadingSyncSystem, after purchaseLock is released,
        /// once per redemption that granted items.
        /// </summary>
        public event EventHandler<IAPPurchaseItemResult> OnOutOfBandPurchaseResolved;

        PlayfabAuthentication auth;
        string titleId;

        ICloudServiceSystem cloudService;
        IAnalyticsSystem analytics;
        ISystemProvider systemProvider;

        /// <summary>
        /// Purchases and out-of-band redemptions run one at a time, so one native purchase is
        /// never redeemed twice at once and the cached balance is never changed by two at once.
        /// </summary>
        SemaphoreSlim purchaseLock;

        /// <summary>
        /// What was fetched from the cloud this session; guarded by cacheLock.
        /// </summary>
        object cacheLock;
        IAPCatalog sessionCatalog;
        Dictionary<string, IAPStore> sessionStores;
        IAPUserInventory sessionInventory;

        public PlayfabInAppPurchasing(PlayfabAuthentication auth, string titleId)
        {
            this.auth = auth;
            this.titleId = titleId;

            // One holder at a time, and not reentrant. Code holding it must never call
            // PurchaseItem or ResolveOutOfBandPurchases, or it waits on itself.
            purchaseLock = new SemaphoreSlim(1);
            cacheLock = new object();
            sessionStores = new Dictionary<string, IAPStore>();
        }

        public void Initialize(ICloudServiceSystem cloudService, IAppLifecycleEvents appLifecycle, ISystemProvider systemProvider)
        {
            this.cloudService = cloudService;
            this.analytics = systemProvider.GetSystem<IAnalyticsSystem>();
            this.systemProvider = systemProvider;

            // The store reports purchases that finished while nobody waited for them; a pending
            // payment may also have gone through while the app was paused.
            if (cloudService.NativeIAPBilling != null)
            {
                cloudService.NativeIAPBilling.OnOutOfBandPurchaseUpdate += NativeIAPBilling_OnOutOfBandPurchaseUpdate;
            }

            if (appLifecycle != null)
            {
                appLifecycle.OnAppResume += AppLifecycle_OnAppResume;
            }
        }

        #region Catalog, stores and inventory

        public async Task<CloudOperationResult<IAPCatalog>> GetCatalog(RequestedMinimumCacheLevel requestedCacheLevel = RequestedMinimumCacheLevel.FromCloudThisSession, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, ITaskReportingContext taskReporting = null)
        {
            // FromCloudImmediate skips both caches. Every other level accepts this session's copy,
            // and only OnDiskCache also accepts the copy on disk.
            if (requestedCacheLevel != RequestedMinimumCacheLevel.FromCloudImmediate)
            {
                // The lock covers only the field read; network calls run outside it.
                lock (cacheLock)
                {
                    if (sessionCatalog != null)
                    {
                        return new CloudOperationResult<IAPCatalog>(sessionCatalog, CacheLocation.LocalCache, true);
                    }
                }

                if (requestedCacheLevel == RequestedMinimumCacheLevel.OnDiskCache
                    && cloudService.CloudCache.TryGetIAPCatalogFromCache(out CloudLocalCacheResult<IAPCatalog> cached) && cached.WasSuccess)
                {
                    return new CloudOperationResult<IAPCatalog>(cached.Result, CacheLocation.LocalCache, true);
                }
            }

            string loginError = await CheckLogin(loginBehavior, taskReporting, nameof(GetCatalog));
            if (loginError != null)
            {
                return new CloudOperationResult<IAPCatalog>(null, CacheLocation.Cloud, false, loginError);
            }

            PlayFabResult<GetCatalogItemsResult> result;
            try
            {
                result = await PlayFabClientAPI.GetCatalogItemsAsync(new GetCatalogItemsRequest()
                {
                    AuthenticationContext = auth.AuthContext
                });
            }
            catch (Exception e)
            {
                return Failed<IAPCatalog>("Exception encountered while getting the catalog", e);
            }

            if (result.Error != null)
            {
                return Failed<IAPCatalog>("Getting the catalog failed with error " + result.Error.GetFormattedErrorMessage());
            }

            var itemsById = new Dictionary<string, IAPCatalogItem>();
            // When two catalog entries share an ItemId, the later one wins.
            foreach (CatalogItem item in result.Result.Catalog ?? new List<CatalogItem>())
            {
                itemsById[item.ItemId] = ToCatalogItem(item);
            }

            // The version is taken from the first item, so an empty catalog has a null version.
            var catalog = new IAPCatalog(result.Result.Catalog?.FirstOrDefault()?.CatalogVersion, itemsById);
            lock (cacheLock)
            {
                sessionCatalog = catalog;
            }
            cloudService.CloudCache.CacheIAPCatalog(catalog);

            return new CloudOperationResult<IAPCatalog>(catalog, CacheLocation.Cloud, true);
        }

        /// <summary>
        /// Store items that have a real money price get the native store's product, with its
        /// localized price, when a native billing client is there. A store read back from disk
        /// has lost its items (they are not serialized), so it counts as a cache miss.
        /// </summary>
        public async Task<CloudOperationResult<IAPStore>> GetStore(string storeId, RequestedMinimumCacheLevel requestedCacheLevel = RequestedMinimumCacheLevel.FromCloudThisSession, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, ITaskReportingContext taskReporting = null)
        {
            if (requestedCacheLevel != RequestedMinimumCacheLevel.FromCloudImmediate)
            {
                lock (cacheLock)
                {
                    if (sessionStores.TryGetValue(storeId, out IAPStore sessionStore))
                    {
                        return new CloudOperationResult<IAPStore>(sessionStore, CacheLocation.LocalCache, true);
                    }
                }

                if (requestedCacheLevel == RequestedMinimumCacheLevel.OnDiskCache
                    && cloudService.CloudCache.TryGetIAPStoreFromCache(storeId, out CloudLocalCacheResult<IAPStore> cached) && cached.WasSuccess
                    && cached.Result.StoreItemsById != null)
                {
                    return new CloudOperationResult<IAPStore>(cached.Result, CacheLocation.LocalCache, true);
                }
            }

            string loginError = await CheckLogin(loginBehavior, taskReporting, nameof(GetStore));
            if (loginError != null)
            {
                return new CloudOperationResult<IAPStore>(null, CacheLocation.Cloud, false, loginError);
            }

            PlayFabResult<GetStoreItemsResult> result;
            try
            {
                result = await PlayFabClientAPI.GetStoreItemsAsync(new GetStoreItemsRequest()
                {
                    AuthenticationContext = auth.AuthContext,
                    StoreId = storeId
                });
            }
            catch (Exception e)
            {
                return Failed<IAPStore>("Exception encountered while getting store " + storeId, e);
            }

            if (result.Error != null)
            {
                return Failed<IAPStore>("Getting store " + storeId + " failed with error " + result.Error.GetFormattedErrorMessage());
            }

            var store = new IAPStore(storeId, result.Result.CatalogVersion, result.Result.MarketingData?.DisplayName, result.Result.MarketingData?.Description);
            // Counts every listed item, including those with their own DisplayPosition. An item
            // without one gets its index in the list, so the third item gets 2.
            uint position = 0;
            foreach (StoreItem item in result.Result.Store ?? new List<StoreItem>())
            {
                // When two store entries share an ItemId, the later one wins.
                store.StoreItemsById[item.ItemId] = new IAPStoreItem(item.ItemId,
                                                                     item.DisplayPosition ?? position,
                                                                     ToCurrencyValues(item.RealCurrencyPrices, false),
                                                                     ToCurrencyValues(item.VirtualCurrencyPrices, true));
                position++;
            }

            // Native prices are added before caching, so this session's copy carries them.
            await AddNativePrices(store, taskReporting);

            lock (cacheLock)
            {
                sessionStores[storeId] = store;
            }
            cloudService.CloudCache.CacheIAPStore(storeId, store);

            return new CloudOperationResult<IAPStore>(store, CacheLocation.Cloud, true);
        }

        private async Task AddNativePrices(IAPStore store, ITaskReportingContext taskReporting)
        {
            INativeIAPBillingClient nativeClient = cloudService.NativeIAPBilling?.ActiveClient;
            // Only items with a real money price are asked for. Items sold only for virtual
            // currency never get a native product.
            List<string> productIds = store.StoreItemsById.Values.Where(a => a.RealMoneyValues.Count > 0).Select(a => a.ItemId).ToList();
            if (nativeClient == null || productIds.Count == 0)
            {
                return;
            }

            var products = await nativeClient.GetProductsAsync(productIds, NativeItemType.InAppPurchase, taskReporting);
            if (products.WasSuccess == false)
            {
                // The store still works for virtual currency; its real money items just show no
                // native price.
                analytics.CrashLog("Failed to get native prices for store " + store.Id + ": " + products.ErrorMessage);
                return;
            }

            foreach (NativeInAppBillingProduct product in products.Result)
            {
                // Products the native store returns that this store does not list are ignored.
                if (store.StoreItemsById.TryGetValue(product.ProductId, out IAPStoreItem storeItem))
                {
                    storeItem.RuntimeNativePurchaseInfo = product;
                    storeItem.HasNativePrice = true;
                }
            }
        }

        /// <summary>
        /// Unlike the catalog and stores, the inventory is read from PlayFab by default, since
        /// every purchase changes it.
        /// </summary>
        public async Task<CloudOperationResult<IAPUserInventory>> GetUserInventory(RequestedMinimumCacheLevel requestedCacheLevel = RequestedMinimumCacheLevel.FromCloudImmediate, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, ITaskReportingContext taskReporting = null)
        {
            if (requestedCacheLevel != RequestedMinimumCacheLevel.FromCloudImmediate)
            {
                IAPUserInventory cached = CachedInventory(requestedCacheLevel == RequestedMinimumCacheLevel.OnDiskCache);
                if (cached != null)
                {
                    return new CloudOperationResult<IAPUserInventory>(cached, CacheLocation.LocalCache, true);
                }
            }

            string loginError = await CheckLogin(loginBehavior, taskReporting, nameof(GetUserInventory));
            if (loginError != null)
            {
                return new CloudOperationResult<IAPUserInventory>(null, CacheLocation.Cloud, false, loginError);
            }

            return await FetchInventory();
        }

        /// <summary>
        /// Reads the inventory from PlayFab and replaces both cached copies with it.
        /// </summary>
        private async Task<CloudOperationResult<IAPUserInventory>> FetchInventory()
        {
            PlayFabResult<GetUserInventoryResult> result;
            try
            {
                result = await PlayFabClientAPI.GetUserInventoryAsync(new GetUserInventoryRequest()
                {
                    AuthenticationContext = auth.AuthContext
                });
            }
            catch (Exception e)
            {
                return Failed<IAPUserInventory>("Exception encountered while getting the inventory", e);
            }

            if (result.Error != null)
            {
                return Failed<IAPUserInventory>("Getting the inventory failed with error " + result.Error.GetFormattedErrorMessage());
            }

            // Tagged with the current player's id, so CachedInventory can reject another player's
            // copy on disk.
            var inventory = new IAPUserInventory(auth.PlayfabId);
            foreach (ItemInstance item in result.Result.Inventory ?? new List<ItemInstance>())
            {
                inventory.Items.Add(ToInventoryItem(item));
            }

            foreach (var currency in result.Result.VirtualCurrency ?? new Dictionary<string, int>())
            {
                inventory.Currency.Add(new IAPCurrencyValue(currency.Key, currency.Value, true));
            }

            // Replaces both the session copy and the disk copy.
            StoreInventory(inventory);
            return new CloudOperationResult<IAPUserInventory>(inventory, CacheLocation.Cloud, true);
        }

        /// <summary>
        /// This session's inventory, else, when allowed, the one on disk; null when neither is
        /// there or the one on disk is another player's.
        /// </summary>
        private IAPUserInventory CachedInventory(bool allowDisk)
        {
            lock (cacheLock)
            {
                if (sessionInventory != null)
                {
                    return sessionInventory;
                }
            }

            // A disk copy is used only when it belongs to the current player.
            if (allowDisk
                && cloudService.CloudCache.TryGetIAPInventoryFromCache(out CloudLocalCacheResult<IAPUserInventory> cached) && cached.WasSuccess
                && cached.Result.UserId == auth.PlayfabId)
            {
                return cached.Result;
            }

            return null;
        }

        private void StoreInventory(IAPUserInventory inventory)
        {
            lock (cacheLock)
            {
                sessionInventory = inventory;
            }
            cloudService.CloudCache.CacheIAPInventory(inventory);
        }

        /// <summary>
        /// A negative amount subtracts. Holding 100 with amount -30 leaves 70 and a DisplayAmount
        /// of "70". A currency not held yet is added with the amount as given, even when that
        /// amount is negative.
        /// </summary>
        private static void AddCurrency(IAPUserInventory inventory, string currencyId, int amount)
        {
            IAPCurrencyValue held = inventory.Currency.FirstOrDefault(a => a.CurrencyId == currencyId);
            if (held == null)
            {
                inventory.Currency.Add(new IAPCurrencyValue(currencyId, amount, true));
            }
            else
            {
                held.Amount += amount;
                // DisplayAmount is kept in step with Amount.
                held.DisplayAmount = held.Amount.ToString();
            }
        }

        #endregion

        /// <summary>
        /// The caller owns the returned stream. A preview fetched once is kept in the cloud
        /// cache by item id and read from there afterwards.
        /// </summary>
        public async Task<CloudOperationResult<Stream>> GetPreviewImage(string itemId, string pathToCloudLocation, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, IDownloadProgressHandler downloadProgress = null, ITaskReportingContext reporting = null)
        {
            if (cloudService.CloudCache.TryGetPreviewImageFromCache(itemId, out CloudLocalCacheResult<Stream> cached) && cached.WasSuccess)
            {
                return new CloudOperationResult<Stream>(cached.Result, CacheLocation.LocalCache, true);
            }

            // Disposed here on failure; on success the caller owns it.
            var downloaded = new MemoryStream();
            var download = await cloudService.CloudFileStorage.DownloadFileWithProgressAsync(pathToCloudLocation, downloaded, loginBehavior, downloadProgress, reporting);
            if (download.WasSuccess == false)
            {
                downloaded.Dispose();
                return new CloudOperationResult<Stream>(null, CacheLocation.Cloud, false, download.ErrorMessage);
            }

            // Rewound before caching and again after, so the caller reads from the start whatever
            // caching did to the position.
            downloaded.Position = 0;
            cloudService.CloudCache.CachePreviewImage(itemId, downloaded);
            downloaded.Position = 0;

            return new CloudOperationResult<Stream>(downloaded, CacheLocation.Cloud, true);
        }

        #region Purchases

        public async Task<IAPPurchaseItemResult> PurchaseItem(IAPCatalogItem catalogItem, IAPStore storePurchasedFrom, IAPStoreItem toPurchase, IAPCurrencyValue currencyToPurchaseWith, bool validateCurrency = true, bool updateInventoryCacheWithResult = true, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, ITaskReportingContext reporting = null)
        {
            // Held across the whole purchase, including the native store's purchase flow and the
            // receipt validation. Out-of-band redemption waits until it is released.
            await purchaseLock.WaitAsync();
            try
            {
                string loginError = await CheckLogin(loginBehavior, reporting, nameof(PurchaseItem));
                if (loginError != null)
                {
                    return new IAPPurchaseItemResult(FailureType.NotLoggedIn, loginError);
                }

                // Checked before the currency decides the route; a null currency can't be routed
                // either way.
                if (currencyToPurchaseWith == null)
                {
                    return PurchaseFailed(FailureType.GenericException, "No currency given to buy " + catalogItem.Id + " with");
                }

                if (currencyToPurchaseWith.IsVirtualCurrency == false)
                {
                    return await PurchaseWithNativeBilling(catalogItem, toPurchase, currencyToPurchaseWith, updateInventoryCacheWithResult, reporting);
                }

                return await PurchaseWithVirtualCurrency(catalogItem, storePurchasedFrom, toPurchase, currencyToPurchaseWith.CurrencyId, validateCurrency, updateInventoryCacheWithResult);
            }
            finally
            {
                purchaseLock.Release();
            }
        }

        /// <summary>
        /// The price is the store's when the store lists the currency, else the catalog's; PlayFab
        /// checks it and the balance again and takes the currency.
        /// </summary>
        private async Task<IAPPurchaseItemResult> PurchaseWithVirtualCurrency(IAPCatalogItem catalogItem, IAPStore store, IAPStoreItem toPurchase, string currencyId, bool validateCurrency, bool updateInventoryCacheWithResult)
        {
            // The store's price for the currency comes first and the catalog's second. With no
            // store item given, only the catalog is searched.
            IAPCurrencyValue price = toPurchase?.VirtualMoneyValues?.FirstOrDefault(a => a.CurrencyId == currencyId)
                                     ?? catalogItem.VirtualCurrencyValues?.FirstOrDefault(a => a.CurrencyId == currencyId);
            if (price == null)
            {
                return PurchaseFailed(FailureType.GenericException, catalogItem.Id + " can't be bought with " + currencyId);
            }

            if (validateCurrency)
            {
                IAPUserInventory inventory = CachedInventory(true);
                // The inventory is fetched only when the caller lets the cache be updated.
                // Otherwise, with nothing cached, the purchase fails as FailedToGetInventory
                // without buying.
                if (inventory == null && updateInventoryCacheWithResult)
                {
                    // A failed fetch yields a null Result, which the next check turns into a
                    // failure.
                    inventory = (await FetchInventory()).Result;
                }

                if (inventory == null)
                {
                    return PurchaseFailed(FailureType.FailedToGetInventory, "No inventory to check the " + currencyId + " balance against");
                }

                // A currency the player doesn't hold counts as a balance of 0.
                int balance = inventory.Currency.FirstOrDefault(a => a.CurrencyId == currencyId)?.Amount ?? 0;
                if (balance < price.Amount)
                {
                    return new IAPPurchaseItemResult(FailureType.NotEnoughCurrency, string.Format("Not enough {0}: {1} held, {2} needed", currencyId, balance, price.Amount));
                }
            }

            PlayFabResult<PurchaseItemResult> result;
            try
            {
                result = await PlayFabClientAPI.PurchaseItemAsync(new PurchaseItemRequest()
                {
                    AuthenticationContext = auth.AuthContext,
                    ItemId = catalogItem.Id,
                    VirtualCurrency = currencyId,
                    Price = price.Amount,
                    StoreId = store?.Id,
                    CatalogVersion = store?.CatalogVersion
                });
            }
            catch (Exception e)
            {
                analytics.CrashRecordException(e);
                return PurchaseFailed(FailureType.GenericException, "Exception encountered while buying " + catalogItem.Id);
            }

            if (result.Error != null)
            {
                // Maps to the same failure as the local balance check, so callers handle one case
                // either way.
                FailureType failure = result.Error.Error == PlayFabErrorCode.InsufficientFunds ? FailureType.NotEnoughCurrency : FailureType.GenericException;
                return PurchaseFailed(failure, "Buying " + catalogItem.Id + " failed with error " + result.Error.GetFormattedErrorMessage());
            }

            // A missing item list counts as nothing granted.
            List<IAPUserInventoryItem> purchased = (result.Result.Items ?? new List<ItemInstance>()).Select(ToInventoryItem).ToList();

            if (updateInventoryCacheWithResult)
            {
                // Updated here rather than fetched again: the price is taken, the items and the
                // bundle's currency are added.
                IAPUserInventory inventory = CachedInventory(true);
                if (inventory != null)
                {
                    // With 500 held and a price of 120, the balance becomes 380; any bundled
                    // currency is then added on top.
                    AddCurrency(inventory, currencyId, -price.Amount);
                    inventory.Items.AddRange(purchased);
                    foreach (var bundled in catalogItem.BundledCurrency ?? new Dictionary<string, uint>())
                    {
                        // Bundled amounts are uint and are cast to int here.
                        AddCurrency(inventory, bundled.Key, (int)bundled.Value);
                    }
                    StoreInventory(inventory);
                }
            }

            return new IAPPurchaseItemResult(purchased);
        }

        private async Task<IAPPurchaseItemResult> PurchaseWithNativeBilling(IAPCatalogItem catalogItem, IAPStoreItem toPurchase, IAPCurrencyValue paidWith, bool updateInventoryCacheWithResult, ITaskReportingContext reporting)
        {
            INativeIAPBillingClient nativeClient = cloudService.NativeIAPBilling?.ActiveClient;
            if (nativeClient == null)
            {
                return PurchaseFailed(FailureType.GenericException, "Real money purchases need a native billing client, and there is none");
            }

            // The store item's id, else the catalog id, is used as the native product id, so the
            // two must name the same product.
            string productId = toPurchase?.ItemId ?? catalogItem.Id;
            var purchase = await nativeClient.PurchaseAsync(productId, NativeItemType.InAppPurchase, auth.PlayfabId, reporting);
            if (purchase.WasSuccess == false || purchase.Result == null)
            {
                // Cancelled or refused by the store; nothing was paid.
                analytics.CrashLog("Native purchase of " + productId + " did not go through: " + purchase.ErrorMessage);
                return new IAPPurchaseItemResult(FailureType.GenericException, purchase.ErrorMessage);
            }

            // A pending payment is not redeemed here, and nothing is granted yet.
            if (purchase.Result.PurchaseState == NativePurchaseState.State_Pending)
            {
                // Redeemed once the payment clears, through OnOutOfBandPurchaseResolved.
                return new IAPPurchaseItemResult(FailureType.PaymentPending, "The payment for " + productId + " is pending");
            }

            // Runs under purchaseLock, so an out-of-band pass can't validate the same receipt at
            // the same time.
            IAPPurchaseItemResult redeemed = await RedeemNativePurchase(purchase.Result, catalogItem, paidWith);
            if (redeemed.WasSuccess && updateInventoryCacheWithResult)
            {
                // The server granted the item and whatever it carries, so the inventory is read
                // again rather than guessed.
                await FetchInventory();
            }

            return redeemed;
        }

        /// <summary>
        /// Has PlayFab validate the store receipt and grant the item, then consumes the purchase
        /// in the store (so it can be bought again) when the item is used up or carries
        /// currency, and acknowledges it otherwise. A receipt PlayFab already redeemed succeeds
        /// with no items. A failed validation leaves the store purchase as it is, to be redeemed
        /// later.
        /// </summary>
        private async Task<IAPPurchaseItemResult> RedeemNativePurchase(NativePurchaseResult purchase, IAPCatalogItem catalogItem, IAPCurrencyValue paidWith)
        {
            PlayFabResult<ValidateGooglePlayPurchaseResult> validation;
            try
            {
                validation = await PlayFabClientAPI.ValidateGooglePlayPurchaseAsync(new ValidateGooglePlayPurchaseRequest()
                {
                    AuthenticationContext = auth.AuthContext,
                    ReceiptJson = purchase.JsonPayload,
                    Signature = purchase.Signature,
                    CurrencyCode = paidWith?.CurrencyId,
                    PurchasePrice = paidWith == null ? null : (uint?)paidWith.Amount
                });
            }
            catch (Exception e)
            {
                analytics.CrashRecordException(e);
                return PurchaseFailed(FailureType.GenericException, "Exception encountered while validating the purchase of " + string.Join(",", purchase.Skus));
            }

            var granted = new List<IAPUserInventoryItem>();
            if (validation.Error != null)
            {
                // A receipt PlayFab already redeemed is treated as success with no items.
                // Execution still goes on to consume or acknowledge, which finishes a purchase
                // whose finishing failed before.
                if (validation.Error.Error != PlayFabErrorCode.ReceiptAlreadyUsed)
                {
                    return PurchaseFailed(FailureType.GenericException, "Validating the purchase of " + string.Join(",", purchase.Skus) + " failed with error " + validation.Error.GetFormattedErrorMessage());
                }
            }
            else
            {
                foreach (PurchaseReceiptFulfillment fulfillment in validation.Result.Fulfillments ?? new List<PurchaseReceiptFulfillment>())
                {
                    granted.AddRange((fulfillment.FulfilledItems ?? new List<ItemInstance>()).Select(ToInventoryItem));
                }
            }

            // Read again without a null check; both callers found an active client before getting
            // here.
            INativeIAPBillingClient nativeClient = cloudService.NativeIAPBilling.ActiveClient;
            // With no catalog item (unknown SKU or no catalog), the purchase is consumed. A
            // consumed purchase can be bought again; an acknowledged one can't.
            bool consume = catalogItem == null || catalogItem.IsConsumable || (catalogItem.BundledCurrency != null && catalogItem.BundledCurrency.Count > 0);
            CloudOperationResult<bool> finished = consume
                ? await nativeClient.ConsumePurchaseAsync(purchase.PurchaseToken)
                : await nativeClient.AcknowledgePurchaseAsync(purchase);
            if (finished.WasSuccess == false || finished.Result == false)
            {
                // The item is granted; the store will offer the purchase again and PlayFab will
                // answer that the receipt is used, and then it is finished.
                analytics.CrashLog("Failed to finish the store purchase of " + string.Join(",", purchase.Skus) + ": " + finished.ErrorMessage);
            }

            return new IAPPurchaseItemResult(granted);
        }

        /// <summary>
        /// An async void handler; the work it awaits logs its own exceptions inside the locked
        /// part.
        /// </summary>
        private async void NativeIAPBilling_OnOutOfBandPurchaseUpdate(object sender, NativePurchaseResult e)
        {
            await ResolveOutOfBandPurchases();
        }

        private async void AppLifecycle_OnAppResume(object sender, EventArgs e)
        {
            await ResolveOutOfBandPurchases();
        }

        /// <summary>
        /// Redeems every paid store purchase not redeemed yet and raises
        /// OnOutOfBandPurchaseResolved for each that granted something. Runs on store updates and
        /// on resume, so exceptions are logged here, not thrown.
        /// </summary>
        private async Task ResolveOutOfBandPurchases()
        {
            // Null-conditional on cloudService too, since a resume can arrive before Initialize
            // has set it.
            INativeIAPBillingClient nativeClient = cloudService?.NativeIAPBilling?.ActiveClient;
            if (nativeClient == null)
            {
                return;
            }

            var resolved = new List<IAPPurchaseItemResult>();
            await purchaseLock.WaitAsync();
            try
            {
                // Returning here still runs the finally and releases the lock; nothing is
                // announced.
                if (await CheckLogin(LoginBehavior.RefreshLoginIfFailed, null, nameof(ResolveOutOfBandPurchases)) != null)
                {
                    return;
                }

                var purchases = await nativeClient.GetPurchasesAsync(NativeItemType.InAppPurchase, null);
                if (purchases.WasSuccess == false)
                {
                    analytics.CrashLog("Failed to list native purchases to resolve: " + purchases.ErrorMessage);
                    return;
                }

                foreach (NativePurchaseResult purchase in purchases.Result)
                {
                    // Pending purchases and those without a token are skipped and are tried again
                    // on a later store update or resume.
                    if (IsPaid(purchase.PurchaseState) == false || string.IsNullOrEmpty(purchase.PurchaseToken))
                    {
                        continue;
                    }

                    IAPCatalogItem catalogItem = null;
                    // FromCloudThisSession means only the first pass of the loop can go to the
                    // cloud. GetCatalog doesn't take purchaseLock, so calling it here can't wait
                    // on the lock this method holds.
                    var catalog = await GetCatalog(RequestedMinimumCacheLevel.FromCloudThisSession, LoginBehavior.RefreshLoginIfFailed, null);
                    if (catalog.WasSuccess)
                    {
                        // Only the first SKU is looked up. With no SKU the empty key matches no
                        // item, and catalogItem stays null.
                        catalog.Result.IAPItemsById.TryGetValue(purchase.Skus.FirstOrDefault() ?? string.Empty, out catalogItem);
                    }

                    IAPPurchaseItemResult redeemed = await RedeemNativePurchase(purchase, catalogItem, null);
                    // An already-used receipt grants nothing, so it is never announced twice.
                    if (redeemed.WasSuccess && redeemed.PurchasedItems.Count > 0)
                    {
                        resolved.Add(redeemed);
                    }
                }

                // One inventory fetch after all redemptions, not one per purchase.
                if (resolved.Count > 0)
                {
                    await FetchInventory();
                }
            }
            catch (Exception e)
            {
                analytics.CrashLog("Exception encountered while resolving out of band purchases");
                analytics.CrashRecordException(e);
            }
            finally
            {
                purchaseLock.Release();
            }

            // Raised after the lock is released, so a handler may purchase again, and on the game
            // thread, since handlers show screens.
            IThreadingSyncSystem threading = systemProvider.GetSystem<IThreadingSyncSystem>();
            foreach (IAPPurchaseItemResult result in resolved)
            {
                threading.RegisterThreadedAction(new ThreadedActionSimpleAction(() => OnOutOfBandPurchaseResolved?.Invoke(this, result)));
            }
        }

        private static bool IsPaid(NativePurchaseState state)
        {
            // Unacknowledged and restored purchases are paid too, so they are redeemed as well.
            return state == NativePurchaseState.State_Purchased
                || state == NativePurchaseState.State_NotAknowledged
                || state == NativePurchaseState.Restored;
        }

        #endregion

        #region Rewarded ads

        public async Task<CloudOperationResult<IAPRewardedAdPlacementDetails[]>> GetAvailableRewards(string appId, string adIdentifier, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, ITaskReportingContext reporting = null)
        {
            string loginError = await CheckLogin(loginBehavior, reporting, nameof(GetAvailableRewards));
            if (loginError != null)
            {
                return new CloudOperationResult<IAPRewardedAdPlacementDetails[]>(null, CacheLocation.Cloud, false, loginError);
            }

            PlayFabResult<GetAdPlacementsResult> result;
            try
            {
                result = await PlayFabClientAPI.GetAdPlacementsAsync(new GetAdPlacementsRequest()
                {
                    AuthenticationContext = auth.AuthContext,
                    AppId = appId,
                    Identifier = new NameIdentifier() { Id = adIdentifier }
                });
            }
            catch (Exception e)
            {
                return Failed<IAPRewardedAdPlacementDetails[]>("Exception encountered while getting the rewards of " + adIdentifier, e);
            }

            if (result.Error != null)
            {
                return Failed<IAPRewardedAdPlacementDetails[]>("Getting the rewards of " + adIdentifier + " failed with error " + result.Error.GetFormattedErrorMessage());
            }

            var placements = (result.Result.AdPlacements ?? new List<AdPlacementDetails>())
                .Select(a => new IAPRewardedAdPlacementDetails(a.PlacementId, a.PlacementName, a.PlacementViewsRemaining, a.PlacementViewsResetMinutes, a.RewardAssetUrl, a.RewardDescription, a.RewardId, a.RewardName))
                .ToArray();

            return new CloudOperationResult<IAPRewardedAdPlacementDetails[]>(placements, CacheLocation.Cloud, true);
        }

        /// <summary>
        /// Failures are only logged: the report is for analytics and changes nothing for the
        /// player.
        /// </summary>
        public async Task ReportRewardedAdStatus(string adIdentifier, string rewardIdentifier, IAPRewardedAdStatus adStatus, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, ITaskReportingContext reporting = null)
        {
            if (await CheckLogin(loginBehavior, reporting, nameof(ReportRewardedAdStatus)) != null)
            {
                return;
            }

            AdActivity activity;
            switch (adStatus)
            {
                case IAPRewardedAdStatus.Opened:
                    activity = AdActivity.Opened;
                    break;
                case IAPRewardedAdStatus.Closed:
                    activity = AdActivity.Closed;
                    break;
                case IAPRewardedAdStatus.Start:
                    activity = AdActivity.Start;
                    break;
                // Any other status is reported as End.
                default:
                    activity = AdActivity.End;
                    break;
            }

            try
            {
                var result = await PlayFabClientAPI.ReportAdActivityAsync(new ReportAdActivityRequest()
                {
                    AuthenticationContext = auth.AuthContext,
                    PlacementId = adIdentifier,
                    RewardId = rewardIdentifier,
                    Activity = activity
                });

                if (result.Error != null)
                {
                    analytics.CrashLog("Reporting ad activity failed with error " + result.Error.GetFormattedErrorMessage());
                }
            }
            catch (Exception e)
            {
                analytics.CrashLog("Exception encountered while reporting ad activity");
                analytics.CrashRecordException(e);
            }
        }

        public async Task<CloudOperationResult<IAPRewardedAdCompleteResult>> OnRewardedAdComplete(string adIdentifier, string rewardIdentifier, bool updatePlayerInventory = true, LoginBehavior loginBehavior = LoginBehavior.RefreshLoginIfFailed, ITaskReportingContext reporting = null)
        {
            string loginError = await CheckLogin(loginBehavior, reporting, nameof(OnRewardedAdComplete));
            if (loginError != null)
            {
                return new CloudOperationResult<IAPRewardedAdCompleteResult>(null, CacheLocation.Cloud, false, loginError);
            }

            PlayFabResult<RewardAdActivityResult> result;
            try
            {
                result = await PlayFabClientAPI.RewardAdActivityAsync(new RewardAdActivityRequest()
                {
                    AuthenticationContext = auth.AuthContext,
                    PlacementId = adIdentifier,
                    RewardId = rewardIdentifier
                });
            }
            catch (Exception e)
            {
                return Failed<IAPRewardedAdCompleteResult>("Exception encountered while granting the reward " + rewardIdentifier, e);
            }

            if (result.Error != null)
            {
                return Failed<IAPRewardedAdCompleteResult>("Granting the reward " + rewardIdentifier + " failed with error " + result.Error.GetFormattedErrorMessage());
            }

            // A missing reward block counts as nothing granted.
            AdRewardResults granted = result.Result.RewardResults ?? new AdRewardResults();
            var grantedItems = (granted.GrantedItems ?? new List<ItemInstance>())
                .Select(a => new IAPRewardedAdGrantedItem(a.CatalogVersion, a.DisplayName, a.ItemClass, a.ItemId, a.ItemInstanceId, a.RemainingUses))
                .ToList();
            var grantedCurrencies = (granted.GrantedVirtualCurrencies ?? new Dictionary<string, int>())
                .ToDictionary(a => a.Key, a => new IAPCurrencyValue(a.Key, a.Value, true));
            var rewards = new IAPRewardedAdRewards(grantedItems, grantedCurrencies, granted.IncrementedStatistics ?? new Dictionary<string, int>());

            // The cache is updated locally rather than fetched again. With 50 held and 10 granted,
            // the cached balance becomes 60.
            if (updatePlayerInventory)
            {
                IAPUserInventory inventory = CachedInventory(true);
                // With no cached inventory nothing is updated; the next fetch picks up the reward.
                if (inventory != null)
                {
                    inventory.Items.AddRange(grantedItems.Select(a => a.ToInventoryItem()));
                    foreach (var currency in grantedCurrencies)
                    {
                        AddCurrency(inventory, currency.Key, currency.Value.Amount);
                    }
                    StoreInventory(inventory);
                }
            }

            var complete = new IAPRewardedAdCompleteResult(result.Result.PlacementId, result.Result.PlacementName, result.Result.RewardId, result.Result.PlacementViewsRemaining, result.Result.PlacementViewsResetMinutes, rewards);
            return new CloudOperationResult<IAPRewardedAdCompleteResult>(complete, CacheLocation.Cloud, true);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Null when signed in; otherwise the reason, already logged.
        /// </summary>
        private async Task<string> CheckLogin(LoginBehavior loginBehavior, ITaskReportingContext reporting, string sourceMethod)
        {
            // A null login result counts as not signed in, and the logged reason then ends empty.
            var login = await auth.GetCurrentUser(loginBehavior, reporting);
            if (login != null && login.WasSuccess)
            {
                return null;
            }

            string error = sourceMethod + " will fail due to failure to login. Login failure message was: " + login?.Error;
            analytics.CrashLog(error);
            return error;
        }

        private CloudOperationResult<T> Failed<T>(string message, Exception e = null)
        {
            analytics.CrashLog(message);
            if (e != null)
            {
                analytics.CrashRecordException(e);
            }

            // The result is default(T), which is null for the reference types used here.
            return new CloudOperationResult<T>(default(T), CacheLocation.Cloud, false, message);
        }

        private IAPPurchaseItemResult PurchaseFailed(FailureType failureType, string message)
        {
            analytics.CrashLog(message);
            return new IAPPurchaseItemResult(failureType, message);
        }

        private IAPCatalogItem ToCatalogItem(CatalogItem item)
        {
            Dictionary<string, string> customData = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(item.CustomData) == false)
            {
                try
                {
                    // JSON that deserializes to null keeps the empty map. Only JsonException is
                    // caught; the item is still built, with empty custom data.
                    customData = JsonConvert.DeserializeObject<Dictionary<string, string>>(item.CustomData) ?? customData;
                }
                catch (JsonException)
                {
                    analytics.CrashLog("Catalog item " + item.ItemId + " has custom data that is not a string map");
                }
            }

            IAPConsumableItemData consumable = null;
            if (item.Consumable != null)
            {
                consumable = new IAPConsumableItemData(item.Consumable.UsageCount, item.Consumable.UsagePeriod, item.Consumable.UsagePeriodGroup);
            }
            // A Consumable block with neither a usage count nor a usage period does not make the
            // item consumable.
            bool isConsumable = consumable != null && (consumable.UsageCount.HasValue || consumable.UsagePeriodSeconds.HasValue);

            List<string> tags = item.Tags ?? new List<string>();
            List<IAPCurrencyValue> realMoney = ToCurrencyValues(item.RealCurrencyPrices, false);
            List<IAPCurrencyValue> virtualMoney = ToCurrencyValues(item.VirtualCurrencyPrices, true);

            // Bundles use the constructor that also takes bundled items and currencies, with empty
            // collections when PlayFab sends none.
            if (item.Bundle != null)
            {
                return new IAPCatalogItem(item.ItemId, item.DisplayName, item.Description, item.ItemClass, tags, isConsumable, item.ItemImageUrl, customData, realMoney, virtualMoney,
                                          item.Bundle.BundledItems ?? new List<string>(),
                                          item.Bundle.BundledVirtualCurrencies ?? new Dictionary<string, uint>(),
                                          consumable);
            }

            return new IAPCatalogItem(item.ItemId, item.DisplayName, item.Description, item.ItemClass, tags, isConsumable, item.ItemImageUrl, customData, realMoney, virtualMoney, consumable);
        }

        private static List<IAPCurrencyValue> ToCurrencyValues(Dictionary<string, uint> prices, bool isVirtualCurrency)
        {
            // Prices arrive as uint and are cast to int. In the default unchecked context, a value
            // above int.MaxValue becomes negative.
            return (prices ?? new Dictionary<string, uint>()).Select(a => new IAPCurrencyValue(a.Key, (int)a.Value, isVirtualCurrency)).ToList();
        }

        private static IAPUserInventoryItem ToInventoryItem(ItemInstance item)
        {
            return new IAPUserInventoryItem(item.CatalogVersion, item.DisplayName, item.ItemClass, item.ItemId, item.ItemInstanceId, item.RemainingUses);
        }

        #endregion
    }
}
