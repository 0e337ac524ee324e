/*
 * Reports that the banner with the given id was clicked.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestSendSalesBannerClickedStatus : RequestBase
	{
		public RequestSendSalesBannerClickedStatus() : base("clickbanner") { }

		[JsonProperty("id")]
		public string Id { get; set; }
	}
}
