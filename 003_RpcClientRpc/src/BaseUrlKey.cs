/*
 * Five named keys, Auth through SSE, with implicit values 0 to 4.
 */
namespace RpcClient.Rpc
{
    public enum BaseUrlKey
    {
        Auth,
        Services,
        Simplex,
        KCA,
        SSE
    }
}
