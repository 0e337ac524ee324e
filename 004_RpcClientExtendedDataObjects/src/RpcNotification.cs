using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// A server event: its type name and its event-specific data.
    /// </summary>
    public class RpcNotificationBase
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("data")]
        public JObject Data { get; set; }
    }

    /// <summary>
    /// A stored notification of the user, as listed by GetAllNotification.
    /// </summary>
    public class RpcNotification : RpcNotificationBase
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("is_processed")]
        public bool IsProcessed { get; set; }

        /// <summary>
        /// Notification type, for example "subscription.expired".
        /// </summary>
        [JsonProperty("rpc_type")]
        public string RpcType { get; set; }
    }

    /// <summary>
    /// Per-notification result of a mass delete or acknowledge; no member is read by the app.
    /// </summary>
    public class RpcNotificationStatus
    {
    }
}
