/*
 * IResponse plus confirmed, guest and needs-confirmation flags; GetUserInfo returns it.
 */
namespace RpcClient.DataObjects
{
    using RpcClient.Rpc.DataObjects;

    public interface IResponseUserInfo : IResponse
    {
        bool IsConfirmed { get; }

        bool IsGuest { get; }

        bool IsNeedConfirmation { get; }
    }
}
