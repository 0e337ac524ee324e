/*
 * Sends only the logout action, with none of RequestBase's device fields.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestLogout
	{
		[JsonProperty("action")]
		public string Action => "logout";
	}
}
