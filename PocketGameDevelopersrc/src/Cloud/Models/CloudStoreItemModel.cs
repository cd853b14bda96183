/*
 * Extends a catalog item with the name of its owning store and two price override maps keyed by
 * string.
 */
using System.Collections.Generic;

namespace PocketGameDeveloper.src.Cloud.Models
{
    public class CloudStoreItemModel : CloudCatalogItemModel
    {
        public string OwningStore { get; set; }
        public Dictionary<string, int> RealMoneyValueOverrides { get; set; }
        public Dictionary<string, int> VirtualCurrencyValueOverrides { get; set; }

        /// <summary>
        /// Both override maps start empty rather than null, so callers can add entries at once.
        /// </summary>
        public CloudStoreItemModel(string owningStore) : base()
        {
            OwningStore = owningStore;
            RealMoneyValueOverrides = new Dictionary<string, int>();
            VirtualCurrencyValueOverrides = new Dictionary<string, int>();
        }
    }
}
