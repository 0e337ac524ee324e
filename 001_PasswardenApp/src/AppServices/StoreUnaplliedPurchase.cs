/*
 * Plain data holder for a store purchase: store id, id, identifier, key, region and a subscription
 * flag.
 */
namespace Passwarden.App.AppServices
{
    public class StoreUnaplliedPurchase
    {
        public string StoreId { get; set; }
        public string ID { get; set; }
        public string Identifier { get; set; }
        public string Key { get; set; }
        public bool IsSubscription { get; set; }
        public string Region { get; set; }
    }
}
