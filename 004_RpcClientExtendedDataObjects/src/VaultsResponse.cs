using Newtonsoft.Json;
using RpcClient.Rpc.DataObjects;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// List of the user's vaults, with their records when asked for.
    /// </summary>
    public class VaultsResponse : ResponseBase
    {
        [JsonProperty("vaults")]
        public RpcVault[] Vaults { get; set; }
    }

    /// <summary>
    /// Reply to a call on one vault (create, connect, remove); callers only check the status.
    /// </summary>
    public class VaultSingleResponse : ResponseBase
    {
    }

    /// <summary>
    /// One page of a vault's records.
    /// </summary>
    public class VaultRecordsResponse : ResponseBase
    {
        [JsonProperty("records")]
        public VaultRecord[] VaultRecords { get; set; }
    }
}
