/*
 * Native purchase failures. The aliases at the end reuse existing values, so a switch can name
 * only one of each pair.
 */
namespace CaldaTra.Extended.Cloud.Common.NativeIAP
{
    public enum NativePurchaseError
    {
        BillingUnavailable,
        DeveloperError,
        ItemUnavailable,
        GeneralError,
        UserCancelled,

        AppStoreUnavailable,
        PaymentNotAllowed,
        PaymentInvalid,
        InvalidProduct,
        ProductRequestFailed,
        RestoreFailed,

        ServiceUnavailable,
        AlreadyOwned,
        NotOwned,
        FeatureNotSupported,

        ServiceDisconnected,
        /// <summary>
        /// Values count up from zero, which makes this 16; adding a member above it shifts every
        /// later value.
        /// </summary>
        ServiceTimeout,

        // The names the Google billing client reads for the same errors.
        ProductNotOwned = NotOwned,
        ProductUnavailable = ItemUnavailable,
        ActionNotSupported = FeatureNotSupported,
        Unknown = GeneralError,
    }
}
