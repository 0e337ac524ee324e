/*
 * Reads the access tokens reply into AzureTokens, which exposes the purchases and subscriptions
 * tokens through IAzureTokens.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class ResponseAzureTokens : ResponseBase
	{
		[JsonProperty("access_tokens")]
		public AzureTokens Tokens { get; set; }
	}

	public class AzureTokens : IAzureTokens
	{
		[JsonProperty("purchases_access_token")]
		public string PurchasesAccessToken { get; set; }

		[JsonProperty("subscriptions_access_token")]
		public string SubscriptionsAccessToken { get; set; }
	}
}
