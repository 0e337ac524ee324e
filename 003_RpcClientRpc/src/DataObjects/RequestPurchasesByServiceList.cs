/*
 * Asks for the purchase list for a product and a purchase platform; its two flags are sent as
 * integers, not bools.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestPurchasesByServiceList : RequestBase
	{
		public RequestPurchasesByServiceList() : base("purchases_by_services") { }

		[JsonProperty("product")]
		public string Product { get; set; }

		[JsonProperty("purchase_platform")]
		public string PurchasePlatform { get; set; }

		[JsonProperty("show_md_bundle")]
		public int ShowMDBundle { get; set; }

		[JsonProperty("upgrade_md_lifetime_flow")]
		public int UpgradeMDLifretimeFlow { get; set; }
	}
}
