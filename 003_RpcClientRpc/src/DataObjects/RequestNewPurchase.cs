/*
 * Reports a new store purchase with the client store id, the purchase type, a purchase info id and
 * extra info as a string.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestNewPurchase : RequestBase
	{
		public RequestNewPurchase() : base("winstore_new_purchase") { }

		[JsonProperty("client_store_id")]
		public string ClientStoreId { get; set; }

		[JsonProperty("purchase_type")]
		public string PurchaseType { get; set; }

		[JsonProperty("purchase_info_id")]
		public string PurchaseInfoId { get; set; }

		[JsonProperty("additional_info")]
		public string AdditionalInfo { get; set; }
	}
}
