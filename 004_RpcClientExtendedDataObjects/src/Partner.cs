using Newtonsoft.Json;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// A user with access to a vault; the owner has mask 2047.
    /// </summary>
    public class Partner
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("permission_mask")]
        public ulong PermissionMask { get; set; }
    }
}
