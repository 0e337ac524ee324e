/*
 * Json.NET data shapes for the two-factor step of login. ResponseLoginTFA extends ResponseLogin
 * with per-method status, recovery-key count, an attempts value and social-login token data.
 * TFAStatus maps a JSON object whose keys are the numeric strings "1", "2", "3" and "10" onto four
 * TFAInfo slots, so any other key is dropped. TFAResendMail is an outgoing request that always
 * carries client_generation 1.
 */
using Newtonsoft.Json;
using RpcClient.Rpc;
using System.Web;
using System.ComponentModel;

namespace RpcClient.Rpc.DataObjects
{
    public class ResponseLoginTFA : ResponseLogin
    {
        [JsonProperty("tfa_statuses")]
        public TFAStatus TFAStatus { get; set; }

        [JsonProperty("tfa_recovery_keys_left")]
        public int TFARecoveryKeysLeft { get; set; }

        /// <summary>
        /// Holds the raw "attempts" value exactly as deserialized; only the getter converts it.
        /// </summary>
        private int? attemptsLeft;
        [JsonProperty("attempts")]
        public int? AttemptsLeft {
            // Reports attempts remaining out of 5: a raw value of 2 gives 3, 5 gives 0, 7 gives
            // -2, and null stays null.
            get {
                if (attemptsLeft == null)
                    return null;

                return 5 - (int)attemptsLeft;
            }
            set { attemptsLeft = value; }
        }

        /// <summary>
        /// Overrides the virtual ResponseLogin property with its own backing field and no
        /// JsonProperty, so with default serializer settings it binds by the name TFAType.
        /// </summary>
        public override int TFAType { get; set; }

        [JsonProperty("auth_social_related_data")]
        public AuthSocialRelatedDataTFA AuthSocialRelatedData { get; set; }
    }

    public class AuthSocialRelatedDataTFA
    {
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("id_token")]
        public string IdToken { get; set; }

        [JsonProperty("login")]
        public string Login { get; set; }
    }

    /// <summary>
    /// Absent keys leave their slot null, since nothing in the class sets them.
    /// </summary>
    public class TFAStatus
    {
        /// <summary>
        /// DefaultValue attributes matter only when the serializer uses a DefaultValueHandling
        /// setting; Info10 carries none.
        /// </summary>
        [DefaultValue((object)null)]
        [JsonProperty("1")]
        public TFAInfo Info1 { get; set; }

        [DefaultValue((object)null)]
        [JsonProperty("2")]
        public TFAInfo Info2 { get; set; }

        [DefaultValue(null)]
        [JsonProperty("3")]
        public TFAInfo Info3 { get; set; }

        [JsonProperty("10")]
        public TFAInfo Info10 { get; set; }
    }

    public class TFAInfo
    {
        [JsonProperty("is_enabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("is_active")]
        public bool IsActive { get; set; }

        [JsonProperty("activated_in")]
        public int ActivatedIn { get; set; }
    }

    public class TFAResendMail : RequestBase {
        public TFAResendMail() : base("confirmation_code_mail_send") {
        }

        [JsonProperty("username")]
        public string Username { get; set; }

        /// <summary>
        /// Get-only with an initializer, so it is written as 1 on serialization and never set from
        /// JSON.
        /// </summary>
        [JsonProperty("client_generation")]
        public int ClientGeneration { get; } = 1;
    }
}
