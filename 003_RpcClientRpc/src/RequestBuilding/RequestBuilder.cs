/*
 * Builds request objects: CreateRequest makes a new T and fills each public property that is still
 * null and marked with RequestValue, using a source looked up by the attribute's name. Most
 * sources read the client info provider each time a request is built. The locale comes from the
 * current UI culture and the time zone from the local zone.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using System.Linq;

namespace RpcClient.Rpc.RequestBuilding {
	public class RequestBuilder : IRequestBuilder
	{
		public RequestBuilder(IRestClientInfoProvider restClientInfoProvider)
		{
			this.restClientInfoProvider = restClientInfoProvider;

			valueSources[RequestValueName.DeviceId] = (r) => this.restClientInfoProvider.DeviceId;
			valueSources[RequestValueName.Device] = (r) => this.restClientInfoProvider.Device;
			valueSources[RequestValueName.DeviceModel] = (r) => this.restClientInfoProvider.DeviceModel;
			valueSources[RequestValueName.Platform] = (r) => this.restClientInfoProvider.Platform;
			valueSources[RequestValueName.PlatformVersion] = (r) => this.restClientInfoProvider.PlatformVersion.ToString();
			valueSources[RequestValueName.AppVersion] = (r) => this.restClientInfoProvider.ApplicationVersion;
			valueSources[RequestValueName.UserFirstName] = (r) => this.restClientInfoProvider.UserFirstName;
			valueSources[RequestValueName.UserLastName] = (r) => this.restClientInfoProvider.UserLastName;
			valueSources[RequestValueName.Locale] = GetLocale;
			valueSources[RequestValueName.TimeZone] = GetTimeZone;
			valueSources[RequestValueName.Service] = (r) => this.restClientInfoProvider.ServiceKey;
		}

		private string GetLocale(object r)
		{
			// Turns "en-US" into "en_US" and maps region 001 to US, so "en-001" becomes "en_US".
			var val = CultureInfo.CurrentUICulture.Name.Replace("-","_") ?? "";
			if (val.Contains("001"))
				return val.Replace("001", "US");
			return val;
		}

		private string GetTimeZone(object arg)
		{
			// BaseUtcOffset leaves daylight saving out, and the custom format has no sign, so one
			// is added: +05:30 gives "+0530" and -08:00 gives "-0800".
			TimeSpan offset = TimeZoneInfo.Local.BaseUtcOffset;
			return offset < zero ? String.Format("-{0:hhmm}", offset) : String.Format("+{0:hhmm}", offset);
		}

		public T CreateRequest<T>() where T : new ()
		{
			T request = new T();
			foreach (PropertyInfo propInfo in typeof(T).GetProperties())
			{
				// Only null values are filled, so value-type properties, which are never null, are
				// skipped, and values set in a constructor are kept.
				if (propInfo.GetValue(request) == null)
				{
					RequestValueAttribute valueAttrib = propInfo.GetCustomAttribute<RequestValueAttribute>();
					if (valueAttrib != null)
					{
						// A name with no registered source throws KeyNotFoundException.
						var valueSource = valueSources[valueAttrib.ValueName];
						object val = valueSource(request);
						propInfo.SetValue(request, val);
					}
				}
			}
			return request;
		}

		readonly IRestClientInfoProvider restClientInfoProvider;
		readonly Dictionary<RequestValueName, Func<object, object>> valueSources = new Dictionary<RequestValueName, Func<object, object>>();

		static readonly TimeSpan zero = TimeSpan.Zero;
	}

	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class RequestValueAttribute : Attribute
	{
		public RequestValueAttribute(RequestValueName valueName)
		{
			ValueName = valueName;
		}

		public RequestValueName ValueName { get; set; }
	}
}
