using Newtonsoft.Json;
using RpcClient.Rpc.DataObjects;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// All invites of a vault.
    /// </summary>
    public class VaultMassInviteInfo : ResponseBase
    {
        [JsonProperty("data")]
        public VaultInviteData[] Data { get; set; }
    }

    /// <summary>
    /// Reply to a request for one invite; no member is read by the app.
    /// </summary>
    public class VaultSignleInviteInfo : ResponseBase
    {
    }
}
