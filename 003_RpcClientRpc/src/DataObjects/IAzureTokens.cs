/*
 * Holds a purchases token and a subscriptions token, both as settable strings.
 */
namespace RpcClient.Rpc.DataObjects
{
    public interface IAzureTokens
    {
        string PurchasesAccessToken { get; set; }
        string SubscriptionsAccessToken { get; set; }
    }
}
