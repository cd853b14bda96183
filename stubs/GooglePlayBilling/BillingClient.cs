// Stand-in for Google Play Billing (Android.BillingClient.Api.BillingClient): the client the app
// builds, connects and asks for products, purchase flows, consumes, acknowledgements, owned
// purchases and history.
// Written from the app's callers in 008_CaldaTraExtendedGoogleIAPAndroid. Every request goes to
// the local store (GooglePlayBillingStandIn.PlayStore); callbacks arrive later on another thread,
// as the store's answers do on a phone.
using Android.App;
using Android.Content;
using GooglePlayBillingStandIn;

namespace Android.BillingClient.Api
{
    public class BillingClient
    {
        private readonly IPurchasesUpdatedListener purchasesUpdatedListener;
        private volatile bool isReady;

        private BillingClient(IPurchasesUpdatedListener purchasesUpdatedListener)
        {
            this.purchasesUpdatedListener = purchasesUpdatedListener;
        }

        public static class SkuType
        {
            public const string Inapp = "inapp";
            public const string Subs = "subs";
        }

        /// <summary>True once a connection has been set up.</summary>
        public bool IsReady
        {
            get { return isReady; }
        }

        public static Builder NewBuilder(Context context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            return new Builder();
        }

        /// <summary>Connects to the local store; the listener hears the outcome afterwards.</summary>
        public void StartConnection(IBillingClientStateListener listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }
            PlayStore.Answer(() =>
            {
                isReady = true;
                PlayStore.Connected(purchasesUpdatedListener);
                listener.OnBillingSetupFinished(new BillingResult(BillingResponseCode.Ok));
            });
        }

        /// <summary>Lists every requested product of the requested type, each with a title and price.</summary>
        public Task<QuerySkuDetailsResult> QuerySkuDetailsAsync(SkuDetailsParams skuDetailsParams)
        {
            if (skuDetailsParams == null)
            {
                throw new ArgumentNullException(nameof(skuDetailsParams));
            }
            return Task.Run(() =>
            {
                if (!isReady)
                {
                    return new QuerySkuDetailsResult(new BillingResult(BillingResponseCode.ServiceDisconnected), null);
                }
                IList<SkuDetails> details = PlayStore.DescribeProducts(skuDetailsParams.Skus, skuDetailsParams.SkuType);
                return new QuerySkuDetailsResult(new BillingResult(BillingResponseCode.Ok), details);
            });
        }

        /// <summary>Opens the store's purchase screen; the outcome arrives through the purchases-updated listener.</summary>
        public BillingResult LaunchBillingFlow(Activity activity, BillingFlowParams billingFlowParams)
        {
            if (billingFlowParams == null)
            {
                throw new ArgumentNullException(nameof(billingFlowParams));
            }
            if (!isReady)
            {
                BillingResult disconnected = new BillingResult(BillingResponseCode.ServiceDisconnected);
                PlayStore.Answer(() => purchasesUpdatedListener.OnPurchasesUpdated(disconnected, null));
                return disconnected;
            }
            PlayStore.Answer(() =>
            {
                (BillingResponseCode code, IList<Purchase> purchases) = PlayStore.RunPurchaseFlow(billingFlowParams.SkuDetails);
                purchasesUpdatedListener.OnPurchasesUpdated(new BillingResult(code), purchases);
            });
            return new BillingResult(BillingResponseCode.Ok);
        }

        public Task<ConsumeResult> ConsumeAsync(ConsumeParams consumeParams)
        {
            if (consumeParams == null)
            {
                throw new ArgumentNullException(nameof(consumeParams));
            }
            return Task.Run(() =>
            {
                BillingResponseCode code = isReady ? PlayStore.Consume(consumeParams.PurchaseToken) : BillingResponseCode.ServiceDisconnected;
                return new ConsumeResult(new BillingResult(code));
            });
        }

        public void AcknowledgePurchase(AcknowledgePurchaseParams acknowledgePurchaseParams, IAcknowledgePurchaseResponseListener listener)
        {
            if (acknowledgePurchaseParams == null)
            {
                throw new ArgumentNullException(nameof(acknowledgePurchaseParams));
            }
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }
            PlayStore.Answer(() =>
            {
                BillingResponseCode code = isReady ? PlayStore.Acknowledge(acknowledgePurchaseParams.PurchaseToken) : BillingResponseCode.ServiceDisconnected;
                listener.OnAcknowledgePurchaseResponse(new BillingResult(code));
            });
        }

        /// <summary>The latest purchase of each product of the given type, consumed or not, newest first.</summary>
        public Task<QueryPurchaseHistoryResult> QueryPurchaseHistoryAsync(string skuType)
        {
            return Task.Run(() =>
            {
                if (!isReady)
                {
                    return new QueryPurchaseHistoryResult(new BillingResult(BillingResponseCode.ServiceDisconnected), null);
                }
                return new QueryPurchaseHistoryResult(new BillingResult(BillingResponseCode.Ok), PlayStore.History(skuType));
            });
        }

        /// <summary>The purchases of the given type the user owns now (not consumed), paid or pending.</summary>
        public Task<QueryPurchasesResult> QueryPurchasesAsync(string skuType)
        {
            return Task.Run(() =>
            {
                if (!isReady)
                {
                    return new QueryPurchasesResult(new BillingResult(BillingResponseCode.ServiceDisconnected), null);
                }
                return new QueryPurchasesResult(new BillingResult(BillingResponseCode.Ok), PlayStore.Owned(skuType));
            });
        }

        public class Builder
        {
            private bool pendingPurchasesEnabled;
            private IPurchasesUpdatedListener listener;

            internal Builder()
            {
            }

            public Builder EnablePendingPurchases()
            {
                pendingPurchasesEnabled = true;
                return this;
            }

            public Builder SetListener(IPurchasesUpdatedListener purchasesUpdatedListener)
            {
                listener = purchasesUpdatedListener;
                return this;
            }

            /// <summary>A client needs a purchases listener and must accept pending purchases.</summary>
            public BillingClient Build()
            {
                if (listener == null)
                {
                    throw new ArgumentException("Please provide a valid listener for purchases updates.");
                }
                if (!pendingPurchasesEnabled)
                {
                    throw new ArgumentException("Support for pending purchases must be enabled.");
                }
                return new BillingClient(listener);
            }
        }
    }
}
