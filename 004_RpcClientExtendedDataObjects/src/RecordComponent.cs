using System;
using Newtonsoft.Json;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// One field of a record template, with the value the record holds for it.
    /// </summary>
    public class RecordComponent
    {
        /// <summary>
        /// Key of the value in the payload's "components" object.
        /// </summary>
        [JsonProperty("field")]
        public string Field { get; set; }

        /// <summary>
        /// Kind of field as sent by the server, for example "text", "select" or "date".
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Type read as the enum by name, case-insensitively; UNKNOWN when it names no member.
        /// </summary>
        [JsonIgnore]
        public ComponentType ComponentType
        {
            get { return Enum.TryParse(Type, true, out ComponentType result) ? result : ComponentType.UNKNOWN; }
        }

        [JsonProperty("localization_key")]
        public string LocalizationKey { get; set; }

        /// <summary>
        /// "hidden", "semihidden" or empty.
        /// </summary>
        [JsonProperty("security")]
        public string Security { get; set; }

        /// <summary>
        /// Maximum length of the value; 0 means no limit.
        /// </summary>
        [JsonProperty("length")]
        public ulong Length { get; set; }

        [JsonProperty("options")]
        public RecordOption[] RecordOptions { get; set; }

        [JsonProperty("value")]
        public object Value { get; set; }

        /// <summary>
        /// Copy that shares no component or option object with this one.
        /// </summary>
        internal RecordComponent Copy()
        {
            var copy = (RecordComponent)MemberwiseClone();
            copy.RecordOptions = RecordOptions == null ? null : Array.ConvertAll(RecordOptions, o => o?.Copy());
            return copy;
        }
    }

    /// <summary>
    /// One choice of a "select" component.
    /// </summary>
    public class RecordOption
    {
        [JsonProperty("localization_key")]
        public string LocalizationKey { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        internal RecordOption Copy()
        {
            return (RecordOption)MemberwiseClone();
        }
    }
}
