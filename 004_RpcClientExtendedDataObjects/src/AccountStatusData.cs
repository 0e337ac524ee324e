using System;
using Newtonsoft.Json;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Account status of the logged-in user. The app also keeps it as JSON for offline start.
    /// </summary>
    public class AccountStatusData : IAccountStatus
    {
        [JsonProperty("user_id")]
        public ulong UserId { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        /// <summary>
        /// Expiration as time since 1970-01-01 UTC.
        /// </summary>
        [JsonIgnore]
        public TimeSpan Expiration
        {
            get { return TimeSpan.FromSeconds(ExpirationUnix); }
        }

        /// <summary>
        /// Expiration in unix seconds.
        /// </summary>
        [JsonProperty("expiration")]
        public ulong ExpirationUnix { get; set; }

        [JsonProperty("is_in_paranoid")]
        public bool IsInParanoid { get; set; }

        [JsonProperty("can_create_vaults")]
        public bool CanCreateVaults { get; set; }

        [JsonProperty("is_paid_user")]
        public bool IsPaidUser { get; set; }

        [JsonProperty("team_member_type")]
        public int TeamMemberType { get; set; }

        [JsonProperty("schema_current_version")]
        public string SchemaCurrentVersion { get; set; }

        [JsonProperty("last_records_revision_id")]
        public ulong LastRecordsRevisionId { get; set; }

        [JsonProperty("last_vaults_revision_id")]
        public ulong LastVaultsRevisionId { get; set; }

        [JsonProperty("free_record_restriction")]
        public int FreeRecordRestriction { get; set; }

        [JsonProperty("key_pair")]
        public RpcPasswardenKeyPair KeyPair { get; set; }

        [JsonProperty("all_key_pairs")]
        public RpcPasswardenKeyPair[] AllKeyPairs { get; set; }

        [JsonProperty("max_import_count")]
        public int MaxImportCount { get; set; }

        [JsonProperty("plan")]
        public string Plan { get; set; }

        [JsonProperty("trial")]
        public bool Trial { get; set; }

        [JsonProperty("trial_expiration")]
        public int TrialExpiration { get; set; }

        [JsonProperty("has_teams_invites")]
        public bool HasTeamsInvites { get; set; }

        [JsonProperty("show_trial_purchases")]
        public bool ShowTrialPurchases { get; set; }

        [JsonProperty("login_device_number")]
        public int LoginDeviceNumber { get; set; }

        [JsonProperty("free_devices_limit")]
        public int FreeDevicesLimit { get; set; }

        [JsonProperty("total_devices_amount")]
        public int TotalDevicesAmount { get; set; }
    }
}
