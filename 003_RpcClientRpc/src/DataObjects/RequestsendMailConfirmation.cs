/*
 * A request that serializes a single login field; its constructor hands RequestBase one fixed name
 * string.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
    public class RequestsendMailConfirmation : RequestBase
    {
        public RequestsendMailConfirmation() : base("confirmaccount_mailsend_new")
        {
        }

        [JsonProperty("login")]
        public string Login { get; set; }
    }
}
