namespace CaldaTra.Extended.Cloud.Common.NativeIAP
{
    public enum NativePurchaseState
    {
        Unspecified,
        State_Purchased,
        State_Pending,
        Operation_Failed,
        Operation_Cancelled,
        /// <summary>
        /// Spelling stands as is; renaming it breaks callers that use the name.
        /// </summary>
        State_NotAknowledged,
        Restored,
        Refunded,
        Purchasing,
        FreeTrial,
        /// <summary>
        /// Set to eleven explicitly, leaving ten unused, so new members must not take that gap.
        /// </summary>
        Operation_AlreadyOwned = 11,

        // The names the Google billing client reads for the same states.
        PaymentPending = State_Pending,
        Pending = State_NotAknowledged,
        Purchased = State_Purchased,
        Unknown = Unspecified,
    }
}
