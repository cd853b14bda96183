using CaldaTra.Extended.Cloud.Common.InAppPurchasing;

namespace CaldaTra.Extended.Cloud.Common.NativeIAP
{
    /// <summary>
    /// A product as the native store lists it, with its price localized by the store. Micros are
    /// millionths of the currency unit, e.g. 1990000 for 1.99.
    /// </summary>
    public class NativeInAppBillingProduct
    {
        public string ProductId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string IconUrl { get; set; }

        public string CurrencyCode { get; set; }
        public string LocalizedPrice { get; set; }
        public long MicrosPrice { get; set; }
        public string OriginalPrice { get; set; }
        public long OriginalPriceAmountMicros { get; set; }

        public string IntroductoryPrice { get; set; }
        public string LocalizedIntroductoryPrice { get; set; }
        public long MicrosIntroductoryPrice { get; set; }
        public int IntroductoryPriceCycles { get; set; }
        public string IntroductoryPricePeriod { get; set; }
        public string SubscriptionPeriod { get; set; }
        public string FreeTrialPeriod { get; set; }

        /// <summary>
        /// The price as a real-money currency value in cents, shown as the store's localized
        /// price.
        /// </summary>
        public IAPCurrencyValue GetCurrencyValue()
        {
            return new IAPCurrencyValue(CurrencyCode, (int)(MicrosPrice / 10000), false)
            {
                DisplayAmount = LocalizedPrice
            };
        }
    }
}
