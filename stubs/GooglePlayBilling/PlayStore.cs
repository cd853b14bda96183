// Stand-in machinery for Google Play Billing (not a Google API): the local store every
// BillingClient talks to. It lists any product it is asked about with a title and one price,
// answers every purchase flow unpaid (user cancelled), and keeps the purchases made in this process.
// Only a test's own call to PlayStore.PayNextPurchase makes a purchase flow succeed, and only its
// calls to LeaveNextPurchasePending and PayPendingPurchase make a flow end pending and that payment
// clear later; the program never calls them.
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
        private static readonly Dictionary<string, int> pendingFlows = new Dictionary<string, int>();
        private static readonly HashSet<IPurchasesUpdatedListener> listeners = new HashSet<IPurchasesUpdatedListener>();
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

        /// <summary>
        /// The user picks a slow payment method in the next purchase flow for this product (one
        /// flow per call): the flow ends with a pending purchase. Only tests call this.
        /// </summary>
        public static void LeaveNextPurchasePending(string sku)
        {
            lock (gate)
            {
                pendingFlows.TryGetValue(sku, out int count);
                pendingFlows[sku] = count + 1;
            }
        }

        /// <summary>
        /// The payment of the pending purchase of this product clears, while no purchase flow
        /// waits: the purchase becomes paid and every connected client's purchases listener hears
        /// of it, as the store tells a running app. Only tests call this.
        /// </summary>
        public static void PayPendingPurchase(string sku)
        {
            List<Purchase> paid;
            List<IPurchasesUpdatedListener> told;
            lock (gate)
            {
                StorePurchase purchase = purchases.FirstOrDefault(p => p.Sku == sku && p.Pending && !p.Consumed);
                if (purchase == null)
                {
                    throw new InvalidOperationException("No pending purchase of " + sku);
                }
                purchase.Pending = false;
                paid = new List<Purchase> { purchase.ToPurchase() };
                told = listeners.ToList();
            }
            foreach (IPurchasesUpdatedListener listener in told)
            {
                Answer(() => listener.OnPurchasesUpdated(new BillingResult(BillingResponseCode.Ok), paid));
            }
        }

        internal static void Connected(IPurchasesUpdatedListener listener)
        {
            lock (gate)
            {
                listeners.Add(listener);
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
        /// Each flow uses up one paid mark of its product, else one pending mark, if there is one.
        /// An owned, unconsumed product answers ItemAlreadyOwned; otherwise the user pays if the
        /// flow was marked paid, leaves the payment pending if it was marked pending, and cancels
        /// if not.
        /// </summary>
        internal static (BillingResponseCode, IList<Purchase>) RunPurchaseFlow(SkuDetails product)
        {
            lock (gate)
            {
                bool paid = paidFlows.TryGetValue(product.Sku, out int count) && count > 0;
                bool pending = !paid && pendingFlows.TryGetValue(product.Sku, out count) && count > 0;
                if (paid)
                {
                    paidFlows[product.Sku] = count - 1;
                }
                if (pending)
                {
                    pendingFlows[product.Sku] = count - 1;
                }
                if (purchases.Any(p => p.Sku == product.Sku && !p.Consumed))
                {
                    return (BillingResponseCode.ItemAlreadyOwned, null);
                }
                if (!paid && !pending)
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
                    PurchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    Pending = pending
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

        /// <summary>The purchases of the given type not consumed yet, oldest first.</summary>
        internal static IList<Purchase> Owned(string skuType)
        {
            lock (gate)
            {
                return purchases.Where(p => p.SkuType == skuType && !p.Consumed).Select(p => p.ToPurchase()).ToList();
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
            public bool Pending;

            public Purchase ToPurchase()
            {
                string json = JsonSerializer.Serialize(new Dictionary<string, object>
                {
                    ["orderId"] = OrderId,
                    ["productId"] = Sku,
                    ["purchaseTime"] = PurchaseTime,
                    ["purchaseState"] = Pending ? 4 : 0,
                    ["purchaseToken"] = PurchaseToken,
                    ["acknowledged"] = Acknowledged
                });
                return new Purchase(new List<string> { Sku }, PurchaseToken, OrderId, Pending ? PurchaseState.Pending : PurchaseState.Purchased, PurchaseTime, Acknowledged, SkuType == BillingClient.SkuType.Subs, json);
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
