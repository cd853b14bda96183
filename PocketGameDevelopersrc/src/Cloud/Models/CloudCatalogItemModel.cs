/*
 * Holds the fields of one catalog item as plain auto-properties, so setting them raises no change
 * notification from the base class.
 */
using CaldaTra.Structures;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.Cloud.Models
{
    public class CloudCatalogItemModel : BasePropertyChangeNotifier
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string ItemClass { get; set; }
        public List<string> Tags { get; set; }
        public bool IsConsumable { get; set; }
        public string ImageURI { get; set; }
        public Dictionary<string, int> CurrencyValues { get; set; }

        /// <summary>
        /// Only CurrencyValues is created here; Tags stays null until assigned.
        /// </summary>
        public CloudCatalogItemModel()
        {
            CurrencyValues = new Dictionary<string, int>();
        }
    }
}
