/*
 * Requests the sales banner, which ResponseGetSalesBanner reads; it adds no fields.
 */
namespace RpcClient.Rpc.DataObjects
{
	public class RequestGetSalesBanner : RequestBase
	{
		public RequestGetSalesBanner() : base("getbanner") { }
	}
}
