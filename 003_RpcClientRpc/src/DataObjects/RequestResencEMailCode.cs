/*
 * Asks to resend a confirmation code mail; the login goes out under "username".
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestResencEMailCode : RequestBase
	{
		public RequestResencEMailCode() : base("confirmation_code_mail_send") { }

		[JsonProperty("username")]
		public string Login { get; set; }
	}
}
