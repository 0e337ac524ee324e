/*
 * Carries the session and the current and new password for the "changeaccountpassword" action.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestChangePassword : RequestBase
	{
		public RequestChangePassword() : base("changeaccountpassword") { }

		[JsonProperty("session")]
		public string Session { get; set; }

		[JsonProperty("password")]
		public string Password { get; set; }

		[JsonProperty("newpassword")]
		public string NewPassword { get; set; }
	}

	/// <summary>
	/// Adds nothing to ResponseBase, so only its Success and error fields apply.
	/// </summary>
	public class ResponseChangePassword : ResponseBase
	{
	}
}
