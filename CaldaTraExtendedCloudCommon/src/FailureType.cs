namespace CaldaTra.Extended.Cloud.Common
{
    public enum FailureType
    {
        None,
        GenericException,
        NotLoggedIn,
        FailedToGetInventory,
        NotEnoughCurrency,
        /// <summary>
        /// Not a hard failure; the result may still arrive later.
        /// </summary>
        PaymentPending, // e.g. 3rd party purchase was sent, but we are still waiting to get a response
    }
}
