/*
 * Request payloads that each pass a fixed name string to RequestBase. Only RequestCreateGuest adds
 * fields, which Json.NET writes as "login" and "password".
 */
using Newtonsoft.Json;

namespace RpcClient.DataObjects
{
    using RpcClient.Rpc.DataObjects;

    public class RequestCreateGuest : RequestBase
    {
        public RequestCreateGuest() : base("newapple")
        {
        }

        [JsonProperty("login")]
        public string Login { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }

    /// <summary>
    /// Also implements IRequestDeviceInfo while adding no members of its own.
    /// </summary>
    public class RequestDeviceInfo : RequestBase, IRequestDeviceInfo
    {
        public RequestDeviceInfo() : base("userdeviceinfo_v2")
        {
        }
    }

    public class RequestUserInfo : RequestBase
    {
        public RequestUserInfo() : base("userinfo_v2")
        {
        }
    }
}
