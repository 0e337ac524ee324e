using Newtonsoft.Json;
using RpcClient.Rpc.DataObjects;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// All keychains of the account.
    /// </summary>
    public class KeyChainsResponse : ResponseBase
    {
        [JsonProperty("data")]
        public RpcKeyChain[] Data { get; set; }
    }
}
