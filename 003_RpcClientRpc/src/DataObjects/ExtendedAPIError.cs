/*
 * Holds one entry of the "errors" array that ResponseBase reads, taking Message from the JSON key
 * long_desc.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class ExtendedAPIError
	{
		[JsonProperty("code")]
		public int Code { get; set; }

		[JsonProperty("long_desc")]
		public string Message { get; set; }

		[JsonProperty("title")]
		public string Title { get; set; }

		[JsonProperty("activates_in")]
		public string ActivatesIn { get; set; }
	}
}
