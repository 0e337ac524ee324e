/*
 * Adds an extended token string and an integer ExpirationTime to IResponse.
 */
namespace RpcClient.Rpc.DataObjects
{
    public interface IResponseExtendFacebookToken : IResponse
    {
        string ExtendedToken { get; }

        int ExpirationTime { get; }
    }
}
