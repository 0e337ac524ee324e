using Newtonsoft.Json;
using RpcClient.Rpc.DataObjects;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Devices the user has used a service on.
    /// </summary>
    public class DeviceResponse : ResponseBase
    {
        [JsonProperty("devices")]
        public DeviceInfo[] Devices { get; set; }
    }

    public class DeviceInfo
    {
        /// <summary>
        /// For example "iphone", "android", "ipad".
        /// </summary>
        [JsonProperty("platform")]
        public string Platform { get; set; }
    }
}
