/*
 * IResponse extended by a single IsDeviceActive flag.
 */
using RpcClient.Rpc.DataObjects;

namespace RpcClient.DataObjects
{
    public interface IResponseDeviceInfo: IResponse
    {
        bool IsDeviceActive { get; }
    }
}
