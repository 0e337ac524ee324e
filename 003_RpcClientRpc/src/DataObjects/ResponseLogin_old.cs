/*
 * Older login response and the user record nested inside it. ResponseLogin_old carries session
 * strings, crypto keys, server and device state, and a ResponseUserInfo; its AutologinUrl is read
 * through that user record rather than from a JSON key of its own. ResponseUserInfo maps many
 * snake_case account fields and satisfies ILoginInfo, whose eight members it all implements with
 * public getters. A small status response is nested inside ResponseUserInfo, so callers name it
 * ResponseUserInfo.ResponseUserStatus.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
    public class ResponseLogin_old : ResponseBase, IResponseLogin_old
    {
        [JsonProperty("session")]
        public string Session { get; set; }

        /// <summary>
        /// WsSession, CryptoKeys, RpcServer and DeviceActive exist only on the class, not on
        /// IResponseLogin_old, so they are reachable only through the concrete type.
        /// </summary>
        [JsonProperty("ws_session")]
        public string WsSession { get; set; }

        [JsonProperty("eventsession")]
        public string EventSession { get; set; }

        [JsonProperty("userinfo")]
        public ResponseUserInfo UserInfo { get; set; }

        [JsonProperty("cryptokeys")]
        public ResponseCryptoKeys CryptoKeys { get; set; }

        [JsonProperty("rpcserver")]
        public string RpcServer { get; set; }

        [JsonProperty("device_active")]
        public bool DeviceActive { get; set; }

        /// <summary>
        /// Computed on every read; throws NullReferenceException when UserInfo is null, for example
        /// when the JSON lacked "userinfo".
        /// </summary>
        public string AutologinUrl => UserInfo.AutoLoginUrl;
    }

    /// <summary>
    /// ILoginInfo exposes only getters, so these setters are used by deserialization or by code
    /// holding the concrete type.
    /// </summary>
    public class ResponseUserInfo : ILoginInfo
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("firstname")]
        public string Firstname { get; set; }

        [JsonProperty("lastname")]
        public string Lastname { get; set; }

        [JsonProperty("tester")]
        public bool Tester { get; set; }

        /// <summary>
        /// Timestamps arrive as numbers and are kept as double; this one is non-nullable, so a JSON
        /// null here makes Json.NET throw, while ConfirmationDatetime and LastLogin accept null.
        /// </summary>
        [JsonProperty("registration_datetime")]
        public double RegistrationDatetime { get; set; }

        [JsonProperty("confirmed")]
        public bool Confirmed { get; set; }

        [JsonProperty("referral_bundle_id")]
        public string ReferralBundleId { get; set; }

        [JsonProperty("trial")]
        public bool Trial { get; set; }

        [JsonProperty("extra_devices")]
        public long ExtraDevices { get; set; }

        [JsonProperty("banned")]
        public bool Banned { get; set; }

        [JsonProperty("ban_reason")]
        public string BanReason { get; set; }

        [JsonProperty("balance_paid")]
        public long BalancePaid { get; set; }

        [JsonProperty("balance_rewards")]
        public long BalanceRewards { get; set; }

        [JsonProperty("subscription")]
        public string Subscription { get; set; }

        [JsonProperty("avatar")]
        public string Avatar { get; set; }

        /// <summary>
        /// Nullable, so a missing or null team_id stays null instead of becoming 0.
        /// </summary>
        [JsonProperty("team_id")]
        public long? TeamId { get; set; }

        [JsonProperty("company")]
        public string Company { get; set; }

        [JsonProperty("need_confirmation")]
        public bool NeedConfirmation { get; set; }

        [JsonProperty("confirmation_datetime")]
        public double? ConfirmationDatetime { get; set; }

        [JsonProperty("lastlogin")]
        public double? LastLogin { get; set; }

        [JsonProperty("firstlogin")]
        public bool FirstLogin { get; set; }

        [JsonProperty("owner_username")]
        public string OwnerUsername { get; set; }

        /// <summary>
        /// Kept as a string, unlike Id, which is a long.
        /// </summary>
        [JsonProperty("owner_id")]
        public string OwnerId { get; set; }

        [JsonProperty("team_service")]
        public string TeamService { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("login_type")]
        public string LoginType { get; set; }

        [JsonProperty("autologin_url")]
        public string AutoLoginUrl { get; set; }

        [JsonProperty("invites_available")]
        public bool InvitesAvailable { get; set; }

        /// <summary>
        /// Nested type; IRpcService.CheckUserStatusAsync returns it under this qualified name.
        /// </summary>
        public class ResponseUserStatus : ResponseBase
        {
            [JsonProperty("status")]
            public int Status { get; set; }
        }
    }
}
