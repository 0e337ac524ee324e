/*
 * Holds the fields every reply shares and decides Success from them.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class ResponseBase : IResponse
	{
		protected ResponseBase() : this(200)
		{
		}

		protected ResponseBase(long validCode)
		{
			this.validCode = validCode;
		}

		[JsonProperty("response")]
		public long Response { get; set; }

		[JsonProperty("error")]
		public string ErrorMessage { get; set; }

		[JsonProperty("success")]
		public bool InnerStatus { get; set; }

		[JsonIgnore]
		public bool Success => Response == validCode || InnerStatus;

		[JsonProperty("errors")]
		public ExtendedAPIError[] extendedAPIErrors { get; set; }

		readonly long validCode;
	}
}
