/*
 * Registers an account with a login, a password, first and last names, a secret question and
 * answer, and two consent flags sent as JSON booleans.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestRegisterAccount : RequestBase
	{
		public RequestRegisterAccount() : base("register_v2") { }

		/// <summary>
		/// The verbatim @ strings hold no escapes, so these keys are plain names like the others.
		/// </summary>
		[JsonProperty(@"login")]
		public string Login { get; set; }

		[JsonProperty(@"password")]
		public string Password { get; set; }

		[JsonProperty(@"firstname")]
		public string FirstName { get; set; }

		[JsonProperty(@"lastname")]
		public string LastName { get; set; }

		[JsonProperty(@"secretq")]
		public string SecretQuestion { get; set; }

		[JsonProperty(@"secreta")]
		public string SecretAnswer { get; set; }

		[JsonProperty("i_agree_terms_and_conditions")]
		public bool IsAgreeTermsAndConditions { get; set; }

		[JsonProperty("do_not_receive_marketing_emails")]
		public bool DoNotReceiveMarketingEmails { get; set; }
	}
}
