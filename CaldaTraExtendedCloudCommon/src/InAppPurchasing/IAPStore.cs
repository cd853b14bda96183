/*
 * Defines the event data for a store fetch and the protobuf-net contracts for a store, its items
 * and a user's inventory. An IAPStore maps item ids to IAPStoreItem prices. Only members marked
 * ProtoMember are serialized, so the item dictionary and the native price fields on store items
 * exist only at run time. After deserialization those fields read as null or default.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace CaldaTra.Extended.Cloud.Common.InAppPurchasing
{
    /// <summary>
    /// Unlike IAPGetCatalogResultEventArgs it does not derive from EventArgs; its values are fixed
    /// at construction.
    /// </summary>
    public class IAPGetStoreResultEventArgs
    {
        public bool WasSuccess { get; private set; }
        public IAPStore Result { get; private set; }
        public string FailureMessage { get; private set; }

        public IAPGetStoreResultEventArgs(IAPStore result, bool wasSuccess, string failureMessage)
        {
            Result = result;
            WasSuccess = wasSuccess;
            FailureMessage = failureMessage;
        }
    }

    [ProtoContract]
    public class IAPStore
    {
        [ProtoMember(1)]
        public string Id { get; set; }
        [ProtoMember(2)]
        public string CatalogVersion { get; set; }
        [ProtoMember(3)]
        public string StoreName { get; set; }
        [ProtoMember(4)]
        public string StoreDescription { get; set; }

        /// <summary>
        /// Has no ProtoMember, so it is not serialized, and after deserialization through the
        /// parameterless constructor it is null.
        /// </summary>
        public Dictionary<string, IAPStoreItem> StoreItemsById { get; set; }

        public IAPStore()
        {

        }

        /// <summary>
        /// Starts with an empty item dictionary, for the caller to fill by item id.
        /// </summary>
        public IAPStore(string id, string catalogVersion, string storeName, string storeDescription)
        {
            Id = id;
            CatalogVersion = catalogVersion;
            StoreName = storeName;
            StoreDescription = storeDescription;
            StoreItemsById = new Dictionary<string, IAPStoreItem>();
        }
    }

    [ProtoContract]
    public class IAPStoreItem
    {
        [ProtoMember(1)]
        public string ItemId { get; set; }
        /// <summary>
        /// An unsigned position, so negative positions cannot be stored.
        /// </summary>
        [ProtoMember(2)]
        public uint DisplayPosition { get; set; }
        [ProtoMember(3)]
        public List<IAPCurrencyValue> RealMoneyValues { get; set; }
        [ProtoMember(4)]
        public List<IAPCurrencyValue> VirtualMoneyValues { get; set; }

        /// <summary>
        /// These two properties are runtime only and not serialized, so after loading
        /// HasNativePrice is false and RuntimeNativePurchaseInfo is null until they are set again.
        /// </summary>
        public bool HasNativePrice { get; set; }

        public NativeIAP.NativeInAppBillingProduct RuntimeNativePurchaseInfo { get; set; }

        public IAPStoreItem()
        {

        }

        /// <summary>
        /// Leaves HasNativePrice false and RuntimeNativePurchaseInfo null; the currency lists are
        /// stored by reference.
        /// </summary>
        public IAPStoreItem(string itemId, uint displayPosition, List<IAPCurrencyValue> realMoneyValues, List<IAPCurrencyValue> virtualMoneyValues)
        {
            ItemId = itemId;
            DisplayPosition = displayPosition;
            RealMoneyValues = realMoneyValues;
            VirtualMoneyValues = virtualMoneyValues;
        }
    }

    [ProtoContract]
    public class IAPUserInventory
    {
        [ProtoMember(1)]
        public List<IAPUserInventoryItem> Items { get; set; }
        [ProtoMember(2)]
        public List<IAPCurrencyValue> Currency { get; set; }
        [ProtoMember(3)]
        public string UserId { get; set; }

        /// <summary>
        /// protobuf-net builds instances through this constructor, so Items and Currency exist
        /// before data is read into them and stay non-null, empty when nothing was stored.
        /// </summary>
        public IAPUserInventory()
        {
            UserId = string.Empty;
            Items = new List<IAPUserInventoryItem>();
            Currency = new List<IAPCurrencyValue>();
        }

        /// <summary>
        /// Same as the parameterless form, but with the given user id.
        /// </summary>
        public IAPUserInventory(string userId)
        {
            UserId = userId;
            Items = new List<IAPUserInventoryItem>();
            Currency = new List<IAPCurrencyValue>();
        }
    }

    [ProtoContract]
    public class IAPUserInventoryItem
    {
        [ProtoMember(1)]
        public string CatalogVersion { get; set; }
        [ProtoMember(2)]
        public string DisplayName { get; set; }
        [ProtoMember(3)]
        public string ItemClass { get; set; }
        [ProtoMember(4)]
        public string ItemId { get; set; }
        [ProtoMember(5)]
        public string ItemInstanceId { get; set; }
        /// <summary>
        /// Nullable: a null count is not written to the serialized data and reads back as null.
        /// </summary>
        [ProtoMember(6)]
        public int? RemainingUses { get; set; }

        public IAPUserInventoryItem()
        {

        }

        public IAPUserInventoryItem(string catalogVersion,
                                    string displayName,
                                    string itemClass,
                                    string itemId,
                                    string itemInstanceId,
                                    int? remainingUses)
        {
            CatalogVersion = catalogVersion;
            DisplayName = displayName;
            ItemClass = itemClass;
            ItemId = itemId;
            ItemInstanceId = itemInstanceId;
            RemainingUses = remainingUses;
        }
    }
}
