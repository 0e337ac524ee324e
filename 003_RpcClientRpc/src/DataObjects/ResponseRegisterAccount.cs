/*
 * Adds nothing to ResponseBase; a distinct type for registration results.
 */
namespace RpcClient.Rpc.DataObjects
{
    public class ResponseRegisterAccount : ResponseBase
    {
    }
}
