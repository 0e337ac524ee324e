/*
 * Registers an account from the login and names alone, with no password or secret question, plus
 * the two consent flags sent as booleans.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestRegisterFastAccount : RequestBase
	{
		public RequestRegisterFastAccount() : base("fast_registration") { }

		[JsonProperty(@"login")]
		public string Login { get; set; }

		[JsonProperty(@"firstname")]
		public string FirstName { get; set; }

		[JsonProperty(@"lastname")]
		public string LastName { get; set; }

		[JsonProperty("i_agree_terms_and_conditions")]
		public bool IsAgreeTermsAndConditions { get; set; }

		[JsonProperty("do_not_receive_marketing_emails")]
		public bool DoNotReceiveMarketingEmails { get; set; }
	}
}
