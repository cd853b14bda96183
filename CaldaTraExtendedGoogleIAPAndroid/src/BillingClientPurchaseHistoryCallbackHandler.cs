using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.BillingClient.Api;
using CaldaTra.Extended.Cloud.Common.NativeIAP;

namespace CaldaTra.Extended.GoogleIAP.Android;

/// <summary>
/// Class to handle response of platform InAppBilling GetPurchaseHistoryAsync()
/// </summary>
public class BillingClientPurchaseHistoryCallbackHandler : Java.Lang.Object, IPurchaseHistoryResponseListener
{
    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public BillingClientPurchaseHistoryCallbackHandler()
    {
        this._tcsPurchaseHistory = new TaskCompletionSource<List<NativePurchaseResult>>();
    }

    #endregion


    #region Properties

    /// <summary>
    /// Gets the awaitable task
    /// </summary>
    public Task<List<NativePurchaseResult>> AwaitableResult => _tcsPurchaseHistory.Task;

    #endregion


    #region Methods

    public void OnPurchaseHistoryResponse(BillingResult billingResult,
        IList<PurchaseHistoryRecord>? purchases)
    {
        try
        {
            List<NativePurchaseResult> transactions = new();
            // ItemAlreadyOwned is treated as success alongside Ok, matching GetErrorCode, which
            // returns no error for either code.
            if (billingResult.ResponseCode == BillingResponseCode.Ok ||
                billingResult.ResponseCode == BillingResponseCode.ItemAlreadyOwned)
            {
                // A null or empty record list still completes the task, with an empty list instead
                // of an error.
                if (purchases != null && purchases.Count > 0)
                {
                    foreach (var purchaseHistory in purchases)
                    {
                        // History records carry no purchase state or acknowledge flag, so these
                        // results keep the model defaults for those fields.
                        var transaction = new NativePurchaseResult()
                        {
                            Skus = purchaseHistory.Skus.ToList(), PurchaseToken = purchaseHistory.PurchaseToken
                        };

                        if (purchaseHistory.PurchaseTime > 0)
                        {
                            transaction.PurchaseDate =
                                DateTimeOffset.FromUnixTimeMilliseconds(purchaseHistory.PurchaseTime).DateTime;
                        }

                        transaction.DeveloperPayload = purchaseHistory.DeveloperPayload;
                        transaction.JsonPayload = purchaseHistory.OriginalJson;
                        transaction.Signature = purchaseHistory.Signature;
                        transactions.Add(transaction);
                    }
                }

                // This runs even when no records were added, so success always produces a list and
                // never null.
                _tcsPurchaseHistory?.TrySetResult(transactions);
            }
            else
            {
                // Codes reaching this branch always map to a non-null exception, because only Ok
                // and ItemAlreadyOwned map to null.
                var exc = billingResult.ResponseCode.GetErrorCode();
                _tcsPurchaseHistory?.TrySetException(exc);
            }
        }
        catch (System.Exception exc)
        {
            _tcsPurchaseHistory?.TrySetException(exc);
        }
    }

    #endregion


    #region Fields

    private TaskCompletionSource<List<NativePurchaseResult>>? _tcsPurchaseHistory;

    #endregion
}
