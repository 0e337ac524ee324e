/*
 * Response shapes that Json.NET fills from snake_case keys onto bool properties, on top of
 * whatever ResponseBase maps.
 */
using Newtonsoft.Json;
using RpcClient.Rpc.DataObjects;

namespace RpcClient.DataObjects
{
    public class ResponseDeviceInfo : ResponseBase, IResponseDeviceInfo
    {
        [JsonProperty("device_active")]
        public bool IsDeviceActive { get; set; }
    }

    /// <summary>
    /// A key missing from the JSON leaves its flag false, the bool default.
    /// </summary>
    public class ResponseAccountInfo : ResponseBase, IResponseUserInfo
    {
        [JsonProperty("confirmed")]
        public bool IsConfirmed { get; set; }

        [JsonProperty("is_guest")]
        public bool IsGuest { get; set; }

        [JsonProperty("need_confirmation")]
        public bool IsNeedConfirmation { get; set; }
    }
}
