/*
 * Older login result exposing session strings and full user info; AutologinUrl is read-only.
 */
namespace RpcClient.Rpc.DataObjects
{
    public interface IResponseLogin_old : IResponse
    {
        string EventSession { get; set; }
        string Session { get; set; }
        ResponseUserInfo UserInfo { get; set; }
        string AutologinUrl { get; }
    }
}
