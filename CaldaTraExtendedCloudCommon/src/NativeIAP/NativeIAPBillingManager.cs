using System;
using System.Collections.Generic;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Extended.Cloud.Common.NativeIAP
{
    /// <summary>
    /// Holds the native billing clients by platform and picks the one for the platform this
    /// build runs on. Purchases that arrive outside a purchase call are passed on through
    /// OnOutOfBandPurchaseUpdate.
    /// </summary>
    public class NativeIAPBillingManager
    {
        public event EventHandler<NativePurchaseResult> OnOutOfBandPurchaseUpdate;

        public NativeIAPPlatforms ActivePlatform { get; private set; }

        /// <summary>
        /// Null when the platform is None or has no client in the map; then only virtual
        /// currency purchases can be made.
        /// </summary>
        public INativeIAPBillingClient ActiveClient { get; private set; }

        Dictionary<NativeIAPPlatforms, INativeIAPBillingClient> clientsByPlatform;

        public NativeIAPBillingManager(NativeIAPPlatforms activePlatform, Dictionary<NativeIAPPlatforms, INativeIAPBillingClient> clientsByPlatform)
        {
            ActivePlatform = activePlatform;
            this.clientsByPlatform = clientsByPlatform ?? new Dictionary<NativeIAPPlatforms, INativeIAPBillingClient>();
        }

        /// <summary>
        /// Initializes only the active platform's client; the others stay unused.
        /// </summary>
        public void Initialize(ICloudServiceSystem cloudService, ISystemProvider systemProvider)
        {
            if (ActivePlatform == NativeIAPPlatforms.None || clientsByPlatform.TryGetValue(ActivePlatform, out INativeIAPBillingClient client) == false)
            {
                return;
            }

            ActiveClient = client;
            ActiveClient.OnOutOfBandPurchaseUpdate += ActiveClient_OnOutOfBandPurchaseUpdate;
            ActiveClient.Initialize(ActivePlatform, cloudService, systemProvider);
        }

        private void ActiveClient_OnOutOfBandPurchaseUpdate(object sender, NativePurchaseResult e)
        {
            OnOutOfBandPurchaseUpdate?.Invoke(this, e);
        }
    }
}
