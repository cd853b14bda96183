/*
 * Shows the progress and result of an in-app purchase: a status line, a gem counter and a back
 * button, all bound to NativePurchaseStatusVM properties. The screen manager passes the view model
 * a TransitionIntent whose SourceValue must be a NativePurchaseStatusScreenIntentData.
 * TransitionedToWithIntent stores that data and starts the purchase without awaiting it. The
 * purchase flow changes bound properties only inside synchronized actions from the threading
 * system. It shows "Purchasing" first, then a success, pending or failure message, and then
 * reveals the back button. The back button writes Success or Failure into the source intent and
 * returns to the previous screen with it.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;
using System.Threading.Tasks;

namespace PocketGameDeveloper.src.UI.Screens.StorePages
{
    public class NativePurchaseStatusScreen : UIControl
    {
        public NativePurchaseStatusScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            // Root panel with a light grey background; every section below is added as a child of
            // it.
            var root = new UIControl(systemProvider);
            root.UIStyleVariant = 1;
            root.BackgroundSkinColor = new Microsoft.Xna.Framework.Color(230, 230, 230);
            this.AddChild(root);

            {
                var topText = new TextBlock(systemProvider);
                topText.Height = 0.5f;
                topText.TextHorizontalJustification = HorizontalAlignment.Center;
                topText.Y = 0.01f;
                // The top line shows the view model's StatusText.
                topText.AddBinding(new CaldaTra.Engine.Binding.DataBinding("UITextBlockText", "StatusText", systemProvider));
                root.AddChild(topText);
            }

            // gem info section
            {
                // A dark box holding the gem icon on its left and the gem count beside it.
                var gemInfo = new UIControl(systemProvider);
                gemInfo.Width = 0.2f;
                gemInfo.Height = 0.15f;
                gemInfo.X = 0.3f;
                gemInfo.Y = 0.3f;
                gemInfo.UIStyleVariant = 2;
                gemInfo.BackgroundSkinColor = new Microsoft.Xna.Framework.Color(57, 65, 75);
                root.AddChild(gemInfo);

                var gemIconPanel = new UIControl(systemProvider);
                gemIconPanel.Width = 0.6f;
                gemInfo.AddChild(gemIconPanel);

                // The gem icon is loaded through the asset cache by its special name.
                var coinsHandle = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<CaldaTra.Engine.ContentTypes.SpriteImage>("gem");
                var gemIcon = new CaldaTra.UI.Widgets.SpriteImagePanel(coinsHandle, systemProvider);
                gemIconPanel.AddChild(gemIcon);

                var gemText = new TextBlock(systemProvider);
                gemText.Width = 0.4f;
                gemText.X = 0.5f;
                gemText.TextVerticalJustfication = VerticalAlignment.Center;
                gemText.TextHorizontalJustification = HorizontalAlignment.Center;
                // Shows PlayerGems, which changes only after a successful bundle purchase.
                gemText.AddBinding(new CaldaTra.Engine.Binding.DataBinding("UITextBlockText", "PlayerGems", systemProvider));
                gemInfo.AddChild(gemText);
            }

            {
                var bottomButton = new Button(systemProvider);
                // Clicks go by name to HandleBackButton on the view model.
                bottomButton.AddEventBinding(new CaldaTra.Engine.Binding.SimpleEventBinding("HandleBackButton", "ButtonClicked", systemProvider));
                // The button stays hidden while BackButtonVisible is false, which is its starting
                // value in the view model, so it only appears once the purchase flow has finished.
                bottomButton.AddBinding(new CaldaTra.Engine.Binding.DataBinding("UIIsVisible", "BackButtonVisible", systemProvider));
                bottomButton.Width = 0.4f;
                bottomButton.X = 0.3f;
                bottomButton.Y = 0.6f;
                bottomButton.UIStyleVariant = 3;
                bottomButton.Height = 0.3f;
                root.AddChild(bottomButton);

                var btnText = new TextBlock(systemProvider);
                btnText.TextHorizontalJustification = HorizontalAlignment.Center;
                btnText.TextVerticalJustfication = VerticalAlignment.Center;
                btnText.AddBinding(new CaldaTra.Engine.Binding.DataBinding("UITextBlockText", "BackButtonText", systemProvider));
                bottomButton.AddChild(btnText);

            }
        }


    }


    /// <summary>
    /// Passed as the intent's SourceValue. It holds the store item, catalog item and store that the
    /// purchase flow hands to PurchaseItem.
    /// </summary>
    public class NativePurchaseStatusScreenIntentData
    {
        public IAPStoreItem StoreItem { get; set; }
        public IAPCatalogItem CatalogItem { get; set; }
        public IAPStore Store { get; set; }

        public NativePurchaseStatusScreenIntentData(IAPStoreItem storeItem, IAPCatalogItem catalogItem, IAPStore store)
        {
            this.StoreItem = storeItem;
            this.CatalogItem = catalogItem;
            this.Store = store;
        }
    }

    /// <summary>
    /// View model for the status screen. Each public setter stores the value and then calls
    /// NotifyPropertyChange, so the bound widgets update.
    /// </summary>
    public class NativePurchaseStatusVM : CaldaTra.Structures.BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        private string statusText;
        public string StatusText
        {
            get
            {
                return statusText;
            }
            set
            {
                statusText = value;
                NotifyPropertyChange(nameof(StatusText));
            }
        }

        private bool backButtonVisible;
        public bool BackButtonVisible
        {
            get
            {
                return backButtonVisible;
            }
            set
            {
                backButtonVisible = value;
                NotifyPropertyChange(nameof(BackButtonVisible));
            }
        }

        private string backButtonText;
        public string BackButtonText
        {
            get
            {
                return backButtonText;
            }
            set
            {
                backButtonText = value;
                NotifyPropertyChange(nameof(BackButtonText));
            }
        }

        /// <summary>
        /// Starts at 0 because the constructor never sets it. It grows only by the bundled amount
        /// after a successful purchase.
        /// </summary>
        private int playerGems;
        public int PlayerGems
        {
            get
            {
                return playerGems;
            }
            set
            {
                playerGems = value;
                NotifyPropertyChange(nameof(PlayerGems));
            }
        }

        // inner
        private bool wasSuccess;

        /// <summary>
        /// Stays null until TransitionedToWithIntent runs. HandleBackButton checks for that before
        /// writing a result.
        /// </summary>
        private TransitionIntent sourceIntent;

        private NativePurchaseStatusScreenIntentData intentData;
        
        private ISystemProvider systemProvider;
        private CaldaTra.Threading.IThreadingSyncSystem threading;
        private CaldaTra.Engine.Systems.IAnalyticsSystem analytics;
        private CaldaTra.Extended.Cloud.Common.IInAppPurchasing iap;

        private CaldaTra.UI.ScreenManager screenManager;

        public NativePurchaseStatusVM(CaldaTra.Engine.Systems.ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            threading = systemProvider.GetSystem<CaldaTra.Threading.IThreadingSyncSystem>();
            analytics = systemProvider.GetSystem<CaldaTra.Engine.Systems.IAnalyticsSystem>();
            // The in-app purchasing service is reached through the cloud service system.
            iap = systemProvider.GetSystem<CaldaTra.Extended.Cloud.Common.ICloudServiceSystem>().InAppPurchasing;

            wasSuccess = false;

            // BackButtonText starts as "?" and is replaced by "Done" or "Okay" before the button
            // is shown.
            StatusText = string.Empty;
            BackButtonVisible = false;
            BackButtonText = "?";
        }

        private async Task StartPurchaseFlow()
        {
            // Each group of bound-property writes runs inside an awaited synchronized action, so
            // "Purchasing" is set before the purchase call starts.
            await threading.AwaitSynchronizedAction(new CaldaTra.Threading.ThreadedActionSimpleAction(() =>
            {
                StatusText = "Purchasing";
            }));
            // The price comes from the store item's RuntimeNativePurchaseInfo, and login is
            // required.
            var purchaseAttempt = await iap.PurchaseItem(intentData.CatalogItem, intentData.Store, intentData.StoreItem, intentData.StoreItem.RuntimeNativePurchaseInfo.GetCurrencyValue(), true, true, CaldaTra.Extended.Cloud.Common.LoginBehavior.RequireLogin, null);
            if (purchaseAttempt.WasSuccess)
            {
                // Defaults to 0, so a success that does not match a currency bundle still counts
                // as success but adds no gems.
                int gemsAmount = 0;
                if(purchaseAttempt.PurchasedItems != null && purchaseAttempt.PurchasedItems.Count > 0)
                {
                    // Only the first purchased item is examined.
                    var purchased = purchaseAttempt.PurchasedItems[0];
                    // Gems are granted only if that item's id matches the catalog item, the
                    // catalog item is a bundle, and the item has a currency map.
                    if (purchased.ItemId == intentData.CatalogItem.Id && intentData.CatalogItem.IsBundle && intentData.CatalogItem.BundledCurrency != null)
                    {
                        uint bundledGems = 0;
                        // Reads the "GP" entry. For example, a bundle with "GP" set to 500 gives
                        // gemsAmount 500. A value above int.MaxValue becomes negative in the
                        // default unchecked cast.
                        if(intentData.CatalogItem.BundledCurrency.TryGetValue("GP", out bundledGems)){
                            gemsAmount = (int)bundledGems;
                        }
                    }
                }

                await threading.AwaitSynchronizedAction(new CaldaTra.Threading.ThreadedActionSimpleAction(() =>
                {
                    StatusText = "Purchase Successful!";
                    BackButtonText = "Done";
                    BackButtonVisible = true;
                    // This is the only place wasSuccess becomes true, and HandleBackButton reads
                    // it.
                    wasSuccess = true;
                    // Adds to the current count, so with a start of 0 and a 500-gem bundle the
                    // counter shows 500.
                    PlayerGems += gemsAmount;
                }));
            }
            else if (purchaseAttempt.FailureType == CaldaTra.Extended.Cloud.Common.FailureType.PaymentPending)
            {
                // A pending payment leaves wasSuccess false, so going back reports Failure.
                await threading.AwaitSynchronizedAction(new CaldaTra.Threading.ThreadedActionSimpleAction(() =>
                {
                    StatusText = "Payment is pending, we'll notify when complete";
                    BackButtonText = "Okay";
                    BackButtonVisible = true;
                }));
            }
            else
            {
                await threading.AwaitSynchronizedAction(new CaldaTra.Threading.ThreadedActionSimpleAction(() =>
                {
                    StatusText = "Looks like something went wrong, sorry";
                    BackButtonText = "Done";
                    BackButtonVisible = true;
                }));
            }
        }

        /// <summary>
        /// Called on arrival at this screen. The cast throws if SourceValue is not a
        /// NativePurchaseStatusScreenIntentData. StartPurchaseFlow is not awaited, so this method
        /// returns at once while the purchase continues.
        /// </summary>
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            this.sourceIntent = intent;
            this.intentData = (NativePurchaseStatusScreenIntentData)intent.SourceValue;
            this.screenManager = screenManager;
            this.StartPurchaseFlow();
        }

        /// <summary>
        /// Intentionally empty; no result from another screen is handled here.
        /// </summary>
        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
        }

        /// <summary>
        /// Pending and failed purchases both report Failure, because only the success branch sets
        /// wasSuccess.
        /// </summary>
        public void HandleBackButton(object sender, ScreenLocationClickedArgs e)
        {
            if (sourceIntent != null)
            {
                if (wasSuccess)
                    sourceIntent.IntentResult = TransitionIntentResult.Success;
                else
                    sourceIntent.IntentResult = TransitionIntentResult.Failure;
            }
            // Hands the same intent object back to the screen manager with its result set.
            this.screenManager.TransitionBackReturningIntent(null, null, sourceIntent, true);
        }
    }
}
