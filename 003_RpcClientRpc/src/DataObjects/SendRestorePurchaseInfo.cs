/*
 * Restore request carrying two token strings mapped to client_store_id_purchase and
 * client_store_id_subscription; its constructor hands RequestBase one fixed name.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
    public class SendRestorePurchaseInfo : RequestBase
    {
        public SendRestorePurchaseInfo() : base("winstore_new_restore_purchase")
        {
        }

        [JsonProperty("client_store_id_purchase")]
        public string ClientPurchaseToken { get; set; }

        [JsonProperty("client_store_id_subscription")]
        public string ClientSubscriptionToken { get; set; }
    }
}
