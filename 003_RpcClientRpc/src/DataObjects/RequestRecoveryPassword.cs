/*
 * Sets a new password for a login, authorized by the value sent under the JSON key "token".
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestRecoveryPassword : RequestBase
	{
		public RequestRecoveryPassword() : base("recoveryaccountpassword") { }

		[JsonProperty("login")]
		public string Login { get; set; }

		[JsonProperty("token")]
		public string AuthToken { get; set; }

		[JsonProperty("newpassword")]
		public string NewPassword { get; set; }
	}

	/// <summary>
	/// Has no fields beyond ResponseBase.
	/// </summary>
	public class ResponseRecoveryPassword : ResponseBase
	{
	}
}
