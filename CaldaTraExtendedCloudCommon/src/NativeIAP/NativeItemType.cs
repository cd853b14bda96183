/*
 * Kinds of native billing product; NIAPProduct is another name for InAppPurchase.
 */
namespace CaldaTra.Extended.Cloud.Common.NativeIAP
{
    public enum NativeItemType
    {
        InAppPurchase,
        Subscription,
        NIAPProduct = InAppPurchase,
    }
}
