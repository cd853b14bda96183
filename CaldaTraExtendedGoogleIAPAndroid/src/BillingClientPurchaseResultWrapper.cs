using System.Collections.Generic;
using Android.BillingClient.Api;
     
namespace CaldaTra.Extended.GoogleIAP.Android;

/// <summary>
/// Wrapper to handle platform BillingResult and PurchaseList
/// </summary>
public class BillingClientPurchaseResultWrapper
{
    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="result">BillingResult from platform</param>
    /// <param name="purchases">IList of platform purchases</param>
    public BillingClientPurchaseResultWrapper(BillingResult result, IList<Purchase>? purchases)
    {
        // Purchases may be null, so readers must check for null before enumerating it.
        Result = result;
        Purchases = purchases;
    }

    #endregion


    #region Properties

    /// <summary>
    /// Gets or sets BillingResult from platform
    /// </summary>
    public BillingResult Result { get; set; }

    /// <summary>
    /// Gets or sets IList of platform purchases
    /// </summary>
    public IList<Purchase>? Purchases { get; set; }

    #endregion
}
