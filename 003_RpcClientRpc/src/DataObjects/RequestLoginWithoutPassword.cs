/*
 * Asks the server to send a one-time password for the given login.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestLoginWithoutPassword : RequestBase
	{
		public RequestLoginWithoutPassword() : base("send_one_time_password") { }

		[JsonProperty("login")]
		public string Login { get; set; }
	}
}
