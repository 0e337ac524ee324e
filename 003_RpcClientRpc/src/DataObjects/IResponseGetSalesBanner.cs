/*
 * Banner id and link, plus a BannerShown flag that callers can set.
 */
namespace RpcClient.Rpc.DataObjects
{
    public interface IResponseGetSalesBanner
    {
        int BannerId { get; }
        string BannerLink { get; }
        bool BannerShown { get; set; }
    }
}
