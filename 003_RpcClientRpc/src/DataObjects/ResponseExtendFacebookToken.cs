/*
 * Reads an extended token and its expiry, and turns the expiry into the number of seconds left.
 */
using System;
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class ResponseExtendFacebookToken : ResponseBase, IResponseExtendFacebookToken
	{
		[JsonProperty("token")]
		public string ExtendedToken { get; set; }

		[JsonProperty("expirationDate")]
		public ExpireDate ExpireDate { get; set; }

		public int ExpirationTime
		{
			get
			{
				// Parses Date, adds TimezoneOffset as hours and subtracts the local time now; for
				// example, a Date 90 minutes ahead with offset 0 gives 5400, and a past Date gives
				// a negative count.
				var diffSpan = DateTime.Parse(ExpireDate.Date).AddHours(ExpireDate.TimezoneOffset) - DateTime.Now;
				return Convert.ToInt32(diffSpan.TotalSeconds);
			}
		}
	}

	public class ExpireDate
	{
		[JsonProperty("date")]
		public string Date { get; set; }

		[JsonProperty("timezone")]
		public string Timezone { get; set; }

		[JsonProperty("timezone_type")]
		public int TimezoneOffset { get; set; }
	}
}
