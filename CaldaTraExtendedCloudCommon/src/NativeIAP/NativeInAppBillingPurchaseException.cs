using System;

namespace CaldaTra.Extended.Cloud.Common.NativeIAP
{
    /// <summary>
    /// A native store call that failed, with the store's error in the shared vocabulary.
    /// </summary>
    public class NativeInAppBillingPurchaseException : Exception
    {
        public NativePurchaseError PurchaseError { get; private set; }

        public NativeInAppBillingPurchaseException(NativePurchaseError purchaseError)
            : base("Native in-app billing failed with " + purchaseError)
        {
            PurchaseError = purchaseError;
        }
    }
}
