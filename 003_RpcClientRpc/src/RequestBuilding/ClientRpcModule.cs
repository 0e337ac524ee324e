/*
 * Installs a global Flurl hook that runs before every HTTP call. The hook signs the request body
 * with HMAC-SHA1 under AppSecret and adds the application id, the signature and the stored extra
 * headers. AppSecret and the extra headers are static and are read at call time, so changes made
 * after Register affect every later call. AppSecret must be non-null before the first call,
 * because the key bytes are taken from it.
 */
using System;
using Flurl.Http;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using CommonServiceLocator;
using RpcClient.Rpc.RequestBuilding;

namespace RpcClient.Rpc.RequestBuilding
{
	public static class ClientRpcModule
	{
		public static string AppSecret = null;

		public static void Register(IServiceLocator serviceLocator)
		{
			Register(serviceLocator.GetInstance<IRestClientInfoProvider>());
		}

		public static void Register(IRestClientInfoProvider infoProvider)
		{
			FlurlHttp.Configure(settings =>
			{
				settings.BeforeCall += (call) =>
				{
					// A request with no body is hashed as an empty array, and the body is read
					// synchronously.
					var contentHash = EncodeToHmacSha1(call.Request.Content?.ReadAsByteArrayAsync().Result, AppSecret);
					call.Request.Headers.Add("X-ZalsaTor-ApplicationId", infoProvider.ApplicationId.ToString());
					call.Request.Headers.Add("X-ZalsaTor-Authorization", contentHash);
					foreach (var kv in additionalHeaders)
					{
						// The PW signature goes only to hosts ending in the vault domain, or to the
						// server stand-in on this machine that the ServerUrl setting points at.
						if (kv.Key == SignPWKey) {
							if (call.Request.RequestUri.Host.ToString().EndsWith("api.vault.example") || call.Request.RequestUri.IsLoopback) {
								call.Request.Headers.Add(kv.Key, kv.Value);
							}
						}
						else if (kv.Key == SignKCKey) {
							if (call.Request.RequestUri.Host.ToString().EndsWith("keychain-api.vendor.example")) {
								call.Request.Headers.Add(kv.Key, kv.Value);
							}
							else if (call.Request.RequestUri.ToString().EndsWith("api.vault.example/api/v1/keypairs")) {
								call.Request.Headers.Add(kv.Key, kv.Value);
							}
							else if (call.Request.RequestUri.ToString().Contains("api.vault.example/api/v1/account/status")) {
								call.Request.Headers.Add(kv.Key, kv.Value);
							}
						}
						else {
							// Any header other than the two signatures goes to every host.
							call.Request.Headers.Add(kv.Key, kv.Value);
						}
					}
				};
			});
		}

		public static string PasswardenEnablingWorkers = "X-KS-ALLOW-DEFERRED-RECORDS-PROCESSING";
		public static string SignPWKey = "X-PW-SIGN";
		public static string SignKCKey = "X-KC-SIGN";
		private static Dictionary<string, string> additionalHeaders = new Dictionary<string, string>();

		public static void ClearHeadersCache()
		{
			additionalHeaders.Clear();
		}

		/// <summary>
		/// Replaces the value of an existing key, so each header name is stored once.
		/// </summary>
		public static void AddHeaderItem(string key, string value)
		{
			if (additionalHeaders.ContainsKey(key))
			{
				additionalHeaders[key] = value;
			}
			else
			{
				additionalHeaders.Add(key, value);
			}
		}

		public static void RemoveHeaderItem(string key)
		{
			additionalHeaders.Remove(key);
		}

		public static string EncodeToHmacSha1(byte[] data, string key)
		{
			var hasher = new HMACSHA1(Encoding.UTF8.GetBytes(key));
			var hash = hasher.ComputeHash(data == null ? new byte[0] : data);
			// Lowercase hex with two digits per byte, so the 20-byte SHA-1 digest gives 40
			// characters; for example, bytes 0x0A and 0xFF become "0aff".
			return String.Join("", hash.Select(i => i.ToString("x2")));
		}
	}
}
