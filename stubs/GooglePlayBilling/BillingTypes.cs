// Stand-in for Google Play Billing (Android.BillingClient.Api): the response codes, results and
// store records (purchases, history records, product details) the app reads. Written from the
// app's callers in 008_CaldaTraExtendedGoogleIAPAndroid; values are filled in by the local store.
namespace Android.BillingClient.Api
{
    /// <summary>What the store answered to a request.</summary>
    public enum BillingResponseCode
    {
        /// <summary>
        /// Only the names follow the library. There Ok is 0, ServiceDisconnected is -1,
        /// ServiceTimeout is -3 and the rest run from 1 to 8 in another order, so convert these by
        /// name, never by number.
        /// </summary>
        Ok,
        UserCancelled,
        ServiceTimeout,
        ServiceDisconnected,
        ServiceUnavailable,
        BillingUnavailable,
        FeatureNotSupported,
        ItemUnavailable,
        ItemAlreadyOwned,
        ItemNotOwned,
        DeveloperError,
        Error
    }

    public enum PurchaseState
    {
        Unspecified,
        Purchased,
        Pending
    }

    public class BillingResult
    {
        internal BillingResult(BillingResponseCode responseCode)
        {
            ResponseCode = responseCode;
        }

        public BillingResponseCode ResponseCode { get; }

        public override string ToString()
        {
            return "BillingResult(" + ResponseCode + ")";
        }
    }

    /// <summary>One product as the store lists it.</summary>
    public class SkuDetails
    {
        internal SkuDetails(string sku, string type, string title, string price, long priceAmountMicros, string priceCurrencyCode)
        {
            Sku = sku;
            Type = type;
            Title = title;
            // This stub fixes the description to the title, while the library reads a separate
            // description from the product's data.
            Description = title;
            Price = price;
            PriceAmountMicros = priceAmountMicros;
            PriceCurrencyCode = priceCurrencyCode;
            OriginalPrice = price;
            OriginalPriceAmountMicros = priceAmountMicros;
            IntroductoryPrice = "";
            IntroductoryPricePeriod = "";
            SubscriptionPeriod = "";
            FreeTrialPeriod = "";
            IconUrl = "";
        }

        public string Sku { get; }
        public string Type { get; }
        public string Title { get; }
        public string Description { get; }
        public string Price { get; }
        public long PriceAmountMicros { get; }
        public string PriceCurrencyCode { get; }
        public string OriginalPrice { get; }
        public long OriginalPriceAmountMicros { get; }
        public string IntroductoryPrice { get; }
        public long IntroductoryPriceAmountMicros { get; }
        public int IntroductoryPriceCycles { get; }
        public string IntroductoryPricePeriod { get; }
        public string SubscriptionPeriod { get; }
        public string FreeTrialPeriod { get; }
        public string IconUrl { get; }
    }

    /// <summary>A purchase the user owns, as the store reported it at that moment.</summary>
    public class Purchase
    {
        internal Purchase(IList<string> skus, string purchaseToken, string orderId, PurchaseState purchaseState, long purchaseTime, bool isAcknowledged, bool isAutoRenewing, string originalJson)
        {
            Skus = skus;
            PurchaseToken = purchaseToken;
            OrderId = orderId;
            PurchaseState = purchaseState;
            PurchaseTime = purchaseTime;
            IsAcknowledged = isAcknowledged;
            IsAutoRenewing = isAutoRenewing;
            OriginalJson = originalJson;
            DeveloperPayload = "";
            Signature = "";
        }

        public IList<string> Skus { get; }
        public string PurchaseToken { get; }
        public string OrderId { get; }
        public PurchaseState PurchaseState { get; }

        /// <summary>Milliseconds since the Unix epoch.</summary>
        public long PurchaseTime { get; }
        public bool IsAcknowledged { get; }
        public bool IsAutoRenewing { get; }
        public string DeveloperPayload { get; }
        public string OriginalJson { get; }

        /// <summary>The local store signs nothing, so this is empty.</summary>
        public string Signature { get; }
    }

    /// <summary>The latest purchase of a product, consumed or not.</summary>
    public class PurchaseHistoryRecord
    {
        internal PurchaseHistoryRecord(IList<string> skus, string purchaseToken, long purchaseTime, string originalJson)
        {
            Skus = skus;
            PurchaseToken = purchaseToken;
            PurchaseTime = purchaseTime;
            OriginalJson = originalJson;
            DeveloperPayload = "";
            Signature = "";
        }

        public IList<string> Skus { get; }
        public string PurchaseToken { get; }
        public long PurchaseTime { get; }
        public string DeveloperPayload { get; }
        public string OriginalJson { get; }
        public string Signature { get; }
    }

    public class QuerySkuDetailsResult
    {
        internal QuerySkuDetailsResult(BillingResult result, IList<SkuDetails> skuDetails)
        {
            Result = result;
            SkuDetails = skuDetails;
        }

        public BillingResult Result { get; }
        public IList<SkuDetails> SkuDetails { get; }
    }

    public class QueryPurchaseHistoryResult
    {
        internal QueryPurchaseHistoryResult(BillingResult result, IList<PurchaseHistoryRecord> purchaseHistoryRecords)
        {
            Result = result;
            PurchaseHistoryRecords = purchaseHistoryRecords;
        }

        public BillingResult Result { get; }
        public IList<PurchaseHistoryRecord> PurchaseHistoryRecords { get; }
    }

    public class QueryPurchasesResult
    {
        internal QueryPurchasesResult(BillingResult result, IList<Purchase> purchases)
        {
            Result = result;
            Purchases = purchases;
        }

        public BillingResult Result { get; }
        public IList<Purchase> Purchases { get; }
    }

    public class ConsumeResult
    {
        internal ConsumeResult(BillingResult billingResult)
        {
            BillingResult = billingResult;
        }

        public BillingResult BillingResult { get; }
    }
}
