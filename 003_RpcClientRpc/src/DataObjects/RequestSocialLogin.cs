/*
 * Logs in through an OAuth service with the login, the service name, its credentials, a login
 * version, an optional two-factor token and type, and a Google application id.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestSocialLogin : RequestBase
	{
		public RequestSocialLogin() : base("social_login_only_v2") { }

		[JsonProperty("login")]
		public string UserLogin { get; set; }

		[JsonProperty("oauthservice")]
		public string OAuthService { get; set; }

		[JsonProperty("oauthcredentials")]
		public string OAuthParams { get; set; }

		[JsonProperty("social_login_version")]
		public string SocialLoginVersion { get; set; }

		[JsonProperty("tfa_token")]
		public string TFAKey { get; set; }

		[JsonProperty("tfa_type_id")]
		public int TFAType { get; set; }

		[JsonProperty("google_application_id")]
		public string GoogleApplicationId { get; set; }

		/// <summary>
		/// Fixed at 1, as in RequestLogin, so it is always sent and cannot be set.
		/// </summary>
		[JsonProperty("client_generation")]
		public int ClientGeneration => 1;
	}
}
