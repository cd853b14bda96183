using System.Collections.Generic;
using Android.BillingClient.Api;

namespace CaldaTra.Extended.GoogleIAP.Android;

/// <summary>
/// Wrapper to handle platform BillingResult and SkuDetailsList
/// </summary>
public class BillingClientSkuDetailsResultWrapper
{
    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="result">BillingResult from platform</param>
    /// <param name="skuDetails">IList of platform SkuDetails</param>
    public BillingClientSkuDetailsResultWrapper(BillingResult result, IList<SkuDetails>? skuDetails)
    {
        // SkuDetails may be null even when Result is Ok, so callers must check for null before
        // reading it.
        Result = result;
        SkuDetails = skuDetails;
    }

    #endregion


    #region Properties

    /// <summary>
    /// Gets or sets BillingResult from platform
    /// </summary>
    public BillingResult Result { get; set; }

    /// <summary>
    /// Gets or sets IList of SkuDetails
    /// </summary>
    public IList<SkuDetails>? SkuDetails { get; set; }

    #endregion
}
