using Newtonsoft.Json;
using RpcClient.Rpc.DataObjects;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Team status of the user.
    /// </summary>
    public class MainTeamDataResponce : ResponseBase
    {
        [JsonProperty("admin_username")]
        public string AdminUsername { get; set; }
    }
}
