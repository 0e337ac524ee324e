using Newtonsoft.Json;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Request body that adds a new revision to a keychain (password change).
    /// </summary>
    public class RpcKeyChainEdit
    {
        [JsonProperty("client_salt")]
        public string ClientSalt { get; set; }

        /// <summary>
        /// Revision this one replaces.
        /// </summary>
        [JsonProperty("parent_uuid")]
        public string ParentUUID { get; set; }

        [JsonProperty("revision_uuid")]
        public string RevisionUUID { get; set; }

        [JsonProperty("encrypted_key")]
        public string EncryptedKey { get; set; }

        [JsonProperty("enc_key_pair")]
        public RpcKeyPair EncKeyPair { get; set; }

        [JsonProperty("sign_key_pair")]
        public RpcKeyPair SignKeyPair { get; set; }

        /// <summary>
        /// Keychain to edit; goes into the request address, not the body.
        /// </summary>
        [JsonIgnore]
        public string KeychainUUIDForRequest { get; set; }
    }
}
