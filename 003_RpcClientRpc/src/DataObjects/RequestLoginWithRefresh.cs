/*
 * Logs in with a stored refresh token instead of a password.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestLoginWithRefresh : RequestBase
	{
		public RequestLoginWithRefresh() : base("refresh_token_login") { }

		[JsonProperty("refresh_token")]
		public string RefreshToken { get; set; }
	}
}
