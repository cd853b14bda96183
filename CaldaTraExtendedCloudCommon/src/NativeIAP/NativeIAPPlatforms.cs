/*
 * Billing platforms a native billing client can register for; GooglePlayServices is another name
 * for GooglePlay.
 */
namespace CaldaTra.Extended.Cloud.Common.NativeIAP
{
    public enum NativeIAPPlatforms
    {
        None,
        GooglePlay,
        GooglePlayServices = GooglePlay,
    }
}
