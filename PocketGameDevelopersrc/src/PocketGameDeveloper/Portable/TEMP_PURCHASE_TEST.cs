/*
 * Shows three stacked buttons, each 0.3 high, at Y 0, 0.35 and 0.7, and starts an async task when
 * one is clicked. Only the bottom button's task does work: it loads a store and the catalog, picks
 * the store's first item and asks the in-app purchasing service to buy it. The other two tasks are
 * empty. The click handlers start the tasks without awaiting them, so a click returns at once.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;
using CaldaTra.Platform;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Complex;
using System.Linq;
using System.Threading.Tasks;

namespace PocketGameDeveloper.Portable
{
    public class TEMP_PURCHASE_TEST : UIControl
    {
        public TEMP_PURCHASE_TEST(ISystemProvider systemProvider)
            : base(systemProvider)
        {
            // This top button is wired to CheckSalesAsync, and the middle one to
            // CheckInventoryAsync.
            var cloudStorageButton = new Button(systemProvider);
            cloudStorageButton.Height = 0.3f;
            cloudStorageButton.UIStyleVariant = 1;
            cloudStorageButton.ButtonClicked += CheckSales_ButtonClicked;

            var marketplaceButton = new Button(systemProvider);
            marketplaceButton.Height = 0.3f;
            marketplaceButton.Y = 0.35f;
            marketplaceButton.UIStyleVariant = 1;
            marketplaceButton.ButtonClicked += CheckInventory_ButtonClicked;

            var iapButton = new Button(systemProvider);
            iapButton.Height = 0.3f;
            iapButton.Y = 0.7f;
            iapButton.UIStyleVariant = 1;
            iapButton.ButtonClicked += MakePurchase_ButtonClicked;

            AddChild(cloudStorageButton);
            AddChild(marketplaceButton);
            AddChild(iapButton);
        }

        private void MakePurchase_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            MakePurchaseAsync();
        }

        private void CheckInventory_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            CheckInventoryAsync();
        }

        private void CheckSales_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            CheckSalesAsync();
        }

        private async Task MakePurchaseAsync()
        {
            var services = systemProvider.GetSystem<ICloudServiceSystem>();
            var iap = services.InAppPurchasing;

            // Both the store request and the catalog request ask for fresh online data and prompt
            // for sign-in when the user is not signed in.
            var store = await iap.GetStore("gps_gems_store", RequestedMinimumCacheLevel.OnlineAndRefresh, LoginBehavior.PromptForLoginIfUserNotSignedIn);
            // The item bought is whichever entry First returns, and First throws when the store
            // has no items.
            var toBuy = store.Result.StoreItemsById.First().Value;
            var catalog = (await iap.GetCatalog(RequestedMinimumCacheLevel.OnlineAndRefresh, LoginBehavior.PromptForLoginIfUserNotSignedIn)).Result;
            var itemInfo = catalog.IAPItemsById[toBuy.ItemId];
            // The catalog entry is looked up by the store item's ItemId, and the price passed is
            // the currency value from that item's native purchase info.
            var success = await iap.PurchaseItem(itemInfo, store.Result, toBuy, toBuy.RuntimeNativePurchaseInfo.GetCurrencyValue(), true);
            var lol = success.ErrorMessage;
        }

        private async Task CheckInventoryAsync()
        {
        }

        private async Task CheckSalesAsync()
        {
        }

        private void DoNothing()
        {
        }
    }
}
