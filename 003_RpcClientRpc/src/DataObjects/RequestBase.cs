/*
 * Holds the fields every derived request sends: the action name, which each subclass fixes through
 * the constructor, and the device and app details. RequestBuilder.CreateRequest fills each
 * property marked with RequestValue from its value source while that property is still null.
 */
using Newtonsoft.Json;
using RpcClient.Rpc.RequestBuilding;

namespace RpcClient.Rpc.DataObjects
{
	public class RequestBase
	{
		public RequestBase(string action)
		{
			Action = action;
		}

		/// <summary>
		/// Getter-only, so it is set once at construction and serialized as "action".
		/// </summary>
		[JsonProperty("action")]
		public string Action { get; }

		/// <summary>
		/// The RequestValue name picks which RequestBuilder source supplies this value.
		/// </summary>
		[RequestValue(RequestValueName.AppVersion)]
		[JsonProperty("appversion")]
		public string AppVersion { get; set; }

		[JsonProperty("device")]
		[RequestValue(RequestValueName.Device)]
		public string Device { get; set; }

		[JsonProperty("deviceid")]
		[RequestValue(RequestValueName.DeviceId)]
		public string DeviceId { get; set; }

		[JsonProperty("deviceModel")]
		[RequestValue(RequestValueName.DeviceModel)]
		public string DeviceModel { get; set; }

		[JsonProperty("locale")]
		[RequestValue(RequestValueName.Locale)]
		public string Locale { get; set; }

		[JsonProperty("platform")]
		[RequestValue(RequestValueName.Platform)]
		public string Platform { get; set; }

		[JsonProperty("platformversion")]
		[RequestValue(RequestValueName.PlatformVersion)]
		public string PlatformVersion { get; set; }

		[JsonProperty("service")]
		[RequestValue(RequestValueName.Service)]
		public string Service { get; set; }

		[JsonProperty("time_zone")]
		[RequestValue(RequestValueName.TimeZone)]
		public string TimeZone { get; set; }
	}
}
