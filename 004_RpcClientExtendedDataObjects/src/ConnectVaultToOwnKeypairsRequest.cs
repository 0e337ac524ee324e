using Newtonsoft.Json;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Shares a vault with another key pair of the same user.
    /// </summary>
    public class ConnectVaultToOwnKeypairsRequest
    {
        [JsonProperty("vault_uuid")]
        public string VaultUUID { get; set; }

        [JsonProperty("account_vault")]
        public AccountVault AccountVault { get; set; }

        [JsonProperty("new_account_vault")]
        public AccountVault NewAccountVault { get; set; }
    }
}
