/*
 * Event carrying a vault uuid and a list of record references. The hard-deleted and restored
 * events inherit the same JSON shape and differ only by type, since their constructors reach
 * base(false) through this class.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Passwarden.App.Helpers
{
    public class RecordsListSoftDeletedEvent : EventBase
    {
        public RecordsListSoftDeletedEvent() : base(false) { }

        [JsonProperty("records_uuid_list")]
        public RecordEventBase[] Base { get; set; }
        [JsonProperty("vault_uuid")]
        public string VaultUUID { get; set; }

        /// <summary>
        /// Yields null when records_uuid_list was absent or null.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<string> UpdatedUUID => Base?.Select(i => i.UUID);
    }
    public class RecordsListHardDeletedEvent : RecordsListSoftDeletedEvent
    {
        public RecordsListHardDeletedEvent() { }
    }
    public class RecordsListRestoredEvent : RecordsListSoftDeletedEvent
    {
        public RecordsListRestoredEvent() { }
    }

}
