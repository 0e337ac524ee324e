/*
 * Sends a refresh token with the new and old login, the consent flags and a client salt for the
 * "fast_migration" action.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestFastMigration : RequestBase
	{
		public RequestFastMigration() : base("fast_migration") { }

		[JsonProperty("refresh_token")]
		public string RefreshToken { get; set; }

		[JsonProperty("login")]
		public string Login { get; set; }

		[JsonProperty("loginold")]
		public string LoginOld { get; set; }

		/// <summary>
		/// Sent as an integer, while the registration requests send the same JSON keys as bools.
		/// </summary>
		[JsonProperty("do_not_receive_marketing_emails")]
		public int DoNotReciveMarketingMails { get; set; }

		[JsonProperty("i_agree_terms_and_conditions")]
		public int AgreeTermsAndConditions { get; set; }

		[JsonProperty("client_salt")]
		public string ClientSalt { get; set; }
	}
}
