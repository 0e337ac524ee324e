/*
 * Read-only view of account identity and status; ResponseUserInfo implements it with settable,
 * JSON-mapped properties.
 */
namespace RpcClient.Rpc.DataObjects
{
    public interface ILoginInfo
    {
        long Id { get; }
        string Username { get; }
        string OwnerUsername { get; }
        string OwnerId { get; }
        string AutoLoginUrl { get; }
        bool Trial { get; }
        bool Confirmed { get; }
        bool NeedConfirmation { get; }
    }
}
