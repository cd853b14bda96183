using System.Collections.Generic;
using System.Linq;

namespace CaldaTra.Extended.Cloud.Common.InAppPurchasing
{
    /// <summary>
    /// A store joined with the catalog: one expanded item per store item that the catalog has,
    /// in display order, with bundles expanded into their contents.
    /// </summary>
    public class IAPExpandedStore
    {
        public IAPStore Store { get; private set; }
        public IAPCatalog Catalog { get; private set; }
        public List<IAPStoreExpandedItem> Items { get; private set; }

        public IAPExpandedStore(IAPStore store, IAPCatalog catalog)
        {
            Store = store;
            Catalog = catalog;
            Items = new List<IAPStoreExpandedItem>();

            var lookup = new Dictionary<string, IAPStoreExpandedItem>();
            var storeItems = store.StoreItemsById ?? new Dictionary<string, IAPStoreItem>();
            foreach (IAPStoreItem storeItem in storeItems.Values.OrderBy(a => a.DisplayPosition))
            {
                IAPStoreExpandedItem expanded = Expand(storeItem.ItemId, storeItems, lookup, new HashSet<string>());
                if (expanded != null)
                {
                    Items.Add(expanded);
                }
            }
        }

        /// <summary>
        /// Builds bundled items before the bundles that hold them, as the lookup constructor
        /// needs. Bundled items that the store does not sell get an empty price list; items the
        /// catalog lacks, and bundles that hold themselves, give null.
        /// </summary>
        private IAPStoreExpandedItem Expand(string itemId, Dictionary<string, IAPStoreItem> storeItems, Dictionary<string, IAPStoreExpandedItem> lookup, HashSet<string> inProgress)
        {
            if (lookup.TryGetValue(itemId, out IAPStoreExpandedItem done))
            {
                return done;
            }

            if (Catalog.IAPItemsById.TryGetValue(itemId, out IAPCatalogItem catalogItem) == false || inProgress.Add(itemId) == false)
            {
                return null;
            }

            if (catalogItem.IsBundle)
            {
                foreach (string bundledId in catalogItem.BundledItemIds)
                {
                    if (Expand(bundledId, storeItems, lookup, inProgress) == null)
                    {
                        return null;
                    }
                }
            }

            if (storeItems.TryGetValue(itemId, out IAPStoreItem storeItem) == false)
            {
                storeItem = new IAPStoreItem(itemId, 0, new List<IAPCurrencyValue>(), new List<IAPCurrencyValue>());
            }

            var expanded = new IAPStoreExpandedItem(catalogItem, storeItem, lookup);
            lookup[itemId] = expanded;
            inProgress.Remove(itemId);
            return expanded;
        }
    }
}
