namespace CaldaTra.Extended.GoogleIAP.Android;

/// <summary>
/// Class to track finished purchases and awaitable tasks
/// </summary>
public class BillingClientPurchaseCallbackQueue
{
    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public BillingClientPurchaseCallbackQueue()
    {
    }

    #endregion
}
