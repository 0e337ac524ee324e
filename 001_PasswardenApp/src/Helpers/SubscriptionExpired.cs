/*
 * Event with a paid field whose notification title and text come from fixed localization keys.
 * Paid is used in neither.
 */
using Newtonsoft.Json;

namespace Passwarden.App.Helpers
{
    public class SubscriptionExpired : EventBase
    {

        public SubscriptionExpired() : base(true)
        {
            
        }

        [JsonProperty("paid")]
        public string Paid { get; set; }

        public override string GetNotificationTitle()
        {
            return "ALERT_SUBSCRIPTION_TITLE".GetLocalizedString();
        }

        public override string GetNotificationText()
        {
            return "ALERT_SUBSCRIPTION_DESCRIPTION".GetLocalizedString();
        }

    }

}
