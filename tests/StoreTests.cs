using System.Runtime.CompilerServices;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Extended.Cloud.Common.InAppPurchasing;
using PocketGameDeveloper.src.UI.Screens;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    [Collection("Device")]
    public class StoreTests
    {
        private readonly App app;

        public StoreTests(App app)
        {
            this.app = app;
        }

        /// <summary>
        /// The test run's own PlayFab title, set up as its operator would before any player signs
        /// in: the catalog, the app's coin store and gem store, and 15 coins for a new player.
        /// </summary>
        [ModuleInitializer]
        internal static void SetUpTitle()
        {
            // A new temporary directory each run means every run begins with a fresh title and
            // fresh balances.
            string title = Directory.CreateTempSubdirectory("playfab-title").FullName;
            Environment.SetEnvironmentVariable("PLAYFAB_STANDIN_DIR", title);
            Directory.CreateDirectory(Path.Combine(title, "stores"));
            // A new player starts with 15 MC and 0 GP.
            File.WriteAllText(Path.Combine(title, "virtual-currencies.json"), "{ \"MC\": 15, \"GP\": 0 }");
            // The coin bundle grants the max_entities item. The gem bundles grant GP only.
            File.WriteAllText(Path.Combine(title, "catalog.json"), @"[
                { ""ItemId"": ""max_entities"", ""DisplayName"": ""Max objects"" },
                { ""ItemId"": ""max_entities_5_bundle"", ""DisplayName"": ""5 more objects"", ""VirtualCurrencyPrices"": { ""MC"": 10 }, ""Bundle"": { ""BundledItems"": [ ""max_entities"" ] } },
                { ""ItemId"": ""gps_gembundle_20"", ""DisplayName"": ""20 Gems"", ""RealCurrencyPrices"": { ""RM"": 99 }, ""Bundle"": { ""BundledVirtualCurrencies"": { ""GP"": 20 } } },
                { ""ItemId"": ""gps_gembundle_100"", ""DisplayName"": ""100 Gems"", ""RealCurrencyPrices"": { ""RM"": 399 }, ""Bundle"": { ""BundledVirtualCurrencies"": { ""GP"": 100 } } } ]");
            File.WriteAllText(Path.Combine(title, "stores", "max_objects_store.json"),
                @"{ ""MarketingData"": { ""DisplayName"": ""More objects"" }, ""Store"": [ { ""ItemId"": ""max_entities_5_bundle"", ""VirtualCurrencyPrices"": { ""MC"": 10 } } ] }");
            File.WriteAllText(Path.Combine(title, "stores", "gps_gems_store.json"),
                @"{ ""Store"": [ { ""ItemId"": ""gps_gembundle_20"", ""RealCurrencyPrices"": { ""RM"": 99 } }, { ""ItemId"": ""gps_gembundle_100"", ""RealCurrencyPrices"": { ""RM"": 399 } } ] }");
        }

        private IInAppPurchasing Iap => app.Engine.GetSystem<ICloudServiceSystem>().InAppPurchasing;

        private async Task<IAPUserInventory> Inventory()
        {
            var inventory = await Iap.GetUserInventory();
            Assert.True(inventory.WasSuccess, inventory.ErrorMessage);
            return inventory.Result;
        }

        private static int Balance(IAPUserInventory inventory, string currency)
        {
            // A currency missing from the inventory counts as 0.
            return inventory.Currency.FirstOrDefault(c => c.CurrencyId == currency)?.Amount ?? 0;
        }

        private async Task<(IAPCatalog, IAPStore)> Store(string storeId)
        {
            var catalog = await Iap.GetCatalog();
            var store = await Iap.GetStore(storeId);
            Assert.True(catalog.WasSuccess && store.WasSuccess, catalog.ErrorMessage + store.ErrorMessage);
            return (catalog.Result, store.Result);
        }

        [Fact]
        public async Task StoreListsPricesCoinsBuyOnlyWhatTheyCoverAndUnpaidBillingGrantsNothing()
        {
            var (catalog, coinStore) = await Store("max_objects_store");
            // The expanded store pairs each store entry with its catalog item.
            var bundle = new IAPExpandedStore(coinStore, catalog).Items.Single();
            Assert.Equal("5 more objects", bundle.CatalogItem.DisplayName);
            Assert.Equal(("MC", 10), (bundle.VirtualMoneyValues.Single().CurrencyId, bundle.VirtualMoneyValues.Single().StoreAmount));

            var (_, gemStore) = await Store("gps_gems_store");
            var gems = new IAPExpandedStore(gemStore, catalog).Items;
            Assert.Equal(new[] { "gps_gembundle_20", "gps_gembundle_100" }, gems.Select(i => i.CatalogItem.Id));
            Assert.Equal(("RM", 99), (gems[0].RealMoneyValues.Single().CurrencyId, gems[0].RealMoneyValues.Single().StoreAmount));
            // The real-money price of 99 RM shows as $0.99.
            Assert.Equal("$0.99", gems[0].StoreItem.RuntimeNativePurchaseInfo.LocalizedPrice);

            Assert.Equal(15, Balance(await Inventory(), "MC"));
            // 15 MC − 10 = 5 MC, and the bundle's max_entities item is granted.
            var bought = await Iap.PurchaseItem(bundle.CatalogItem, coinStore, bundle.StoreItem, bundle.StoreItem.VirtualMoneyValues.Single());
            Assert.True(bought.WasSuccess, bought.ErrorMessage);
            var afterBuy = await Inventory();
            Assert.Equal(5, Balance(afterBuy, "MC"));
            Assert.Contains(afterBuy.Items, i => i.ItemId == "max_entities");

            // 5 MC cannot cover 10, so the purchase is refused and the balance stays at 5.
            var refused = await Iap.PurchaseItem(bundle.CatalogItem, coinStore, bundle.StoreItem, bundle.StoreItem.VirtualMoneyValues.Single());
            Assert.Equal((false, FailureType.NotEnoughCurrency), (refused.WasSuccess, refused.FailureType));
            Assert.Equal(5, Balance(await Inventory(), "MC"));

            var gem = gems[0].StoreItem;
            // The billing step is not paid, so the purchase fails and no item or GP is added.
            var unpaid = await Iap.PurchaseItem(gems[0].CatalogItem, gemStore, gem, gem.RuntimeNativePurchaseInfo.GetCurrencyValue());
            Assert.False(unpaid.WasSuccess);
            var afterUnpaid = await Inventory();
            Assert.Equal(afterBuy.Items.Count, afterUnpaid.Items.Count);
            Assert.Equal(Balance(afterBuy, "GP"), Balance(afterUnpaid, "GP"));
        }

        [Fact]
        public async Task PendingPaymentPaidLaterIsGrantedAndShownOverTheCurrentScreen()
        {
            var (catalog, gemStore) = await Store("gps_gems_store");
            var gem = gemStore.StoreItemsById["gps_gembundle_100"];
            // The next purchase of this item is left pending rather than completed.
            GooglePlayBillingStandIn.PlayStore.LeaveNextPurchasePending("gps_gembundle_100");
            var pending = await Iap.PurchaseItem(catalog.IAPItemsById["gps_gembundle_100"], gemStore, gem, gem.RuntimeNativePurchaseInfo.GetCurrencyValue());
            Assert.Equal(FailureType.PaymentPending, pending.FailureType);
            // Read after the pending purchase, so it shows that nothing was granted yet. Only the
            // difference is checked, so GP granted in earlier tests does not matter.
            int gemsBefore = Balance(await Inventory(), "GP");
            int screensBefore = app.Screens.AllScreens.Count;

            GooglePlayBillingStandIn.PlayStore.PayPendingPurchase("gps_gembundle_100");
            // Waits up to 100 × 100 ms = 10 s for the resolved screen to appear over the current
            // one.
            for (int i = 0; i < 100 && !app.Shown().Any(c => c is OutOfBandPurchaseResolvedScreen); i++)
            {
                await Task.Delay(100);
            }

            Assert.Contains(app.Shown(), c => c is OutOfBandPurchaseResolvedScreen);
            Assert.Equal(gemsBefore + 100, Balance(await Inventory(), "GP"));
            // Closing the resolved screen must bring the stack back to its earlier count.
            app.OnGameThread(() => app.Screens.TransitionBack(null, null));
            Assert.Equal(screensBefore, app.Screens.AllScreens.Count);
        }
    }
}
