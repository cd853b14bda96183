using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CaldaTra.Engine.Systems;
using CaldaTra.UI.Widgets.Complex;

namespace CaldaTra.Extended.Cloud.Common.NativeIAP
{
    /// <summary>
    /// Handles all interactions with a platform-specific InAppBilling Module.
    /// Eg, for Google, this is a Java class... calling it would require GooglePlayBiillingClient to perform
    /// a Unity exporter call on the native google play billing client that'd be exported to JSON.
    /// 
    /// Eg, in Java, 
    /// BillingClient#queryPurchases should return a list of "Purchases"...,
    /// we literally want to take that list in some way on Unity, and make part of 
    /// our BillingConsumedPurchases to then store on disk as "already consumed".
    /// </summary>
    /// <remarks>
    /// https://developer.android.com/reference/com/android/billingclient/api/BillingClient
    /// </remarks>
    public interface INativeIAPBillingClient
    {
        /// <summary>
        /// Purchases can arrive without a PurchaseAsync call, for example pending ones that
        /// complete later, so subscribe before initializing.
        /// </summary>
        event EventHandler<NativePurchaseResult> OnOutOfBandPurchaseUpdate;

        /// <summary>
        /// Stays as set in Initialize; None means no native store is registered.
        /// </summary>
        NativeIAPPlatforms RegisteredPlatform { get; }

        /// <summary>
        /// Initialize the client itself, so much like our native authentication, and all of these systems pretty,
        /// just give it a <see cref="ICloudServiceSystem"/>, and/or SystemProvider for callbacks, and then
        /// the system is ready for use.
        /// NOTE: This is different than one of our cloud in-app-purchase calls, those use their own SystemCaching
        /// which we can refresh, here we need a native billing client which is typically initialized in the same was as our own authentication..
        /// </summary>
        void Initialize(NativeIAPPlatforms registeredPlatform, ICloudServiceSystem cloudService, ISystemProvider systemProvider);

        /// <summary>
        /// By design of the native billing client, there are several stages Google Play follows:
        /// Get PurchaseableItems - this fetches the metadata.
        /// Get UserOwnedItems - this fetches what the user has.
        /// Purchase - performs a purchase on an item that was in the metadata.
        /// </summary>
        Task<CloudOperationResult<List<NativeInAppBillingProduct>>> GetProductsAsync(List<string>? productIds = null, NativeItemType itemType = NativeItemType.InAppPurchase, ITaskReportingContext? taskReporting = null);

        /// <summary>
        /// This app doesn't contain the entire up-to-data history of the Google Play purchase history. (Not for most devs anyway)
        /// Fetches a list of Purchase Tokens that we'd have to mark consumed for our user.
        /// </summary>
        Task<CloudOperationResult<List<NativePurchaseResult>>> GetPurchaseHistoryAsync(NativeItemType itemType = NativeItemType.InAppPurchase, ITaskReportingContext? taskReporting = null);

        /// <remarks>
        /// (NOT *HISTORY*, that will only get you the delta of where the user last was)
        /// This is not really a misnomer, while it gets "purchases", it just gets Purchases, whether pending, refunded, or whatever. (Read up on Native PurchaseStates)
        /// </remarks>
        Task<CloudOperationResult<List<NativePurchaseResult>>> GetPurchasesAsync(NativeItemType itemType = NativeItemType.InAppPurchase, ITaskReportingContext? taskReporting = null);

        /// <summary>
        /// Looks up one purchase by SKU id, with the same state caveat as GetPurchasesAsync.
        /// </summary>
        Task<CloudOperationResult<NativePurchaseResult>> GetPurchaseBySkuIdAsync(string skuId, NativeItemType itemType = NativeItemType.InAppPurchase, ITaskReportingContext? taskReporting = null);

        /// <summary>
        /// Using a sku id, locate an item that we can purchase, and if we have the money,
        /// purchase it, returning whether we could, and if so, including the token for that purchase.
        /// </summary>
        /// <remarks>I have no doubt iOS has something better, but I can't cross-platform everything.</remarks>
        /// <param name="productId">The SKUID to find in our catalog, and if exists... fetch the product and place it in the resulting purchase.</param>
        /// <param name="payload">This is sent-back garbage variable that can be used upon your auth account to discern if the order was legit and not being spoofed.
        /// With that said, on many platforms you'll be resolving order ledgers at some point, but this is a Good Idea (tm)</param>
        Task<CloudOperationResult<NativePurchaseResult>> PurchaseAsync(string productId, NativeItemType itemType = NativeItemType.InAppPurchase, string? payload = null, ITaskReportingContext? taskReporting = null);

        /// <summary>
        /// Consume a purchase token so it may be used again.
        /// </summary>
        /// <param name="purchaseToken">This is from the result of a purchase, eg <see cref="NativePurchaseResult"/>'s <see cref="NativePurchaseResult.PurchaseToken"/></param>
        Task<CloudOperationResult<bool>> ConsumePurchaseAsync(string purchaseToken, ITaskReportingContext? taskReporting = null);

        /// <summary>
        /// acknowledge a native purchase.
        /// </summary>
        Task<CloudOperationResult<bool>> AcknowledgePurchaseAsync(NativePurchaseResult toAck, ITaskReportingContext? taskReporting = null);
    }
}
