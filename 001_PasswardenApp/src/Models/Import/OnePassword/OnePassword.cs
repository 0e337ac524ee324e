/*
 * Turns parsed JSON items from a password-manager export into local vault records. Newtonsoft.Json
 * fills each item class through its JsonProperty keys. Each Convert override first asks
 * syncService to create a new local record of a fitting type in the given vault and stores it in
 * RecordType. It then writes the mapped values with PutValue under record component names, sends
 * fields that have no component of their own to PutNotes as labelled pairs, and returns
 * RecordType. The web form item takes its username and password from a field array and its URLs
 * through OnePasswordWebFormUrl.ToString.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
// ReSharper disable InconsistentNaming

namespace Passwarden.App.Models.Import.OnePassword
{
    /// <summary>
    /// Wireless router item, converted into a Wifi record: the network name becomes the SSID and
    /// the management login becomes the router fields.
    /// </summary>
    public class OnePasswordRouterTypeName : ImportBase
    {
        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("server")]
        public string Server { get; set; }

        [JsonProperty("airport_id")]
        public string AirportId { get; set; }

        [JsonProperty("network_name")]
        public string NetworkName { get; set; }

        [JsonProperty("wireless_security")]
        public string WirelessSecurity { get; set; }

        [JsonProperty("wireless_password")]
        public string WirelessPassword { get; set; }

        [JsonProperty("disk_password")]
        public string DiskPassword { get; set; }

        public override RpcClientExtended.DataObjects.RecordType Convert(RpcClientExtended.DataObjects.RpcVault vault)
        {
            // RecordType is set before any PutValue or PutNotes call because Convert returns that
            // same record once the writes below are done.
            RecordType = syncService.CreateNewLocalRecord(vault, (int)RpcClientExtended.DataObjects.RecordInnerType.Wifi);

            PutValue("ssid", NetworkName);

            var wirelessSecurityTranslated = string.Empty;

            // The comparison is exact and case-sensitive. For example "wpa2p" becomes
            // "wpa2_personal", while "WPA2P" or any unlisted value leaves the translation empty.
            if (!string.IsNullOrEmpty(WirelessSecurity))
            {
                if (WirelessSecurity == "none")
                    wirelessSecurityTranslated = "no_security";
                else if (WirelessSecurity == "WEP")
                    wirelessSecurityTranslated = "wep";
                else if (WirelessSecurity == "WPA")
                    wirelessSecurityTranslated = "wpa";
                else if (WirelessSecurity == "wpa2e")
                    wirelessSecurityTranslated = "wpa2_enterprise";
                else if (WirelessSecurity == "wpa2p")
                    wirelessSecurityTranslated = "wpa2_personal";
                else if (WirelessSecurity == "wpa3e")
                    wirelessSecurityTranslated = "wpa3_enterprise";
                else if (WirelessSecurity == "wpa3p")
                    wirelessSecurityTranslated = "wpa3_personal";
            }

            // When no translation was found, the raw export value is written as it is, so unknown
            // security types are kept rather than dropped. A null or empty WirelessSecurity passes
            // through unchanged.
            PutValue("wireless_security_type", !string.IsNullOrEmpty(wirelessSecurityTranslated) ? wirelessSecurityTranslated : WirelessSecurity);
            PutValue("router_management_login", Name);
            PutValue("router_management_password", Password);
            PutValue("router_management_url", Server);
            PutValue("wireless_network_password", WirelessPassword);

            // The airport id, the disk password and the item's own notes have no Wifi component,
            // so they go into the notes as labelled pairs.
            PutNotes(("Airport id", AirportId), ("Disk password", DiskPassword), ("Notes", NotesPlain));

            return RecordType;
        }
    }

    /// <summary>
    /// Holds the fields array of a section. Each entry has the same OnePasswordField shape that the
    /// web form item reads.
    /// </summary>
    public class OnePasswordSection
    {
        [JsonProperty("fields")]
        public OnePasswordField[] Fields { get; set; }
    }

    public class OnePasswordSecureNoteTypeName : ImportBase
    {
        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }

        public override RpcClientExtended.DataObjects.RecordType Convert(RpcClientExtended.DataObjects.RpcVault vault)
        {
            // A secure note carries only its text, so the record gets just the notes component.
            RecordType = syncService.CreateNewLocalRecord(vault, RpcClientExtended.DataObjects.RecordType.secureNote);

            PutValue("notes", NotesPlain);
            return RecordType;
        }
    }

    public class OnePasswordSsnUSTypeName : ImportBase
    {
        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("number")]
        public string Number { get; set; }
        public override RpcClientExtended.DataObjects.RecordType Convert(RpcClientExtended.DataObjects.RpcVault vault)
        {
            // The number and the name fill the social security card fields, and the plain notes
            // fill its notes component.
            RecordType = syncService.CreateNewLocalRecord(vault, (int)RpcClientExtended.DataObjects.RecordInnerType.SocialSecurityCard);

            PutValue("social_security_number", Number);
            PutValue("full_name", Name);
            PutValue("notes", NotesPlain);
            return RecordType;
        }
    }

    public class OnePasswordUnixServerTypeName : ImportBase
    {
        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("admin_console_url")]
        public string AdminConsoleUrl { get; set; }

        [JsonProperty("admin_console_username")]
        public string AdminConsoleUsername { get; set; }

        [JsonProperty("admin_console_password")]
        public string AdminConsolePassword { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("website")]
        public string Website { get; set; }

        [JsonProperty("support_contact_url")]
        public string SupportContactUrl { get; set; }

        [JsonProperty("support_contact_phone")]
        public string SupportContactPhone { get; set; }

        public override RpcClientExtended.DataObjects.RecordType Convert(RpcClientExtended.DataObjects.RpcVault vault)
        {
            // No dedicated record type is used for a server item, so all eleven values go into the
            // notes of a secure note, in the order listed below.
            RecordType = syncService.CreateNewLocalRecord(vault, RpcClientExtended.DataObjects.RecordType.secureNote);
            
            PutNotes(
                ("Username", Username),
                ("Password", Password),
                ("URL", Url),
                ("Admin console username", AdminConsoleUsername),
                ("Admin console password", AdminConsolePassword),
                ("Admin console URL", AdminConsoleUrl),
                ("Name", Name),
                ("Website", Website),
                ("Support contact URL", SupportContactUrl),
                ("Support contact phone", SupportContactPhone),
                ("Notes", NotesPlain));
            return RecordType;
        }
    }

    public class OnePasswordWebFormTypeName : ImportBase
    {
        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }

        [JsonProperty("URLs")]
        public OnePasswordWebFormUrl[] Urls { get; set; }

        [JsonProperty("fields")]
        public OnePasswordField[] Fields { get; set; }

        public override RpcClientExtended.DataObjects.RecordType Convert(RpcClientExtended.DataObjects.RpcVault vault)
        {
            RecordType = syncService.CreateNewLocalRecord(vault, RpcClientExtended.DataObjects.RecordType.Login);

            StringBuilder urls = new StringBuilder();
            // The first URL fills the login's url component. Any further URLs are joined into the
            // notes text.
            if (Urls != null && Urls.Length > 0)
            {
                string firstUrl = Urls.First().ToString();
                if (firstUrl.Length > 0)
                {
                    // ToString always ends with "\n", so that last character is cut off here. For
                    // example {Label "", Url "a.com"} gives "a.com\n", which is stored as "a.com".
                    PutValue("url", firstUrl.Remove(firstUrl.Length - 1, 1));
                }
                // Each further URL adds one "\n"-terminated line. The final newline is trimmed
                // below, so [{"Work","b.com"},{"","c.com"}] becomes "Work - b.com\nc.com".
                foreach (OnePasswordWebFormUrl item in Urls.Skip(1))
                {
                    urls.Append(item.ToString());
                }
                if (urls.Length > 0)
                {
                    urls.Remove(urls.Length - 1, 1);
                }
            }
            if (Fields != null && Fields.Length > 0)
            {
                // The code takes the first field whose Name is exactly "username" or "password".
                // If there is no such field, `?.Value` passes null to PutValue.
                PutValue("username", Fields.FirstOrDefault(cur => cur.Name == "username")?.Value);
                PutValue("password", Fields.FirstOrDefault(cur => cur.Name == "password")?.Value);
            }

            PutNotes(
                ("URLs", urls.ToString()),
                ("Notes", NotesPlain));

            return RecordType;
        }
    }

    public class OnePasswordWebFormUrl
    {
        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// Formats one URL as a line: "Label - Url\n" when a label is present, otherwise just
        /// "Url\n". Callers rely on the trailing newline.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(Label))
            {
                return $"{Url}\n";
            }
            else
            {
                return $"{Label} - {Url}\n";
            }
        }
    }
}
