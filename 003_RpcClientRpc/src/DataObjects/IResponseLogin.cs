/*
 * Login result built on IResponse; Session and Username have setters, so holders of the interface
 * can overwrite them after deserialization.
 */
namespace RpcClient.Rpc.DataObjects
{
    public interface IResponseLogin : IResponse
    {
        string Session { get; set; }
        string AutologinUrl { get; }
        string Username { get; set; }
        bool Confirmed { get; }
        string AccessToken { get; }
        string RefreshToken { get; }
        bool TFARequired { get; }
        int TFAType { get; }
    }
}
