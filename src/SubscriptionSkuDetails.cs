/*
 * Holds a subscription product's SKU, price, period and description as settable strings, filled
 * through the constructor or property by property.
 */
namespace Music
{
    public class SubscriptionSkuDetails
    {
        /// <summary>
        /// Leaves every property null until its setter is called.
        /// </summary>
        public SubscriptionSkuDetails() { }

        public SubscriptionSkuDetails(string sku, string price, string period, string description)
        {
            Sku = sku;
            Price = price;
            SubscriptionPeriod = period;
            Description = description;
        }

        public string Sku { get; set; }
        public string Price { get; set; }
        public string SubscriptionPeriod { get; set; }
        public string Description { get; set; }
    }
}
