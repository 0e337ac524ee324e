/*
 * Converts server time in seconds since the Unix epoch to a DateTime.
 */
using System;

namespace RpcClient.Rpc
{
	public static class Utils
	{
		public static DateTime ToDateTime(double serverTime)
		{
			return new DateTime(1970, 1, 1).AddSeconds(serverTime);
		}
	}
}
