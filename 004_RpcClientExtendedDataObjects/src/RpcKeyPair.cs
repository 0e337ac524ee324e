using Newtonsoft.Json;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Public key and (encrypted) private key of one key pair.
    /// </summary>
    public class RpcKeyPair
    {
        [JsonProperty("public_key")]
        public string PublicKey { get; set; }

        [JsonProperty("private_key")]
        public string PrivateKey { get; set; }
    }
}
