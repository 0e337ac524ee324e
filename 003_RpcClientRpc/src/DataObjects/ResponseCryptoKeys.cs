/*
 * Holds one key pair record: its id, its owner names, its type, the public key, the private key
 * with its salt, and an active flag. It does not derive from ResponseBase, so it has no Success or
 * error fields.
 */
using Newtonsoft.Json;

namespace RpcClient.Rpc.DataObjects
{
	public class ResponseCryptoKeys
	{
		[JsonProperty("id")]
		public long Id { get; set; }

		[JsonProperty("username")]
		public string Username { get; set; }

		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("login")]
		public string Login { get; set; }

		[JsonProperty("public_key")]
		public string PublicKey { get; set; }

		[JsonProperty("private_key")]
		public string PrivateKey { get; set; }

		[JsonProperty("private_key_salt")]
		public string PrivateKeySalt { get; set; }

		[JsonProperty("active")]
		public bool Active { get; set; }
	}
}
