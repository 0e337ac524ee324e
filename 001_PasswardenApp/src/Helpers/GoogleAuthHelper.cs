/*
 * Provides helpers for an OAuth sign-in against Google. They generate random base64url strings,
 * compute SHA-256 hashes of ASCII text, find a free loopback port, and exchange an authorization
 * code for a token response. PerformCodeExchange posts its parameters in the query string to the
 * token endpoint and returns the raw response body, or an empty string after a WebException.
 */
using Flurl.Http;
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Passwarden.App.Helpers
{
	public static class GoogleAuthHelper
	{
		public static string RandomDataBase64url(uint length)
		{
			var rng = new RNGCryptoServiceProvider();
			var bytes = new byte[length];
			rng.GetBytes(bytes);
			// Base64 produces 4 characters per 3 bytes, so 32 random bytes give a 43-character
			// string once the single padding character is removed.
			return Base64UrlEncodeNoPadding(bytes);
		}
		public static string Base64UrlEncodeNoPadding(byte[] buffer)
		{
			string base64 = Convert.ToBase64String(buffer);

			// Converts base64 to base64url.
			base64 = base64.Replace("+", "-");
			base64 = base64.Replace("/", "_");
			// Strips padding.
			base64 = base64.Replace("=", "");
			return base64;
		}
		public static byte[] GetSha256(string inputStirng)
		{
			// ASCII encoding turns any non-ASCII character into '?' before hashing, so such inputs
			// hash alike wherever they differ only there.
			var bytes = Encoding.ASCII.GetBytes(inputStirng);
			SHA256Managed hash = new SHA256Managed();
			return hash.ComputeHash(bytes);
		}

		public static object GetRandomUnusedPort()
		{
			var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			// Binding to port 0 makes the OS assign a free loopback port, which is read back
			// before the listener stops. The port is returned boxed as object.
			var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public static async Task<string> PerformCodeExchange(string clientID, string code, string redirectURI)
		{
			var clientSecret = "YOUR_GOOGLE_CLIENT_SECRET";

			var tokenEndpoint = "https://www.googleapis.com/oauth2/v4/token";

			var encodeParams = $"code={code}&scope=email%20profile&authuser=0&prompt=consent&redirect_uri={Uri.EscapeDataString(redirectURI)}&client_id={clientID}&grant_type=authorization_code&client_secret={clientSecret}";

			try
			{
				var requestUrl = tokenEndpoint + "?" + encodeParams;
				return await requestUrl.PostAsync(null).ReceiveString();
			}
			catch (System.Net.WebException e)
			{
				if (e.Status == System.Net.WebExceptionStatus.ProtocolError)
				{
					var resp = e.Response as System.Net.HttpWebResponse;
					if (resp != null)
					{
						using (var reader = new System.IO.StreamReader(resp.GetResponseStream()))
						{
							var text = await reader.ReadToEndAsync();
						}
					}
					return "";
				}
				return "";
			}
		}
	}
}
