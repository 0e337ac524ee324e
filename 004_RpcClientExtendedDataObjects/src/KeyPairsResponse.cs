using Newtonsoft.Json;
using RpcClient.Rpc.DataObjects;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// List of the account's service key pairs.
    /// </summary>
    public class KeyPairsResponse : ResponseBase, IKeyPairsResponse
    {
        [JsonProperty("data")]
        public RpcPasswardenKeyPair[] Data { get; set; }
    }
}
