/*
 * Holds guest credentials, serialized with Json.NET under the names guestLogin and guestPassword.
 */
using Newtonsoft.Json;

namespace Passwarden.App.Helpers
{
    public class GuestData
    {
        [JsonProperty("guestLogin")]
        public string GuestLogin { get; set; }

        [JsonProperty("guestPassword")]
        public string GuestPassword { get; set; }
    }
}
