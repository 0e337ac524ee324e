/*
 * Sends a token to extend; ResponseExtendFacebookToken reads the reply.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestExtendFacebookToken : RequestBase
	{
		public RequestExtendFacebookToken() : base("extendfbtoken") { }

		[JsonProperty("token")]
		public string Token { get; set; }
	}
}
