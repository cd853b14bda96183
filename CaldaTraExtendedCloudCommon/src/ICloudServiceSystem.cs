/*
 * Groups the cloud subsystems behind one engine system: authentication, file storage, realtime
 * database, purchasing, asset pack cache, native billing and local cache. Several subsystems take
 * this interface back in their Initialize methods.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.Extended.Cloud.Common.NativeIAP;
using CaldaTra.Extended.Cloud.Common.RealtimeDatabase;

namespace CaldaTra.Extended.Cloud.Common
{
    public interface ICloudServiceSystem : ISystem
    {
        ICloudAuthentication CloudAuthentication { get; }
        ICloudFileStorage CloudFileStorage { get; }
        ICloudRealtimeDatabase CloudRealtimeDatabase { get; }
        IInAppPurchasing InAppPurchasing { get; }
        IAssetPackageLocalCache AssetPackCache { get; }
        NativeIAPBillingManager NativeIAPBilling { get; }
        ICloudCache CloudCache { get; }
    }
}
