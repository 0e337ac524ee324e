using System;
using Newtonsoft.Json;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Record templates from the server, kept locally, plus the unix time helpers the app uses.
    /// </summary>
    public class UITypesSerializer
    {
        static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Version of the template set; sent back to GetUITypes so the server can tell if it is
        /// current.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("record_types")]
        public RecordType[] RecordTypes { get; set; }

        /// <summary>
        /// Whole seconds since 1970-01-01 UTC. A local or unspecified time is taken as local.
        /// </summary>
        public static long DateTimeToUnixTimeStampSecondsUniversal(DateTime dateTime)
        {
            return (long)Math.Floor((dateTime.ToUniversalTime() - UnixEpoch).TotalSeconds);
        }

        /// <summary>
        /// Unix seconds as local time.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            return UnixEpoch.AddSeconds(unixTimeStamp).ToLocalTime();
        }

        /// <summary>
        /// Unix seconds as UTC time.
        /// </summary>
        public static DateTime UnixTimeStampToUniversalDateTime(double unixTimeStamp)
        {
            return UnixEpoch.AddSeconds(unixTimeStamp);
        }
    }
}
