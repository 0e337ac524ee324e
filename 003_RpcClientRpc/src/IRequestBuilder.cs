/*
 * The new() constraint requires a public parameterless constructor, as these request classes have.
 */
namespace RpcClient.Rpc
{
    public interface IRequestBuilder
    {
        T CreateRequest<T>() where T : new();
    }
}
