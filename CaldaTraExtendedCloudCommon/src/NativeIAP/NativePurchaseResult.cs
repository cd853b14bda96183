using System;
using System.Collections.Generic;

namespace CaldaTra.Extended.Cloud.Common.NativeIAP
{
    /// <summary>
    /// One purchase as the native store reports it. History records fill only the SKUs, token,
    /// date, payloads and signature; the state and flags keep their defaults there.
    /// </summary>
    public class NativePurchaseResult
    {
        public List<string> Skus { get; set; }
        public string PurchaseToken { get; set; }
        public NativePurchaseState PurchaseState { get; set; }
        /// <summary>
        /// UTC; left at its default when the store gave no time.
        /// </summary>
        public DateTime PurchaseDate { get; set; }
        public string DeveloperPayload { get; set; }
        /// <summary>
        /// The purchase as the store signed it; the receipt a server validates.
        /// </summary>
        public string JsonPayload { get; set; }
        public string Signature { get; set; }
        public bool IsAcknowledged { get; set; }
        public bool IsAutoRenewing { get; set; }
        public string OrderId { get; set; }

        public NativePurchaseResult()
        {
            Skus = new List<string>();
        }
    }
}
