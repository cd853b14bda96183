using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common.NativeIAP;
using CaldaTra.Extended.FirebaseCrashlytics.Android;
using CaldaTra.Extended.GoogleIAP.Android;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    public class BillingTests
    {
        private static NativeGoogleBillingClient NewClient(params string[] skus)
        {
            var systems = new BasicSystemProvider();
            systems.RegisterSystem<IAnalyticsSystem>(new FirebaseCrashlyticsSystem(Android.App.Application.Context, () => { }));
            // The SKU list passed here is the client's product list; the products query below asks
            // for the same two.
            var client = new NativeGoogleBillingClient(new List<string>(skus), new Android.App.Activity());
            client.Initialize(NativeIAPPlatforms.GooglePlayServices, null, systems);
            return client;
        }

        [Fact]
        public async Task PurchaseComesBackUnpaidAndOwnsNothing()
        {
            var client = NewClient("gps_gembundle_20", "gps_gembundle_100");

            var products = await client.GetProductsAsync(new List<string> { "gps_gembundle_20", "gps_gembundle_100" });
            Assert.True(products.WasSuccess);
            Assert.Equal(2, products.Result.Count);

            // No payment is queued, so the purchase fails with no result and the purchase list
            // stays empty.
            var purchase = await client.PurchaseAsync("gps_gembundle_20");
            Assert.False(purchase.WasSuccess);
            Assert.Null(purchase.Result);

            var owned = await client.GetPurchasesAsync();
            Assert.Empty(owned.Result);
        }

        [Fact]
        public async Task PaidPurchaseIsAcknowledgedThenConsumedOnce()
        {
            var client = NewClient("gps_gembundle_100");
            // Marks the next purchase of this SKU as paid; without it the purchase fails as in the
            // first test.
            GooglePlayBillingStandIn.PlayStore.PayNextPurchase("gps_gembundle_100");

            var purchase = await client.PurchaseAsync("gps_gembundle_100");
            Assert.True(purchase.WasSuccess);
            // A paid purchase still reports Pending; it is acknowledged before it is consumed.
            Assert.Equal(NativePurchaseState.Pending, purchase.Result.PurchaseState);
            Assert.True((await client.AcknowledgePurchaseAsync(purchase.Result)).Result);

            Assert.True((await client.ConsumePurchaseAsync(purchase.Result.PurchaseToken)).Result);
            // A token consumes once; a second call on the same token returns false.
            Assert.False((await client.ConsumePurchaseAsync(purchase.Result.PurchaseToken)).Result);
        }
    }
}
