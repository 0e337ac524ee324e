using RpcClient.Rpc.DataObjects;
using RpcClientExtended.DataObjects;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Interface for the key pairs response
    /// </summary>
    public interface IKeyPairsResponse : IResponse
    {
        /// <summary>
        /// Gets/sets list of key pairs from the response
        /// </summary>
        RpcPasswardenKeyPair[] Data { get; }
    }
}
