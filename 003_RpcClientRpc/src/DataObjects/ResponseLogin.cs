/*
 * Main login result: session, username, autologin URL, confirmation flag and access/refresh
 * tokens, read from snake_case JSON keys on top of ResponseBase.
 */
using Newtonsoft.Json;
using RpcClient.Rpc;

namespace RpcClient.Rpc.DataObjects
{
    public class ResponseLogin : ResponseBase, IResponseLogin
    {
        [JsonProperty("session")]
        public string Session { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("autologin_url")]
        public string AutologinUrl { get; set; }

        [JsonProperty("confirmed")]
        public bool Confirmed { get; set; }

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// These two have no JsonProperty and are virtual so ResponseLoginTFA can replace them.
        /// </summary>
        public virtual bool TFARequired { get; set; }

        public virtual int TFAType { get; set; }
    }
}
