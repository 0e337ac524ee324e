/*
 * Holds a tag whose text alone crosses JSON, under the key "name". Icon color, record and vault
 * identifiers, item count and counter visibility stay local to the client. Tag, ItemsCount and
 * CounterVisibility raise change notifications through Set.
 */
using GalaSoft.MvvmLight;
using Newtonsoft.Json;

namespace RpcClientExtended.DataObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TagsModelRpc : ViewModelBase
    {
        string tag;
        int itemsCount;
        bool counterVisibility;

        [JsonIgnore]
        public bool IsInDesignMode { get; }
        [JsonProperty("name")]
        public string Tag
        {
             get { return tag; }
             set { Set(ref tag, value); }
        }

        /// <summary>
        /// Plain auto-property that raises no change notification, so a bound view does not see
        /// later changes; the same holds for RecordUUId and VaultUUId.
        /// </summary>
        [JsonIgnore]
        public string TagIconColor
        {
            get;
            set;
        }
        [JsonIgnore]
        public string RecordUUId
        {
            get;
            set;
        }
        [JsonIgnore]
        public string VaultUUId
        {
            get;
            set;
        }
        [JsonIgnore]
        public int ItemsCount
        {
             get { return itemsCount; }
             set { Set(ref itemsCount, value); }
        }
        [JsonIgnore]
        public bool CounterVisibility
        {
             get { return counterVisibility; }
             set { Set(ref counterVisibility, value); }
        }
    }
}
