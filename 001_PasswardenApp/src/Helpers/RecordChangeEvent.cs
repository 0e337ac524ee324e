/*
 * Event payload that lists created and updated records, each given as a uuid plus revision_id,
 * with helpers that project only the uuids.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Passwarden.App.Helpers
{
    public class RecordChangeEvent : EventBase
    {
        public RecordChangeEvent() : base(false) { }

        /// <summary>
        /// With DefaultValue(null) and DefaultValueHandling.Ignore, a null array is left out of the
        /// JSON, and a missing key stays null when read.
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty("created", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public RecordEventBase[] Created { get; set; }

        [DefaultValue(null)]
        [JsonProperty("updated", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public RecordEventBase[] Updated { get; set; }
        /// <summary>
        /// Both projections are null rather than empty when their array is null.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<string> UpdatedUUID => Updated?.Select(i => i.UUID);
        [JsonIgnore]
        public IEnumerable<string> CreatedUUID => Created?.Select(i => i.UUID);
    }

}
