/*
 * Whether a native purchase has been consumed, which lets it be bought again.
 */
namespace CaldaTra.Extended.Cloud.Common.NativeIAP
{
    public enum NativeConsumptionState
    {
        NotYetConsumed,
        Consumed,
    }
}
