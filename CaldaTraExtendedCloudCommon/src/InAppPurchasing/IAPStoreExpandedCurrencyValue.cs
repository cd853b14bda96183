namespace CaldaTra.Extended.Cloud.Common.InAppPurchasing
{
    /// <summary>
    /// One currency's price of an item both as the catalog lists it and as a store sells it, so
    /// a store discount shows against the catalog price.
    /// </summary>
    public class IAPStoreExpandedCurrencyValue
    {
        public string CurrencyId { get; set; }
        public int CatalogAmount { get; set; }
        public int StoreAmount { get; set; }

        public IAPStoreExpandedCurrencyValue(string currencyId, int catalogAmount, int storeAmount)
        {
            CurrencyId = currencyId;
            CatalogAmount = catalogAmount;
            StoreAmount = storeAmount;
        }
    }
}
