/*
 * Sends a login and its confirmation key, with the key going out under the JSON key "token".
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestConfirmAccount : RequestBase
	{
		public RequestConfirmAccount() : base("confirmaccount_new") { }

		[JsonProperty("login")]
		public string Login { get; set; }

		[JsonProperty("token")]
		public string ConfirmKey { get; set; }
	}
}
