using Newtonsoft.Json;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Gives an invited user the vault key, encrypted for their key pair.
    /// </summary>
    public class ConnectVaultData
    {
        [JsonProperty("encrypted_key")]
        public string EncryptedKey { get; set; }

        [JsonProperty("invite_id")]
        public int InviteId { get; set; }

        [JsonProperty("keypair_id")]
        public string KeyPairID { get; set; }
    }
}
