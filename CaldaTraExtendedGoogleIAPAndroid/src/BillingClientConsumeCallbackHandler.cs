using System;
using System.Threading.Tasks;
using Android.BillingClient.Api;
using CaldaTra.Extended.Cloud.Common.NativeIAP;

namespace CaldaTra.Extended.GoogleIAP.Android;

/// <summary>
/// Class to handle response of platform InAppBilling ConsumeAsync()
/// </summary>
public class BillingClientConsumeCallbackHandler : Java.Lang.Object, IConsumeResponseListener
{
    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public BillingClientConsumeCallbackHandler()
    {
        this._tcsConsume = new TaskCompletionSource<BillingResult>();
    }

    #endregion


    #region Properties

    /// <summary>
    /// Gets the awaitable task
    /// </summary>
    public Task<BillingResult> AwaitableResult => _tcsConsume.Task;

    #endregion


    #region Methods

    /// <inheritdoc />
    public void OnConsumeResponse(BillingResult billingResult, string purchaseToken)
    {
        try
        {
            // Ok and ItemAlreadyOwned both pass through; every other code faults the task with the
            // mapped purchase error.
            NativeInAppBillingPurchaseException? exc = billingResult.ResponseCode.GetErrorCode();
            if (exc != null)
            {
                _tcsConsume?.TrySetException(exc);
                return;
            }

            // The raw BillingResult is returned so the caller can still read its code and message
            // after a successful consume.
            _tcsConsume?.TrySetResult(billingResult);
        }
        catch (System.Exception exc)
        {
            // Faulting here keeps an exception on the binding callback from leaving the awaiting
            // caller blocked.
            _tcsConsume?.TrySetException(exc);
        }
    }

    #endregion


    #region Fields

    private TaskCompletionSource<BillingResult>? _tcsConsume;

    #endregion
}
