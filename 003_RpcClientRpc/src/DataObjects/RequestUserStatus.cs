/*
 * Asks for the registration status of a login.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestUserStatus : RequestBase
	{
		public RequestUserStatus() : base("user_registration_status") { }

		[JsonProperty("login")]
		public string Login { get; set; }
	}
}
