/*
 * Reports that the banner with the given id was viewed.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestSendSalesBannerViewedStatus : RequestBase
	{
		public RequestSendSalesBannerViewedStatus() : base("viewbanner") { }

		[JsonProperty("id")]
		public string Id { get; set; }
	}
}
