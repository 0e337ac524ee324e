using Newtonsoft.Json;
using RpcClient.Rpc.DataObjects;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Family team overview: members, pending invites and recommended users.
    /// </summary>
    public class SummaryResponse : ResponseBase
    {
        [JsonProperty("members")]
        public ListAllMembers[] Members { get; set; }

        [JsonProperty("invites")]
        public ListAllInvites[] Invites { get; set; }

        [JsonProperty("recommended_users")]
        public ListrecomendedUsers[] RecomendedUsers { get; set; }
    }

    public class ListAllMembers
    {
        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }
    }

    public class ListAllInvites
    {
        [JsonProperty("invite_uuid")]
        public string InviteUUID { get; set; }

        /// <summary>
        /// Email of the invited user.
        /// </summary>
        [JsonProperty("slave_username")]
        public string SlaveUsername { get; set; }
    }

    public class ListrecomendedUsers
    {
        [JsonProperty("username")]
        public string Username { get; set; }
    }
}
