/*
 * Holds one section field: its name, a string value, and the raw "v" token kept as untyped JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace Passwarden.App.Models.Import.OnePassword
{
    public class OnePasswordField
    {
        [JsonProperty("value")]
        public string Value { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("v")]
        public JToken OnePasswordFieldV { get; set; }
    }


}
