using Newtonsoft.Json;
using RpcClient.Rpc.DataObjects;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// A keychain with its current revision and the revisions it replaced.
    /// </summary>
    public class RpcKeyChain : ResponseBase
    {
        [JsonProperty("uuid")]
        public string UUID { get; set; }

        [JsonProperty("current_key_pair")]
        public RpcKeyChainRevision CurrentKeyPair { get; set; }

        [JsonProperty("old_key_pairs")]
        public RpcKeyChainRevision[] OldKeyPairs { get; set; }
    }

    /// <summary>
    /// One revision of a keychain: salt, encrypted key and its two key pairs.
    /// </summary>
    public class RpcKeyChainRevision
    {
        [JsonProperty("revision_uuid")]
        public string RevisionUUID { get; set; }

        /// <summary>
        /// Revision that replaced this one; empty for the current revision.
        /// </summary>
        [JsonProperty("replaced_uuid")]
        public string ReplacedUUID { get; set; }

        [JsonProperty("client_salt")]
        public string ClientSalt { get; set; }

        [JsonProperty("encrypted_key")]
        public string EncryptedKey { get; set; }

        [JsonProperty("enc_key_pair")]
        public RpcKeyPair EncKeyPair { get; set; }

        [JsonProperty("sign_key_pair")]
        public RpcKeyPair SignKeyPair { get; set; }
    }
}
