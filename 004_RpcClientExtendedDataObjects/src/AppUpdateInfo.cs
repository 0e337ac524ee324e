using Newtonsoft.Json;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Reply of the update check.
    /// </summary>
    public class AppUpdateInfo : IAppUpdateInfo
    {
        [JsonProperty("update_available")]
        public bool UpdateAvailable { get; set; }

        [JsonProperty("update_url")]
        public string UpdateUrl { get; set; }

        [JsonProperty("update_version")]
        public string UpdateVersion { get; set; }

        [JsonProperty("whats_new")]
        public string WhatsNew { get; set; }

        [JsonProperty("file_hash")]
        public string FileHash { get; set; }
    }
}
