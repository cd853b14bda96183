namespace CaldaTra.Extended.Cloud.Common.InAppPurchasing
{
    /// <summary>
    /// One item instance a rewarded ad put into the player's inventory.
    /// </summary>
    public class IAPRewardedAdGrantedItem
    {
        public string CatalogVersion { get; set; }
        public string DisplayName { get; set; }
        public string ItemClass { get; set; }
        public string ItemId { get; set; }
        public string ItemInstanceId { get; set; }
        public int? RemainingUses { get; set; }

        public IAPRewardedAdGrantedItem(string catalogVersion, string displayName, string itemClass, string itemId, string itemInstanceId, int? remainingUses)
        {
            CatalogVersion = catalogVersion;
            DisplayName = displayName;
            ItemClass = itemClass;
            ItemId = itemId;
            ItemInstanceId = itemInstanceId;
            RemainingUses = remainingUses;
        }

        /// <summary>
        /// The same instance as an inventory entry, for updating a cached inventory.
        /// </summary>
        public IAPUserInventoryItem ToInventoryItem()
        {
            return new IAPUserInventoryItem(CatalogVersion, DisplayName, ItemClass, ItemId, ItemInstanceId, RemainingUses);
        }
    }
}
