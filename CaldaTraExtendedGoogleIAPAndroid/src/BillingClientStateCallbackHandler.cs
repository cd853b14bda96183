using System;
using System.Threading.Tasks;
using Android.BillingClient.Api;
using CaldaTra.Extended.Cloud.Common.NativeIAP;

namespace CaldaTra.Extended.GoogleIAP.Android;

/// <summary>
/// Class to handles state changes by the platform
/// </summary>
public class BillingClientStateCallbackHandler : Java.Lang.Object, IBillingClientStateListener
{
    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public BillingClientStateCallbackHandler()
    {
        // The task is created up front so callers can await it before the connection attempt
        // reports back.
        tcs = new TaskCompletionSource<bool>();
    }
    #endregion


    #region Properties

    /// <summary>
    /// Gets the awaitable task
    /// </summary>
    public Task<bool> AwaitableResult => tcs.Task;
    
    #endregion


    #region Methods

    /// <inheritdoc />
    public void OnBillingServiceDisconnected()
    {
    }



    /// <inheritdoc />
    public void OnBillingSetupFinished(BillingResult billingResult)
    {
        // Only the first setup result counts. A later callback, such as one after a reconnect, is
        // ignored, because the task can be completed only once.
        if (callbackCalled)
            return;
        

        callbackCalled = true;
        try
        {
            // Only Ok counts as a successful setup here; ItemAlreadyOwned, unlike in the other
            // handlers, faults the task.
            if (billingResult.ResponseCode == BillingResponseCode.Ok)
            {
                tcs?.TrySetResult(true);
                return;
            }

            var exc = billingResult.ResponseCode.GetErrorCode();
            tcs?.TrySetException(exc);
        }
        catch (System.Exception exc)
        {
            // An unexpected exception still completes the task, so awaiting setup cannot hang on a
            // failed callback.
            tcs?.TrySetException(exc);
        }
    }

    #endregion


    #region Fields

    /// <summary>
    /// The object's TaskCompletionSource where we handle the billing setup result
    /// </summary>
    private TaskCompletionSource<bool>? tcs;

    /// <summary>
    /// The object's callbackCalled where we handle if the callback is called
    /// </summary>
    private bool callbackCalled;

    #endregion
}
