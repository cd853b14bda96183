using ProtoBuf;
using System.Globalization;

namespace CaldaTra.Extended.Cloud.Common.InAppPurchasing
{
    /// <summary>
    /// An amount of one currency: a virtual currency in whole units, or real money in cents of
    /// the currency code (for example "USD" 199 is 1.99 USD).
    /// </summary>
    [ProtoContract]
    public class IAPCurrencyValue
    {
        [ProtoMember(1)]
        public string CurrencyId { get; set; }
        [ProtoMember(2)]
        public int Amount { get; set; }
        [ProtoMember(3)]
        public bool IsVirtualCurrency { get; set; }
        /// <summary>
        /// The price as shown to the player; the store's localized price when the native store
        /// gave one.
        /// </summary>
        [ProtoMember(4)]
        public string DisplayAmount { get; set; }

        public IAPCurrencyValue()
        {

        }

        public IAPCurrencyValue(string currencyId, int amount, bool isVirtualCurrency)
        {
            CurrencyId = currencyId;
            Amount = amount;
            IsVirtualCurrency = isVirtualCurrency;

            // Real money shows as units with two decimals, e.g. 199 USD cents as "1.99 USD".
            DisplayAmount = isVirtualCurrency
                ? amount.ToString(CultureInfo.InvariantCulture)
                : (amount / 100m).ToString("0.00", CultureInfo.InvariantCulture) + " " + currencyId;
        }
    }
}
