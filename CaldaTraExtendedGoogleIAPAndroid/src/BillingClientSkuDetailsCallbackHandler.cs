using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.BillingClient.Api;
using CaldaTra.Extended.Cloud.Common.NativeIAP;

namespace CaldaTra.Extended.GoogleIAP.Android;

/// <summary>
/// Class to handle response of platform InAppBilling GetSkuDetailsAysnc()
/// </summary>
public class BillingClientSkuDetailsCallbackHandler : Java.Lang.Object, ISkuDetailsResponseListener
{
    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public BillingClientSkuDetailsCallbackHandler()
    {
        // One handler completes once; a new handler is needed for each product details query.
        this._tcsProducts = new TaskCompletionSource<BillingClientSkuDetailsResultWrapper>();
    }

    #endregion


    #region Properties

    /// <summary>
    /// Gets the awaitable task
    /// </summary>
    public Task<BillingClientSkuDetailsResultWrapper> AwaitableResult => _tcsProducts.Task;

    #endregion


    #region Methods

    /// <inheritdoc />
    public void OnSkuDetailsResponse(BillingResult billingResult, IList<SkuDetails> skuDetails)
    {
        try
        {
            // ItemAlreadyOwned is treated like Ok here, so the task completes with the wrapper
            // instead of faulting.
            NativeInAppBillingPurchaseException? exc = billingResult.ResponseCode.GetErrorCode();
            if (exc != null)
            {
                _tcsProducts?.TrySetException(exc);
                return;
            }

            // skuDetails is passed through as given, so the wrapper's list may be null or empty
            // even on success.
            _tcsProducts?.TrySetResult(new BillingClientSkuDetailsResultWrapper(billingResult, skuDetails));
        }
        catch (System.Exception exc)
        {
            _tcsProducts?.TrySetException(exc);
        }
    }

    #endregion


    #region Fields

    private TaskCompletionSource<BillingClientSkuDetailsResultWrapper>? _tcsProducts;

    #endregion
}
