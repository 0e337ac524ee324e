/*
 * Registers through an OAuth service, passing the user login, the service name, its credentials
 * string, a social login version and a Google application id.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestRegisterSocialAccount : RequestBase
	{
		public RequestRegisterSocialAccount() : base("social_registration_only_v2") { }

		[JsonProperty("login")]
		public string UserLogin { get; set; }

		[JsonProperty("oauthservice")]
		public string OAuthService { get; set; }

		[JsonProperty("oauthcredentials")]
		public string OAuthParams { get; set; }

		[JsonProperty("social_login_version")]
		public string SocialLoginVersion { get; set; }

		/// <summary>
		/// Getter-only and always true, so every such request reports the terms as agreed and
		/// callers cannot change it.
		/// </summary>
		[JsonProperty("i_agree_terms_and_conditions")]
		public bool IsAgreeTermsAndConditions
		{
			get { return true; }
		}

		[JsonProperty("do_not_receive_marketing_emails")]
		public bool DoNotReceiveMarketingEmails { get; set; }

		[JsonProperty("google_application_id")]
		public string GoogleApplicationId { get; set; }

		[JsonProperty("client_generation")]
		public int ClientGeneration => 1;
	}
}
