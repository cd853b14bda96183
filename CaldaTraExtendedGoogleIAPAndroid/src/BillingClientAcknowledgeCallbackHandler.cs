using System;
using System.Threading.Tasks;
using Android.BillingClient.Api;
using CaldaTra.Extended.Cloud.Common.NativeIAP;

namespace CaldaTra.Extended.GoogleIAP.Android;

/// <summary>
/// Billing client acknowledge callback handler
/// </summary>
public class BillingClientAcknowledgeCallbackHandler : Java.Lang.Object, IAcknowledgePurchaseResponseListener
{
    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public BillingClientAcknowledgeCallbackHandler()
    {
        this._tcsAcknowledge = new TaskCompletionSource<bool>();
    }

    #endregion


    #region Properties

    /// <summary>
    /// Gets the awaitable task
    /// </summary>
    public Task<bool> AwaitableResult => _tcsAcknowledge.Task;

    #endregion


    #region Methods

    /// <inheritdoc />
    public void OnAcknowledgePurchaseResponse(BillingResult billingResult)
    {
        try
        {
            // ResponseCode is Ok only here, but ItemAlreadyOwned also maps to no error below, so
            // that code completes the task with false instead of faulting it.
            var result = billingResult.ResponseCode == BillingResponseCode.Ok;
            var exc = billingResult.ResponseCode.GetErrorCode();
            if (exc != null)
            {
                // TrySet is used so that a second callback, or one arriving after the task has
                // completed, is ignored and never throws.
                _tcsAcknowledge?.TrySetException(exc);
                return;
            }

            _tcsAcknowledge?.TrySetResult(result);
        }
        catch (System.Exception exc)
        {
            // Any failure while reading the result faults the task, so the awaiting caller never
            // hangs on an unfinished task.
            _tcsAcknowledge?.TrySetException(exc);
        }
    }

    #endregion


    #region Fields

    private TaskCompletionSource<bool>? _tcsAcknowledge;

    #endregion
}
