using Newtonsoft.Json;
using RpcClient.Rpc.DataObjects;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Public key of an invited user, used to encrypt the vault key for them.
    /// </summary>
    public class InvitePublicKeyResponse : ResponseBase
    {
        [JsonProperty("invite_public_key")]
        public InvitePublicKeyInfo InvitePublicKey { get; set; }
    }

    public class InvitePublicKeyInfo
    {
        /// <summary>
        /// UUID of the invitee's key pair.
        /// </summary>
        [JsonProperty("uuid")]
        public string UUID { get; set; }

        [JsonProperty("public_key")]
        public string PublicKey { get; set; }
    }
}
