/*
 * Adds a nullable can_get_ks_mail_in value, null when the field is absent.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
    public class ResponseSendTFAMail : ResponseBase
    {
        [JsonProperty("can_get_ks_mail_in")]
        public int? TimeInBlock { get;set; }
    }
}
