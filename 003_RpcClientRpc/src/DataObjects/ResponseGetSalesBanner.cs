/*
 * Reads the banner id, its link and its display flag.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class ResponseGetSalesBanner : ResponseBase, IResponseGetSalesBanner
	{
		[JsonProperty("id")]
		public int BannerId { get; set; }

		[JsonProperty("link")]
		public string BannerLink { get; set; }

		[JsonProperty("display")]
		public bool BannerShown { get; set; }
	}
}
