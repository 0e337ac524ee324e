/*
 * Request payload that passes a fixed name string to RequestBase and holds four credential strings
 * and two bool consent flags. Json.NET writes each one under the key in its JsonProperty
 * attribute, such as "loginold" for LoginOld.
 */
using Newtonsoft.Json;
using RpcClient.Rpc.DataObjects;

namespace RpcClientExtended.DataObjects
{
    public class RequestExistApple : RequestBase
    {
        public RequestExistApple() : base("exist_apple_v2")
        {
        }

        [JsonProperty("login")]
        public string Login { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("loginold")]
        public string LoginOld { get; set; }

        [JsonProperty("passwordold")]
        public string PasswordOld { get; set; }

        [JsonProperty("i_agree_terms_and_conditions")]
        public bool IsAgreeTermsAndConditions { get; set; }

        [JsonProperty("do_not_receive_marketing_emails")]
        public bool DoNotReceiveMarketingEmails { get; set; }
    }
}
