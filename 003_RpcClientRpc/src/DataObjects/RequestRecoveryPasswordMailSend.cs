/*
 * Asks for a password recovery mail for a login.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestRecoveryPasswordMailSend : RequestBase
	{
		public RequestRecoveryPasswordMailSend() : base("recoveryaccountpasswordmailsend") { }

		[JsonProperty("login")]
		public string Login { get; set; }
	}

	/// <summary>
	/// Adds nothing to ResponseBase.
	/// </summary>
	public class ResponseRecoveryPasswordMailSend : ResponseBase
	{
	}
}
