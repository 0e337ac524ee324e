using Newtonsoft.Json;
using RpcClient.Rpc.DataObjects;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// An invite to a vault. Sent with the invitee's email and permission mask; returned with the
    /// invite id, status and per-invite success or errors.
    /// </summary>
    public class VaultInviteData : ResponseBase
    {
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("invitee_email")]
        public string InviteeEmail { get; set; }

        [JsonProperty("permission_mask")]
        public ulong PermissionMask { get; set; }

        /// <summary>
        /// 2 means the invite was sent and the vault key can be shared.
        /// </summary>
        [JsonProperty("invite_status_id")]
        public int InviteStatusId { get; set; }

        /// <summary>
        /// How many times the invite was sent; at most 5.
        /// </summary>
        [JsonProperty("send_counter")]
        public int SendCounter { get; set; }

        [JsonProperty("updated_at")]
        public ulong UpdatedAtUnix { get; set; }

        /// <summary>
        /// The "errors" array of the reply; code 1022 means the user is already invited.
        /// </summary>
        [JsonIgnore]
        public ExtendedAPIError[] Errors
        {
            get { return extendedAPIErrors; }
        }
    }
}
