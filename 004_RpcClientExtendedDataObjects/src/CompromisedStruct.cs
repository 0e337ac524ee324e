/*
 * Carries one name mapped to the JSON key "name"; with opt-in serialization only that property is
 * read or written, and setting it notifies bound views.
 */
using GalaSoft.MvvmLight;
using Newtonsoft.Json;

namespace RpcClientExtended.DataObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CompromisedStruct : ViewModelBase
    {
        string name;

        [JsonProperty("name")]
        public string Name
        {
            get => name;
            set => Set(ref name, value);
        }




        [JsonIgnore]
        public bool IsInDesignMode { get; }
    }



}
