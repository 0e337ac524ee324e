/*
 * Identifies one record revision by uuid and revision_id and serves as the element type of the
 * record list events.
 */
using Newtonsoft.Json;

namespace Passwarden.App.Helpers
{
    public class RecordEventBase : EventBase
    {
        public RecordEventBase() : base(false) { }

        [JsonProperty("uuid")]
        public string UUID { get; set; }
        [JsonProperty("revision_id")]
        public string RevisionID { get;  set; }
    }

}
