/*
 * Backs a screen that lets the user buy one sprite from an asset pack with either coins or gems.
 * The constructor fills the display properties from the cached pack and preview texture, and every
 * public property setter raises a change notification so bound widgets redraw. Each buy handler
 * zeroes the price of the other currency and then starts HandlePurchaseClickAsync on the thread
 * pool. That method requests state changes through ThreadsafeRegisterStateChange, checks the
 * balance, records the asset as locally purchased and updates the wallet. The close button opens a
 * confirmation modal before leaving the screen.
 */
using Microsoft.Xna.Framework;
using CaldaTra.AssetPacks;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;
using CaldaTra.Structures;
using CaldaTra.Threading;
using CaldaTra.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PocketGameDeveloper.src.UI.Screens.AssetPacks
{
    public partial class InlinePurchaseImportableSpriteAssetPackModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        /// <summary>
        /// User-facing texts for the screen states; StateMessageForState picks among them.
        /// </summary>
        public const string StateMessageLoadingData = "We are getting our stuff from the sky. cloud.";
        public const string StateMessageLoadingFailed = "We failed to load data so you can't purchaes this woops";
        public const string StateMessageIsOwned = "You have this already. It's yours.";
        public const string StateMessagePurchasing = "Executing Transaction";
        public const string StateMessagePurchaseSuccess = "You own this sprite now. Tap it again to use it for this object.";
        public const string StateMessagePurchaseFailure = "It broke and I don't know why. Please tell us in discord. :(";

        /// <summary>
        /// Maps a screen state to its message. LoadingDataSuccessAndNotOwned maps to an empty
        /// string, which is the only state in which the screen shows the buy buttons. Any value
        /// outside the seven listed states falls to the default text.
        /// </summary>
        private static string StateMessageForState(InlinePurchaseImportableSpriteAssetPackScreenState state)
        {
            switch (state)
            {
                case InlinePurchaseImportableSpriteAssetPackScreenState.LoadingData:
                    return StateMessageLoadingData;
                case InlinePurchaseImportableSpriteAssetPackScreenState.LoadingDataFailed:
                    return StateMessageLoadingFailed;
                case InlinePurchaseImportableSpriteAssetPackScreenState.LoadingDataSuccessAndNotOwned:
                    return "";
                case InlinePurchaseImportableSpriteAssetPackScreenState.LoadingDataSuccessAndOwned:
                    return StateMessageIsOwned;
                case InlinePurchaseImportableSpriteAssetPackScreenState.Purchasing:
                    return StateMessagePurchasing;
                case InlinePurchaseImportableSpriteAssetPackScreenState.PurchaseSuccess:
                    return StateMessagePurchaseSuccess;
                case InlinePurchaseImportableSpriteAssetPackScreenState.PurchaseFailure:
                    return StateMessagePurchaseFailure;
                default:
                    return "If you're seeing this, something went wrong, come yell at Melvatix in discord for being a bad programmer";
            }
        }

        /// <summary>
        /// Current screen state. The screen's buy buttons and close button bind to it through
        /// converters, so setting it is what shows or hides them.
        /// </summary>
        InlinePurchaseImportableSpriteAssetPackScreenState screenState;
        public InlinePurchaseImportableSpriteAssetPackScreenState ScreenState
        {
            get => screenState;
            set
            {
                screenState = value;
                NotifyPropertyChange();
            }
        }

        string purchaseStateMessage;
        public string PurchaseStateMessage
        {
            get => purchaseStateMessage;
            set
            {
                purchaseStateMessage = value;
                NotifyPropertyChange();
            }
        }
        int itemPrice;
        /// <summary>
        /// Coin price. The setter also recomputes RarityString and RarityColor from the new value
        /// before notifying, so rarity follows the coin price only. Setting it to 0 in
        /// HandlePurchaseClickGems therefore resets rarity to Regular.
        /// </summary>
        public int ItemPrice
        {
            get => itemPrice;
            set
            {
                itemPrice = value;
                getRarityText(value);
                NotifyPropertyChange();
            }
        }
        int itemGemPrice;
        /// <summary>
        /// Gem price shown on the gem buy button; HandlePurchaseClickCoins sets it to 0.
        /// </summary>
        public int ItemGemPrice
        {
            get => itemGemPrice;
            set
            {
                itemGemPrice = value;
                NotifyPropertyChange();
            }
        }
        int userCurrency;
        /// <summary>
        /// Coin balance shown in the header. HandlePurchaseClickAsync compares it to ItemPrice and
        /// subtracts the price on a coin purchase.
        /// </summary>
        public int UserCurrency
        {
            get => userCurrency;
            set
            {
                userCurrency = value;
                NotifyPropertyChange();
            }
        }

        int userGems;
        /// <summary>
        /// Gem balance. refreshGems reloads it from the wallet, and a gem purchase subtracts
        /// ItemGemPrice from it.
        /// </summary>
        public int UserGems
        {
            get => userGems;
            set
            {
                userGems = value;
                NotifyPropertyChange();
            }
        }

        /// <summary>
        /// Handle to the preview texture, obtained from the asset cache in the constructor and
        /// bound to the screen's image panel.
        /// </summary>
        CaldaTra.Engine.Referencing.ObjectHandle<STexture> previewImage;

        public CaldaTra.Engine.Referencing.ObjectHandle<STexture> PreviewImage
        {
            get => previewImage; set
            {
                previewImage = value;
                NotifyPropertyChange();
            }
        }
        Rectangle previewSource;
        /// <summary>
        /// Region of the preview texture to draw. The screen binds to this property by this exact
        /// spelling, so renaming it means changing the binding string too.
        /// </summary>
        public Rectangle PreviewSoure
        {
            get => previewSource;
            set
            {
                previewSource = value;
                NotifyPropertyChange();
            }
        }

        string displayName;
        public string DisplayName
        {
            get => displayName;
            set
            {
                displayName = value;
                NotifyPropertyChange();
            }
        }
        string rarityString;
        public string RarityString
        {
            get => rarityString;
            set
            {
                rarityString = value;
                NotifyPropertyChange();
            }
        }
        string displayDescription;
        public string DisplayDescription
        {
            get => displayDescription;
            set
            {
                displayDescription = value;
                NotifyPropertyChange();
            }
        }
        Color rarityColor;
        public Color RarityColor
        {
            get => rarityColor;
            set
            {
                rarityColor = value;
                NotifyPropertyChange();
            }
        }
        bool deviceHasLinked;
        /// <summary>
        /// Whether the cached cloud user is linked to a platform ID. It is copied during a purchase
        /// and bound, negated, to the not-linked warning on the screen.
        /// </summary>
        public bool DeviceHasLinked
        {
            get => deviceHasLinked;
            set
            {
                deviceHasLinked = value;
                NotifyPropertyChange();
            }
        }

        /// <summary>
        /// rawAssetPack supplies the IDs used for analytics, for the local purchase record and for
        /// cloud price updates.
        /// </summary>
        AssetPackLocalCacheData rawAssetPack;
        IAPStoreItem retrievedStoreItem;
        IAPStore retrievedStore;
        IAPCatalogItem retrievedCatalogItem;

        CaldaTra.Engine.Systems.ISystemProvider systemProvider;
        IThreadingSyncSystem threading;
        IInAppPurchasing iap;

        CaldaTra.Engine.Systems.IAnalyticsSystem analytics;
        ICloudAuthentication authSystem;
        ScreenManager screenManager;
        TransitionIntent sourceIntent;
        /// <summary>
        /// Reset by each click handler and set true only when the user confirms closing in the
        /// modal.
        /// </summary>
        bool screenIsDone;
        /// <summary>
        /// Stores the pack and services and fills the display properties; the preview texture is
        /// wrapped in a handle from the asset cache system. RarityString gets a placeholder because
        /// only the ItemPrice setter computes rarity.
        /// </summary>
        public InlinePurchaseImportableSpriteAssetPackModel(AssetPackLocalCacheData rawAssetPack, string assetName, string assetDescription, STexture previewTexture, Rectangle previewSource, ScreenManager screenManager, CaldaTra.Engine.Systems.ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            this.rawAssetPack = rawAssetPack;
            this.screenManager = screenManager;

            DisplayName = assetName;
            DisplayDescription = assetDescription;
            PreviewImage = systemProvider.GetSystem<CaldaTra.Engine.Systems.IAssetCacheSystem>().RequestHandleForAsset<STexture>(previewTexture);
            PreviewSoure = previewSource;
            RarityString = "nothing yet?";
            screenIsDone = false;
        }

        /// <summary>
        /// Picks the rarity label and colour from the coin cost: below 50 is Regular, 50 to 199 is
        /// Rare, 200 to 499 is Super, and 500 and up is Legendary. Example: 150 fails the first
        /// test and passes the second, giving Rare. Negative costs land in Regular.
        /// </summary>
        private void getRarityText(int ItemCost)
        {
            if (ItemCost < 50)
            {
                RarityString = "Regular";
                RarityColor = new Color(127, 140, 141);
            }
            else if (ItemCost >= 50 && ItemCost < 200)
            {
                RarityString = "Rare";
                RarityColor = new Color(39, 174, 96);
            }
            else if (ItemCost >= 200 && ItemCost < 500)
            {
                RarityString = "Super";
                RarityColor = new Color(41, 128, 185);
            }
            else if (ItemCost >= 500)
            {
                RarityString = "Legendary";
                RarityColor = new Color(142, 68, 173);
            }
        }

        private async Task RetrieveCloudUser(bool loginIfFail = false)
        {
        }

        /// <summary>
        /// Runs only when a dedicated cloud user is cached. It writes a one-entry dictionary, keyed
        /// by the pack's cloud entry ID, to the user's StorePriceForAsset property. Any exception
        /// is swallowed after logging a failed sprite-pack-price update to analytics, so callers
        /// never see the failure.
        /// </summary>
        public async Task UpdateCloudData()
        {
            try
            {
                if (authSystem.IsDedicatedUserCached)
                {
                    var AssetPackToUpdate = new Dictionary<string, Tuple<int, int>>();

                    //we have a user
                    var val = new Tuple<int, int>(authSystem.ActiveDedicatedUserData.UserWallet.gems, authSystem.ActiveDedicatedUserData.UserWallet.coins);
                    // The entry's value is the user's wallet as (gems, coins), in that order.
                    AssetPackToUpdate.Add(rawAssetPack.CloudProviderEntryID, val);

                    //send updates to the user's sprite packs
                    await authSystem.ActiveDedicatedUserData.SetPropertyAsync("StorePriceForAsset", AssetPackToUpdate);
                }
            }
            catch (Exception)
            {
                //user failed to login. either they chose not to or some weird return happened
                //swallow
                analytics.LogFailedCloudStorageUpdate(CloudStorageUpdateType.SpritePackPrice);
            }
        }

        /// <summary>
        /// Reloads all currencies from the server only when the wallet uses cloud data, then copies
        /// the wallet's gem count into UserGems. Coins are not copied here.
        /// </summary>
        private async Task refreshGems()
        {
            var wallet = systemProvider.GetSystem<Local.ILocalDataSystem>().ModelWallet;
            if (wallet.UsingCloudData)
            {
                await wallet.RefreshWalletAllCurrency(systemProvider);
            }
            UserGems = wallet.gems;
        }

        /// <summary>
        /// Wraps registerStateChange between InterthreadWaitAsync and
        /// AsyncToReturnFromInterthreadAsync so the change runs inside the threading system's sync
        /// step. This matters because the purchase code calls it from a thread-pool task.
        /// </summary>
        private async Task ThreadsafeRegisterStateChange(InlinePurchaseImportableSpriteAssetPackScreenState toChangeTo)
        {
            await threading.InterthreadWaitAsync();
            registerStateChange(toChangeTo);
            await threading.AsyncToReturnFromInterthreadAsync();
        }

        /// <summary>
        /// Coin buy button handler. It zeroes the gem price so only the coin price remains, then
        /// starts the purchase with the "coins" key.
        /// </summary>
        public void HandlePurchaseClickCoins(object src, ScreenLocationClickedArgs clickedArgs)
        {
            //clear gems
            ItemGemPrice = 0;
            LaunchAsyncFunction("coins");
        }
        /// <summary>
        /// Gem buy button handler, mirroring the coin one with the "gems" key.
        /// </summary>
        public void HandlePurchaseClickGems(object src, ScreenLocationClickedArgs clickedArgs)
        {
            //clear coins
            ItemPrice = 0;
            LaunchAsyncFunction("gems");
        }

        SemaphoreSlim purchaseLock;
        /// <summary>
        /// Runs HandlePurchaseClickAsync on the thread pool without awaiting it. The continuation
        /// runs whether or not the task faulted: it releases purchaseLock, then logs the task's
        /// exception plus up to two levels of inner exceptions under the cloud storage category.
        /// Only the exact strings "coins" and "gems" lead to a spend.
        /// </summary>
        public void LaunchAsyncFunction(string moneyString)
        {
            screenIsDone = false;
            Task.Run(() => this.HandlePurchaseClickAsync(moneyString)).ContinueWith((task) =>
            {
                purchaseLock.Release();
                if (task.Exception != null)
                {
                    Log.LogError($"Uncaught Exception! {task.Exception}", LogCategory.cloudstorage);
                    if (task.Exception.InnerException != null)
                    {
                        Log.LogError($"Uncaught Exception! {task.Exception.InnerException}", LogCategory.cloudstorage);
                        if (task.Exception.InnerException.InnerException != null)
                        {
                            Log.LogError($"Uncaught Exception! {task.Exception.InnerException.InnerException}", LogCategory.cloudstorage);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Starts the close confirmation on a pool thread and returns at once. The task is not
        /// observed, so HandleXButtonClickAsync logs its own exceptions.
        /// </summary>
        public void HandleXButtonClick(object src, ScreenLocationClickedArgs clickedArgs)
        {
            screenIsDone = false;
            Task.Run(() => this.HandleXButtonClickAsync());
        }
        /// <summary>
        /// Takes purchaseLock, switches to Purchasing, and refreshes gems and the link flag when a
        /// cloud user is cached. It then checks the balance for the chosen currency; a short
        /// balance sets PurchaseFailure and spends nothing. Example: UserCurrency 120 with
        /// ItemPrice 200 fails, while 300 with 200 logs the analytics event and leaves UserCurrency
        /// at 100.
        /// </summary>
        public async Task HandlePurchaseClickAsync(string moneyString)
        {
            await purchaseLock.WaitAsync();
            await ThreadsafeRegisterStateChange(InlinePurchaseImportableSpriteAssetPackScreenState.Purchasing);

            await RetrieveCloudUser(false);
            if (authSystem.IsDedicatedUserCached)
            {
                await refreshGems();
                this.DeviceHasLinked = authSystem.ActiveDedicatedUserData.UserIsLinkedToPlatformID;
            }

            bool canContinue = true;

            if (canContinue)
            {
                bool besuccesful = false;
                if (moneyString == "coins")
                {
                    //validate the transaction to make sure it's valid.
                    if (UserCurrency >= ItemPrice)
                    {
                        analytics.LogCustomEvent("So Pouch", "Buying Item", new LoggableAnalyticsParam[] {
                                    new LoggableAnalyticsParam("ItemName", rawAssetPack.CloudProviderEntryID),
                                    new LoggableAnalyticsParam("ItemPrice", ItemPrice),
                                    new LoggableAnalyticsParam("TransactionType", "Coins")
                                    });
                        // This lowers the model's bound balance; the wallet object is only touched
                        // below, after the pack edit handle opens.
                        UserCurrency -= ItemPrice;
                        besuccesful = true;
                    }
                    else
                    {
                        await ThreadsafeRegisterStateChange(InlinePurchaseImportableSpriteAssetPackScreenState.PurchaseFailure);
                    }

                }
                else if (moneyString == "gems")
                {
                    if (UserGems >= ItemGemPrice)
                    {
                        analytics.LogCustomEvent("So Pouch", "Buying Item", new LoggableAnalyticsParam[] {
                                    new LoggableAnalyticsParam("ItemName", rawAssetPack.CloudProviderEntryID),
                                    new LoggableAnalyticsParam("ItemPrice", ItemGemPrice),
                                    new LoggableAnalyticsParam("TransactionType", "Gems")
                                    });
                        UserGems -= ItemGemPrice;
                        besuccesful = true;
                    }
                    else
                    {
                        await ThreadsafeRegisterStateChange(InlinePurchaseImportableSpriteAssetPackScreenState.PurchaseFailure);
                    }
                }

                // Records ownership after a passed balance check. It opens an edit handle on the
                // pack by its local cache name, adds the asset's cloud ID as locally purchased,
                // and updates the wallet. When the wallet uses cloud data, it also sends the spend
                // for the chosen currency with its price.
                if (besuccesful)
                {
                    var packEditHandle = systemProvider.GetSystem<Local.ILocalDataSystem>().RequestAssetPackEditHandle(rawAssetPack.LocalCacheIdentity_AssetPackName);
                    // If the pack cannot be opened, nothing is recorded and the state becomes
                    // PurchaseFailure.
                    if (packEditHandle.WasOpenSuccessful)
                    {
                        packEditHandle.AddLocallyPurchasedAssetID(rawAssetPack.CloudProviderEntryID);
                        var wallet = systemProvider.GetSystem<Local.ILocalDataSystem>().ModelWallet;
                        wallet.UpdateCurrency(systemProvider);

                        if (moneyString == "coins")
                        {
                            if (wallet.useCloudData)
                            {
                                wallet.SyncSpendTransactionToServer(systemProvider, "coins", ItemPrice, "none", "So Pouch Import");
                            }
                        }
                        else
                        {
                            if (wallet.useCloudData)
                            {
                                wallet.SyncSpendTransactionToServer(systemProvider, "gems", ItemGemPrice, "none", "So Pouch Import");
                            }
                        }
                        await ThreadsafeRegisterStateChange(InlinePurchaseImportableSpriteAssetPackScreenState.PurchaseSuccess);
                    }
                    else
                    {
                        await ThreadsafeRegisterStateChange(InlinePurchaseImportableSpriteAssetPackScreenState.PurchaseFailure);
                    }
                    // The handle is closed on both the success and failure paths.
                    packEditHandle.Close();

                }

            }
            await purchaseLock.WaitAsync();
        }
        /// <summary>
        /// Shows a modal asking the user to confirm leaving. OK returns from this screen with the
        /// UnderUUp transition and marks screenIsDone. Exit only transitions the modal off with an
        /// ignore intent, leaving the purchase screen open.
        /// </summary>
        public async Task HandleXButtonClickAsync()
        {
            try
            {
                //go back
                var modal = new InlineIAPStatusModal(screenManager, 20, 0.65f, $"Are you sure? Don't close this yet if you want to finish your transaction.", true, true, false, systemProvider);
                modal.OkClicked += (src, e) =>
                {
                    this.screenManager.ReturnFromCurrentScreen(null, TransitionType: Transitions.TransitionType.UnderUUp);
                    this.screenIsDone = true;
                };
                modal.ExitClicked += (src, e) =>
                {
                    modal.TransitionOffWithIntent(new TransitionIntent(this, "ignore", new LoggableAnalyticsParam[] { new LoggableAnalyticsParam("reason", "Exit now checks") }), null, Transitions.TransitionType.UUpOver);
                };
                this.screenManager.MasterScreenService.ShowModal(modal, Transitions.TransitionType.OverDown);
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        public void TransitionReturnedWithIntentResult(CaldaTra.UI.TransitionIntent intent)
        {
        }
        /// <summary>
        /// Keeps the intent this screen was opened with.
        /// </summary>
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenmanager)
        {
            sourceIntent = intent;
        }
    }
}
