/*
 * Asks the server for store access tokens and adds no fields beyond RequestBase.
 */
namespace RpcClient.Rpc.DataObjects
{
	public class RequestAzureTokens : RequestBase
	{
		public RequestAzureTokens() : base("winstore_access_tokens") { }
	}
}
