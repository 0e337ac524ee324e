/*
 * Describes a purchasable plan as the server sends it in JSON, with per-service details in
 * PurchaseInnerInfo and a firewall flag and service list in PurchaseInfoServices.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class PurchaseInfo
	{
		[JsonProperty("name")]
		public string PlanName { get; set; }

		[JsonProperty("url")]
		public string URL { get; set; }

		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("service")]
		public string Service { get; set; }

		[JsonProperty("identifier")]
		public string Identifier { get; set; }

		[JsonProperty("description")]
		public string Description { get; set; }

		[JsonProperty("cost")]
		public int Cost { get; set; }

		[JsonProperty("period_type")]
		public string PeriodType { get; set; }

		[JsonProperty("period")]
		public int Period { get; set; }

		[JsonProperty("count")]
		public int PackageCount { get; set; }

		[JsonProperty("info")]
		public PurchaseInnerInfo[] PurchaseInnerInfo { get; set; }

		[JsonProperty("md_bundle")]
		public bool MdBundle { get; set; }

		[JsonProperty("services")]
		public PurchaseInfoServices PurchaseInfoServices { get; set; }

		/// <summary>
		/// Nullable, so a reply without "priority" leaves it null rather than 0.
		/// </summary>
		[JsonProperty("priority")]
		public int? Priority { get; set; }

		/// <summary>
		/// This property and the three after it carry no JsonProperty attribute, unlike the rest of
		/// the class.
		/// </summary>
		public bool Available { get; set; }

		public string StoreId { get; set; }

		public string Price { get; set; }

		public PeriodType PeriodEnum { get; set; }
	}

	public class PurchaseInfoServices
	{
		[JsonProperty("firewall")]
		public bool Firewall { get; set; }

		[JsonProperty("md_services")]
		public string[] Services { get; set; }
	}

	public class PurchaseInnerInfo
	{
		[JsonProperty("traffic")]
		public int Traffic { get; set; }

		/// <summary>
		/// PurchaseInnerInfo.Period is a string, while PurchaseInfo.Period is an int.
		/// </summary>
		[JsonProperty("service")]
		public string Service { get; set; }

		[JsonProperty("period")]
		public string Period { get; set; }
	}
}
