/*
 * Defines the serialized catalog item, the event data for a catalog fetch, and a runtime view that
 * joins a catalog item with its store listing. IAPStoreExpandedItem pairs each catalog currency
 * with the store price for the same currency id. For bundles, it resolves bundled item ids to
 * other expanded items through a lookup dictionary, so bundled items must be built before the
 * bundles that contain them. IAPCatalogItem is a protobuf-net contract, so its member numbers
 * define its serialized form.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace CaldaTra.Extended.Cloud.Common.InAppPurchasing
{
    /// <summary>
    /// Not a protobuf contract; it holds references to the given catalog and store items rather
    /// than copies.
    /// </summary>
    public class IAPStoreExpandedItem
    {
        public IAPCatalogItem CatalogItem { get; set; }
        public IAPStoreItem StoreItem { get; set; }
        public List<IAPStoreExpandedCurrencyValue> RealMoneyValues { get; set; }
        public List<IAPStoreExpandedCurrencyValue> VirtualMoneyValues { get; set; }

        public List<IAPStoreExpandedItem> BundleContents { get; set; }
        public List<IAPCurrencyValue> BundledCurrency { get; set; }
        public bool IsBundle { get; set; }

        /// <summary>
        /// Leaves every property null or false; no currency pairing is done.
        /// </summary>
        public IAPStoreExpandedItem() { }

        /// <summary>
        /// IsBundle is copied from the catalog item, but the bundle lists start empty even for a
        /// bundle; only the lookup constructor fills them.
        /// </summary>
        public IAPStoreExpandedItem(IAPCatalogItem catalogItem, IAPStoreItem storeItem)
        {
            CatalogItem = catalogItem;
            StoreItem = storeItem;

            IsBundle = catalogItem.IsBundle;
            BundleContents = new List<IAPStoreExpandedItem>();
            BundledCurrency = new List<IAPCurrencyValue>();

            // Must run after CatalogItem and StoreItem are assigned, since it reads the currency
            // lists of both.
            PopulateExpandedCurrencyValues();
        }

        /// <summary>
        /// For a non-bundle item, IsBundle stays false and BundleContents and BundledCurrency stay
        /// null, unlike the other constructor, which creates empty lists.
        /// </summary>
        public IAPStoreExpandedItem(IAPCatalogItem catalogItem, IAPStoreItem storeItem, Dictionary<string, IAPStoreExpandedItem> lookup)
        {
            CatalogItem = catalogItem;
            StoreItem = storeItem;

            PopulateExpandedCurrencyValues();

            if (catalogItem.IsBundle)
            {
                IsBundle = true;
                BundleContents = new List<IAPStoreExpandedItem>();
                BundledCurrency = new List<IAPCurrencyValue>();

                foreach (var bundleItemId in catalogItem.BundledItemIds)
                {
                    // The dictionary indexer throws KeyNotFoundException if a bundled id is not in
                    // lookup yet, so contained items must be expanded and added first.
                    BundleContents.Add(lookup[bundleItemId]);
                }

                foreach (var currency in catalogItem.BundledCurrency)
                {
                    // The uint amount is cast to int, and in the default unchecked context values
                    // above 2,147,483,647 turn negative: 3,000,000,000 becomes -1,294,967,296.
                    BundledCurrency.Add(new IAPCurrencyValue(currency.Key, (int)currency.Value, true));
                }
            }
        }

        /// <summary>
        /// Joins the catalog currencies with the store currencies by CurrencyId, keeping catalog
        /// order and adding the catalog amount first, then the store amount. Currencies found on
        /// only one side are dropped. For example, catalog USD 499 and EUR 449 with store USD 399
        /// yields one entry, USD with 499 and 399. Null currency lists on either item throw in the
        /// foreach.
        /// </summary>
        private void PopulateExpandedCurrencyValues()
        {
            RealMoneyValues = new List<IAPStoreExpandedCurrencyValue>();
            VirtualMoneyValues = new List<IAPStoreExpandedCurrencyValue>();

            foreach (var catalogRealMoney in CatalogItem.RealMoneyValues)
            {
                foreach (var storeRealMoney in StoreItem.RealMoneyValues)
                {
                    // Equals is called on the store entry's id, so a null store CurrencyId throws;
                    // break keeps the first matching store entry and ignores later duplicates.
                    if (storeRealMoney.CurrencyId.Equals(catalogRealMoney.CurrencyId))
                    {
                        RealMoneyValues.Add(new IAPStoreExpandedCurrencyValue(catalogRealMoney.CurrencyId, catalogRealMoney.Amount, storeRealMoney.Amount));
                        break;
                    }
                }
            }

            foreach (var catalogVirtual in CatalogItem.VirtualCurrencyValues)
            {
                foreach (var storeVirtual in StoreItem.VirtualMoneyValues)
                {
                    if (storeVirtual.CurrencyId.Equals(catalogVirtual.CurrencyId))
                    {
                        VirtualMoneyValues.Add(new IAPStoreExpandedCurrencyValue(catalogVirtual.CurrencyId, catalogVirtual.Amount, storeVirtual.Amount));
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Event data for a catalog fetch; the result, success flag and failure message are fixed at
    /// construction.
    /// </summary>
    public class IAPGetCatalogResultEventArgs : EventArgs
    {
        public bool WasSuccess { get; private set; }
        public IAPCatalog Result { get; private set; }
        public string FailureMessage { get; private set; }

        public IAPGetCatalogResultEventArgs(IAPCatalog result, bool wasSuccess, string failureMessage)
        {
            Result = result;
            WasSuccess = wasSuccess;
            FailureMessage = failureMessage;
        }
    }

    /// <summary>
    /// protobuf-net identifies fields by these numbers, so changing or reusing one changes how
    /// already serialized data is read.
    /// </summary>
    [ProtoContract]
    public class IAPCatalogItem
    {
        [ProtoMember(1)]
        public string Id { get; set; }
        [ProtoMember(2)]
        public string DisplayName { get; set; }
        [ProtoMember(3)]
        public string Description { get; set; }
        [ProtoMember(4)]
        public string ItemClass { get; set; }
        [ProtoMember(5)]
        public List<string> Tags { get; set; }
        [ProtoMember(6)]
        public bool IsConsumable { get; set; }
        [ProtoMember(7)]
        public string ImageURI { get; set; }
        [ProtoMember(8)]
        public List<IAPCurrencyValue> RealMoneyValues { get; set; }
        [ProtoMember(9)]
        public List<IAPCurrencyValue> VirtualCurrencyValues { get; set; }
        [ProtoMember(10)]
        public Dictionary<string, string> CustomData { get; set; }

        /// <summary>
        /// Bundle fields: ids that the expanded item resolves through its lookup, and currency
        /// amounts as uint keyed by currency id.
        /// </summary>
        [ProtoMember(11)]
        public List<string> BundledItemIds { get; set; }
        [ProtoMember(12)]
        public Dictionary<string, uint> BundledCurrency { get; set; }
        [ProtoMember(13)]
        public bool IsBundle { get; set; }

        [ProtoMember(14)]
        public IAPConsumableItemData ConsumableData { get; set; }

        /// <summary>
        /// protobuf-net builds instances through this constructor, and empty collections are not
        /// written, so a list that was empty comes back null here.
        /// </summary>
        public IAPCatalogItem()
        {

        }

        /// <summary>
        /// Non-bundle form: IsBundle is false, with a new empty bundled id list and currency
        /// dictionary.
        /// </summary>
        public IAPCatalogItem(string id, 
                              string displayName, 
                              string description, 
                              string itemClass,
                              List<string> tags,
                              bool isConsumable,
                              string imageUri,
                              Dictionary<string,string> customData,
                              List<IAPCurrencyValue> realMoneyValues,
                              List<IAPCurrencyValue> virtualCurrencyValues,
                              IAPConsumableItemData consumableData)
        {
            Id = id;
            DisplayName = displayName;
            Description = description;
            ItemClass = itemClass;
            Tags = tags;
            IsConsumable = isConsumable;
            ImageURI = imageUri;
            RealMoneyValues = realMoneyValues;
            VirtualCurrencyValues = virtualCurrencyValues;

            IsBundle = false;
            BundledItemIds = new List<string>();
            BundledCurrency = new Dictionary<string, uint>();

            CustomData = customData;
            ConsumableData = consumableData;
        }

        /// <summary>
        /// Bundle form: IsBundle is true whatever the lists hold, and the passed lists and
        /// dictionaries are stored by reference, not copied.
        /// </summary>
        public IAPCatalogItem(string id,
                              string displayName,
                              string description,
                              string itemClass,
                              List<string> tags,
                              bool isConsumable,
                              string imageUri,
                              Dictionary<string, string> customData,
                              List<IAPCurrencyValue> realMoneyValues,
                              List<IAPCurrencyValue> virtualCurrencyValues,
                              List<string> bundledItemIds,
                              Dictionary<string, uint> bundledCurrency,
                              IAPConsumableItemData consumableData)
        {
            Id = id;
            DisplayName = displayName;
            Description = description;
            ItemClass = itemClass;
            Tags = tags;
            IsConsumable = isConsumable;
            ImageURI = imageUri;
            RealMoneyValues = realMoneyValues;
            VirtualCurrencyValues = virtualCurrencyValues;

            IsBundle = true;
            BundledItemIds = bundledItemIds;
            BundledCurrency = bundledCurrency;

            CustomData = customData;
            ConsumableData = consumableData;
        }
    }
}
