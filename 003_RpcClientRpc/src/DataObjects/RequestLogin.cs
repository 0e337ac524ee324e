/*
 * Sends the login, the password and an optional two-factor token and type for the "login_v2"
 * action.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestLogin : RequestBase
	{
		public RequestLogin() : base("login_v2") { }

		[JsonProperty("login")]
		public string Login { get; set; }

		[JsonProperty("password")]
		public string Password { get; set; }

		[JsonProperty("tfa_token")]
		public string TFAKey { get; set; }

		[JsonProperty("tfa_type_id")]
		public int TFAType { get; set; }

		/// <summary>
		/// Expression-bodied, so it is always serialized as 1 and cannot be set.
		/// </summary>
		[JsonProperty("client_generation")]
		public int ClientGeneration => 1;
	}
}
