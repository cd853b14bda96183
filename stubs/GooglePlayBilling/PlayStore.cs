// Stand-in machinery for Google Play Billing (not a Google API): the local store every
// BillingClient talks to. It lists any product it is asked about with a title and one price,
// answers every purchase flow unpaid (user cancelled), and keeps the purchases made in this process.
// Only a test's own call to PlayStore.PayNextPurchase makes a purchase flow succeed; the program
// never calls it.
using System.Text.Json;
using Android.BillingClient.Api;

namespace GooglePlayBillingStandIn
{
    public static class PlayStore
    {
        /// <summary>Every product costs the same on the local store.</summary>
        private const string PriceText = "$0.99";
        private const long PriceAmountMicros = 990000;
        private const string PriceCurrencyCode = "USD";

        private static readonly object gate = new object();
        private static readonly Dictionary<string, int> paidFlows = new Dictionary<string, int>();
        private static readonly List<StorePurchase> purchases = new List<StorePurchase>();
        private static int orderCount;

        /// <summary>
        /// The user pays in the next purchase flow for this product (one flow per call); without it
        /// every flow ends with the user cancelling. Only tests call this.
        /// </summary>
        public static void PayNextPurchase(string sku)
        {
            if (string.IsNullOrEmpty(sku))
            {
                throw new ArgumentException("A product id is needed", nameof(sku));
            }
            lock (gate)
            {
                paidFlows.TryGetValue(sku, out int count);
                paidFlows[sku] = count + 1;
            }
        }

        /// <summary>Runs a store answer after the request returns, on another thread.</summary>
        internal static void Answer(Action answer)
        {
            Task.Run(() =>
            {
                try
                {
                    answer();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Google Play Billing listener threw: " + e);
                }
            });
        }

        internal static IList<SkuDetails> DescribeProducts(IList<string> skus, string skuType)
        {
            List<SkuDetails> details = new List<SkuDetails>();
            foreach (string sku in skus.Distinct())
            {
                if (string.IsNullOrWhiteSpace(sku))
                {
                    continue;
                }
                string title = sku.Replace('_', ' ').Replace('.', ' ');
                details.Add(new SkuDetails(sku, skuType, title, PriceText, PriceAmountMicros, PriceCurrencyCode));
            }
            return details;
        }

        /// <summary>
        /// Each flow uses up one paid mark of its product, if there is one. An owned, unconsumed
        /// product answers ItemAlreadyOwned; otherwise the user pays if the flow was marked paid,
        /// and cancels if not.
        /// </summary>
        internal static (BillingResponseCode, IList<Purchase>) RunPurchaseFlow(SkuDetails product)
        {
            lock (gate)
            {
                bool paid = paidFlows.TryGetValue(product.Sku, out int count) && count > 0;
                if (paid)
                {
                    paidFlows[product.Sku] = count - 1;
                }
                if (purchases.Any(p => p.Sku == product.Sku && !p.Consumed))
                {
                    return (BillingResponseCode.ItemAlreadyOwned, null);
                }
                if (!paid)
                {
                    return (BillingResponseCode.UserCancelled, null);
                }

                orderCount++;
                StorePurchase purchase = new StorePurchase
                {
                    Sku = product.Sku,
                    SkuType = product.Type,
                    PurchaseToken = Guid.NewGuid().ToString("N"),
                    OrderId = "GPA.0000-0000-0000-" + orderCount.ToString("D5"),
                    PurchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                };
                purchases.Add(purchase);
                return (BillingResponseCode.Ok, new List<Purchase> { purchase.ToPurchase() });
            }
        }

        internal static BillingResponseCode Consume(string purchaseToken)
        {
            lock (gate)
            {
                StorePurchase purchase = purchases.FirstOrDefault(p => p.PurchaseToken == purchaseToken && !p.Consumed);
                if (purchase == null || purchase.SkuType != BillingClient.SkuType.Inapp)
                {
                    return BillingResponseCode.ItemNotOwned;
                }
                purchase.Consumed = true;
                return BillingResponseCode.Ok;
            }
        }

        internal static BillingResponseCode Acknowledge(string purchaseToken)
        {
            lock (gate)
            {
                StorePurchase purchase = purchases.FirstOrDefault(p => p.PurchaseToken == purchaseToken && !p.Consumed);
                if (purchase == null)
                {
                    return BillingResponseCode.ItemNotOwned;
                }
                purchase.Acknowledged = true;
                return BillingResponseCode.Ok;
            }
        }

        internal static IList<PurchaseHistoryRecord> History(string skuType)
        {
            lock (gate)
            {
                return purchases
                    .Where(p => p.SkuType == skuType)
                    .GroupBy(p => p.Sku)
                    .Select(g => g.OrderByDescending(p => p.PurchaseTime).First())
                    .OrderByDescending(p => p.PurchaseTime)
                    .Select(p => new PurchaseHistoryRecord(new List<string> { p.Sku }, p.PurchaseToken, p.PurchaseTime, p.HistoryJson()))
                    .ToList();
            }
        }

        private class StorePurchase
        {
            public string Sku;
            public string SkuType;
            public string PurchaseToken;
            public string OrderId;
            public long PurchaseTime;
            public bool Acknowledged;
            public bool Consumed;

            public Purchase ToPurchase()
            {
                string json = JsonSerializer.Serialize(new Dictionary<string, object>
                {
                    ["orderId"] = OrderId,
                    ["productId"] = Sku,
                    ["purchaseTime"] = PurchaseTime,
                    ["purchaseState"] = 0,
                    ["purchaseToken"] = PurchaseToken,
                    ["acknowledged"] = Acknowledged
                });
                return new Purchase(new List<string> { Sku }, PurchaseToken, OrderId, PurchaseState.Purchased, PurchaseTime, Acknowledged, SkuType == BillingClient.SkuType.Subs, json);
            }

            public string HistoryJson()
            {
                return JsonSerializer.Serialize(new Dictionary<string, object>
                {
                    ["productId"] = Sku,
                    ["purchaseToken"] = PurchaseToken,
                    ["purchaseTime"] = PurchaseTime
                });
            }
        }
    }
}
