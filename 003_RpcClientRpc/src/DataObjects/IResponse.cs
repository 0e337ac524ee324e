/*
 * Common result shape: numeric Response code, ErrorMessage, Success flag and an extended error
 * array.
 */
namespace RpcClient.Rpc.DataObjects
{
    public interface IResponse
    {
        long Response { get; }
        string ErrorMessage { get; }
        bool Success { get; }
        ExtendedAPIError[] extendedAPIErrors { get; }
    }
}
