using System;
using System.Collections.Generic;
using System.Linq;
using Android.BillingClient.Api;
using CaldaTra.Extended.Cloud.Common.NativeIAP;

namespace CaldaTra.Extended.GoogleIAP.Android;

/// <summary>
/// Helper class for BillingClient
/// </summary>
public static class BillingClientHelper
{
    #region Static methods

    /// <summary>
    /// Returns native error based on response code
    /// </summary>
    /// <param name="billingResponseCode">BillingResponseCode</param>
    /// <returns></returns>
    public static NativeInAppBillingPurchaseException? GetErrorCode(this BillingResponseCode billingResponseCode) =>
        billingResponseCode switch
        {
            BillingResponseCode.ItemAlreadyOwned => null,
            BillingResponseCode.ItemNotOwned => new NativeInAppBillingPurchaseException(NativePurchaseError
                .ProductNotOwned),
            BillingResponseCode.ItemUnavailable => new NativeInAppBillingPurchaseException(NativePurchaseError
                .ProductUnavailable),
            BillingResponseCode.Ok => null,
            BillingResponseCode.ServiceDisconnected => new NativeInAppBillingPurchaseException(NativePurchaseError
                .ServiceDisconnected),
            BillingResponseCode.ServiceUnavailable => new NativeInAppBillingPurchaseException(NativePurchaseError
                .ServiceUnavailable),
            BillingResponseCode.FeatureNotSupported => new NativeInAppBillingPurchaseException(NativePurchaseError
                .ActionNotSupported),
            BillingResponseCode.DeveloperError => new NativeInAppBillingPurchaseException(NativePurchaseError
                .DeveloperError),
            BillingResponseCode.Error => new NativeInAppBillingPurchaseException(NativePurchaseError.Unknown),
            BillingResponseCode.BillingUnavailable => new NativeInAppBillingPurchaseException(NativePurchaseError
                .BillingUnavailable),
            BillingResponseCode.UserCancelled => new NativeInAppBillingPurchaseException(NativePurchaseError
                .UserCancelled),
            BillingResponseCode.ServiceTimeout => new NativeInAppBillingPurchaseException(NativePurchaseError
                .ServiceTimeout),
            _ => new NativeInAppBillingPurchaseException(NativePurchaseError.Unknown)
        };


    /// <summary>
    /// Converts NativePurchase from GooglePurchase object
    /// </summary>
    /// <param name="googlePurchase">GooglePurchase</param>
    /// <returns></returns>
    public static NativePurchaseResult ConvertGooglePurchaseToNativePurchase(this Purchase googlePurchase)
    {
        // A Pending store state becomes PaymentPending, while a Purchased state that is not yet
        // acknowledged becomes Pending, so callers must tell these two apart.
        var nativePurchase = new NativePurchaseResult();

        NativePurchaseState purchaseState;

        switch (googlePurchase.PurchaseState)
        {
            case PurchaseState.Pending:
                purchaseState = NativePurchaseState.PaymentPending;

                break;

            case PurchaseState.Purchased:
                // Only an acknowledged purchase reports Purchased; an unacknowledged one stays
                // Pending until acknowledge succeeds.
                if (googlePurchase.IsAcknowledged)
                {
                    purchaseState = NativePurchaseState.Purchased;
                }
                else
                {
                    purchaseState = NativePurchaseState.Pending;
                }

                break;

            case PurchaseState.Unspecified:
                purchaseState = NativePurchaseState.Unknown;

                break;

            // Any state value not listed, including ones added to the store later, falls back to
            // Unknown instead of throwing.
            default:
                purchaseState = NativePurchaseState.Unknown;

                break;
        }

        nativePurchase.Skus = googlePurchase.Skus.ToList();
        nativePurchase.PurchaseToken = googlePurchase.PurchaseToken;
        nativePurchase.PurchaseState = purchaseState;

        // PurchaseTime is in Unix milliseconds, and a zero or negative value leaves PurchaseDate
        // at its default. For example, 1000 gives one second after the epoch. DateTime here is the
        // UTC value with Unspecified kind.
        if (googlePurchase.PurchaseTime > 0)
        {
            nativePurchase.PurchaseDate = DateTimeOffset.FromUnixTimeMilliseconds(googlePurchase.PurchaseTime).DateTime;
        }

        nativePurchase.DeveloperPayload = googlePurchase.DeveloperPayload;
        nativePurchase.JsonPayload = googlePurchase.OriginalJson;
        nativePurchase.Signature = googlePurchase.Signature;
        nativePurchase.IsAcknowledged = googlePurchase.IsAcknowledged;
        nativePurchase.IsAutoRenewing = googlePurchase.IsAutoRenewing;
        nativePurchase.OrderId = googlePurchase.OrderId;
        return nativePurchase;
    }


    /// <summary>
    /// Converts NativePurchase from Google Purchase List
    /// </summary>
    /// <param name="purchases">GooglePurchase list</param>
    /// <returns></returns>
    public static List<NativePurchaseResult> ConvertGooglePurchasesToNativePurchases(
        IList<Purchase> purchases)
    {
        // Order is kept, one result per purchase; an empty list gives an empty result, and a null
        // list throws on enumeration.
        List<NativePurchaseResult> nativePurchases = new List<NativePurchaseResult>();
        foreach (var purchase in purchases)
        {
            nativePurchases.Add(ConvertGooglePurchaseToNativePurchase(purchase));
        }

        return nativePurchases;
    }

    #endregion
}
