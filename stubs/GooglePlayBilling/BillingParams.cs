// Stand-in for Google Play Billing (Android.BillingClient.Api): the request parameters the app
// builds (product query, consume, acknowledge, purchase flow) and the listener interfaces its
// callback handlers implement. Written from the app's callers in 008_CaldaTraExtendedGoogleIAPAndroid.
namespace Android.BillingClient.Api
{
    public class SkuDetailsParams
    {
        private SkuDetailsParams(IList<string> skus, string skuType)
        {
            Skus = skus;
            SkuType = skuType;
        }

        internal IList<string> Skus { get; }
        internal string SkuType { get; }

        public static Builder NewBuilder()
        {
            return new Builder();
        }

        public class Builder
        {
            private List<string> skus;
            private string skuType;

            internal Builder()
            {
            }

            public Builder SetSkusList(IList<string> skusList)
            {
                skus = skusList == null ? null : new List<string>(skusList);
                return this;
            }

            public Builder SetType(string type)
            {
                skuType = type;
                return this;
            }

            public SkuDetailsParams Build()
            {
                if (skus == null)
                {
                    throw new ArgumentException("SKU list must be set");
                }
                if (string.IsNullOrEmpty(skuType))
                {
                    throw new ArgumentException("SKU type must be set");
                }
                return new SkuDetailsParams(skus, skuType);
            }
        }
    }

    public class ConsumeParams
    {
        private ConsumeParams(string purchaseToken)
        {
            PurchaseToken = purchaseToken;
        }

        internal string PurchaseToken { get; }

        public static Builder NewBuilder()
        {
            return new Builder();
        }

        public class Builder
        {
            private string purchaseToken;

            internal Builder()
            {
            }

            public Builder SetPurchaseToken(string token)
            {
                purchaseToken = token;
                return this;
            }

            public ConsumeParams Build()
            {
                if (string.IsNullOrEmpty(purchaseToken))
                {
                    throw new ArgumentException("Purchase token must be set");
                }
                return new ConsumeParams(purchaseToken);
            }
        }
    }

    public class AcknowledgePurchaseParams
    {
        private AcknowledgePurchaseParams(string purchaseToken)
        {
            PurchaseToken = purchaseToken;
        }

        internal string PurchaseToken { get; }

        public static Builder NewBuilder()
        {
            return new Builder();
        }

        public class Builder
        {
            private string purchaseToken;

            internal Builder()
            {
            }

            public Builder SetPurchaseToken(string token)
            {
                purchaseToken = token;
                return this;
            }

            public AcknowledgePurchaseParams Build()
            {
                if (string.IsNullOrEmpty(purchaseToken))
                {
                    throw new ArgumentException("Purchase token must be set");
                }
                return new AcknowledgePurchaseParams(purchaseToken);
            }
        }
    }

    public class BillingFlowParams
    {
        private BillingFlowParams(SkuDetails skuDetails)
        {
            SkuDetails = skuDetails;
        }

        internal SkuDetails SkuDetails { get; }

        public static Builder NewBuilder()
        {
            return new Builder();
        }

        public class Builder
        {
            private SkuDetails skuDetails;

            internal Builder()
            {
            }

            public Builder SetSkuDetails(SkuDetails details)
            {
                skuDetails = details;
                return this;
            }

            public BillingFlowParams Build()
            {
                if (skuDetails == null)
                {
                    throw new ArgumentException("SkuDetails must be set");
                }
                return new BillingFlowParams(skuDetails);
            }
        }
    }

    public interface IBillingClientStateListener
    {
        void OnBillingServiceDisconnected();

        void OnBillingSetupFinished(BillingResult billingResult);
    }

    public interface IPurchasesUpdatedListener
    {
        void OnPurchasesUpdated(BillingResult billingResult, IList<Purchase> purchases);
    }

    public interface IAcknowledgePurchaseResponseListener
    {
        void OnAcknowledgePurchaseResponse(BillingResult billingResult);
    }

    public interface IConsumeResponseListener
    {
        void OnConsumeResponse(BillingResult billingResult, string purchaseToken);
    }

    public interface IPurchaseHistoryResponseListener
    {
        void OnPurchaseHistoryResponse(BillingResult billingResult, IList<PurchaseHistoryRecord> purchaseHistoryRecordList);
    }

    public interface ISkuDetailsResponseListener
    {
        void OnSkuDetailsResponse(BillingResult billingResult, IList<SkuDetails> skuDetailsList);
    }
}
