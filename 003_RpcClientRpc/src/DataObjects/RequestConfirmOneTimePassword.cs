/*
 * Completes a one-time-password login with the login, the code, and an optional two-factor token
 * and type.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestConfirmOneTimePassword : RequestBase
	{
		public RequestConfirmOneTimePassword() : base("fast_login") { }

		[JsonProperty("login")]
		public string Login { get; set; }

		[JsonProperty("one_time_password")]
		public string Password { get; set; }

		[JsonProperty("tfa_token")]
		public string TFAKey { get; set; }

		[JsonProperty("tfa_type_id")]
		public int TFAType { get; set; }

		/// <summary>
		/// Settable here, so it stays 0 unless the caller sets it.
		/// </summary>
		[JsonProperty("client_generation")]
		public int ClientGeneration { get; set; }
	}
}
