/*
 * Asks the server to resend the account confirmation mail for a login.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestResendConfirmationMail : RequestBase
	{
		public RequestResendConfirmationMail() : base("confirmaccount_mailsend_new") { }

		[JsonProperty("login")]
		public string Login { get; set; }
	}
}
