/*
 * Backs one gem pack button in the gem store. The constructor copies the item's price text,
 * catalog display name and display position into notifying properties and loads the shared "gem"
 * sprite. GemPurchasesScreen's button template binds to Image, ItemRealCost and ItemName and
 * routes the button's click to HandlePurchaseClick. A click builds a fresh purchase status screen
 * and view model, seeds the gem count from the parent GemPurchasesVM, and hands both to the screen
 * manager with an intent carrying the store, store item and catalog item. The screen manager comes
 * from the constructor, and a later transition fills it in only when it is still null.
 */
using PocketGameDeveloper.src.UI.Screens.StorePages;

using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.Engine.Systems;

namespace PocketGameDeveloper.src.UI.Screens.StorePages
{
    public class GemPurchaseOptionButtonVM : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        private string itemName;
        public string ItemName
        {
            get => itemName;
            set
            {
                itemName = value;

                NotifyPropertyChange("ItemName");
            }
        }

        private string itemRealCost;
        public string ItemRealCost
        {
            get => itemRealCost;
            set
            {
                itemRealCost = value;
                NotifyPropertyChange("ItemRealCost");
            }
        }

        private uint displayIndex;
        public uint DisplayIndex
        {
            get => displayIndex;
            set
            {
                displayIndex = value;

                NotifyPropertyChange("DisplayIndex");
            }
        }

        private ObjectHandle<SpriteImage> image;
        public ObjectHandle<SpriteImage> Image
        {
            get => image;
            set
            {
                image = value;
                NotifyPropertyChange("Image");
            }
        }



        IAPStoreItem storeItem;
        IAPCatalogItem catalogItem;
        IAPStore store;

        public GemPurchaseOptionButtonVM(GemPurchasesVM parentVM,IAPStore store, IAPStoreItem storeItem, IAPCatalogItem catalogItem, ScreenManager screenManager, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            this.screenManager = screenManager;
            this.storeItem = storeItem;
            this.catalogItem = catalogItem;
            this.store = store;
            ParentVM = parentVM;

            // The price comes from the store item's native purchase info, not from the catalog
            // item, and DisplayAmount is already text, so no formatting happens here.
            IAPCurrencyValue storeItemCost = storeItem.RuntimeNativePurchaseInfo.GetCurrencyValue();

            ItemRealCost = storeItemCost.DisplayAmount;
            ItemName = catalogItem.DisplayName;

            DisplayIndex = storeItem.DisplayPosition;

            var assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            // Every option loads the same "gem" sprite whatever the item is, so packs differ on
            // screen only by name and price.
            Image = assetCache.LoadAssetBySpecialName<SpriteImage>("gem");
        }

        ISystemProvider systemProvider;
        ScreenManager screenManager;

        /// <summary>
        /// GemPurchasesScreen's template binds its ButtonClicked event to this method by name. The
        /// sender and args are never read.
        /// </summary>
        public void HandlePurchaseClick(object bla, ScreenLocationClickedArgs args)
        {
            TransitionIntent intent;
            NativePurchaseStatusScreenIntentData introData;

            // The status screen receives the store, store item and catalog item through this
            // intent data, so it needs no reference back to this view model.
            introData = new NativePurchaseStatusScreenIntentData(storeItem, catalogItem, store);

            intent = new TransitionIntent(2003, introData);

            NativePurchaseStatusScreen purchaseStatusScreen;
            NativePurchaseStatusVM purchaseStatusVM;

            purchaseStatusScreen = new NativePurchaseStatusScreen(systemProvider);
            purchaseStatusVM = new NativePurchaseStatusVM(systemProvider);
            purchaseStatusScreen.DataContext = purchaseStatusVM;
            // PlayerGems is an int, so this copies the count as it is at click time. Later changes
            // on ParentVM do not reach the status view model.
            purchaseStatusVM.PlayerGems = ParentVM.PlayerGems;

            screenManager.TransitionToNewScreenForControl(purchaseStatusScreen, null, null, intent);
        }

        GemPurchasesVM ParentVM;

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
        }

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            // This keeps the manager passed to the constructor. A transition supplies one only
            // when construction received null.
            if (this.screenManager == null)
            {
                this.screenManager = screenManager;
            }
        }
    }
}
