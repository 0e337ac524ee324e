/*
 * Builds a secure-note record for a category "112" item, so every value goes into the notes text
 * rather than into separate record fields. Convert first runs GetFields, which fills the
 * properties from the shared VaultItem's section fields. It then creates the record, sets the
 * title from the overview and writes one "name : value" line per non-empty property. Any exception
 * along the way is caught, and Convert returns null instead of a record.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RpcClientExtended.DataObjects;
using System;
using System.Net.NetworkInformation;
using System.Xml.XPath;

namespace Passwarden.App.Models.Import.OnePasswordPUX
{
    class OnePasswordPUXApiCredential : ImportBase
    {
        public OnePassVaultItems VaultItem { get; set; }
        [JsonProperty("notesPlain")]
        public string notesPlain { get; set; }

        [JsonProperty("username")]
        public string username { get; set; }

        [JsonProperty("credential")]
        public string credential { get; set; }

        [JsonProperty("type")]
        public string type { get; set; }

        [JsonProperty("filename")]
        public string filename { get; set; }

        [JsonProperty("validFrom")]
        public string validFrom { get; set; }

        [JsonProperty("expires")]
        public string expires { get; set; }

        [JsonProperty("hostname")]
        public string hostname { get; set; }

        public override RecordType Convert(RpcVault vault)
        {
            try
            {
                GetFields();
                RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.SecureNote);
                SetTitle(VaultItem?.Overview?.Title);
                // Dates arrive as Unix-second strings from the "date" key. They are rewritten as
                // dd.MM.yyyy, with a two-digit day and month such as "05.03.2021", only for the
                // notes text. An empty value stays null and its line is left out.
                var validFromObj = string.IsNullOrEmpty(validFrom) ? null : UITypesSerializer.UnixTimeStampToDateTime(double.Parse(validFrom)).ToString("dd.MM.yyyy");
                var expiresObj = string.IsNullOrEmpty(expires) ? null : UITypesSerializer.UnixTimeStampToDateTime(double.Parse(expires)).ToString("dd.MM.yyyy");

                // Each part is either null or one CRLF-terminated line. Concatenating nulls gives
                // empty text, so an item with nothing set writes "" rather than null. Lines keep
                // this fixed order whatever order the fields had.
                PutValue("notes", (string.IsNullOrEmpty(notesPlain) ? null : "notesPlain : " + notesPlain + "\r\n") +
                                  (string.IsNullOrEmpty(username) ? null : "username : " + username + "\r\n") +
                                  (string.IsNullOrEmpty(credential) ? null : "credential : " + credential + "\r\n") +
                                  (string.IsNullOrEmpty(type) ? null : "type : " + type + "\r\n") +
                                  (string.IsNullOrEmpty(filename) ? null : "filename : " + filename + "\r\n") +
                                  (string.IsNullOrEmpty(validFrom) ? null : "validFrom : " + validFromObj + "\r\n") +
                                  (string.IsNullOrEmpty(expires) ? null : "expires : " + expiresObj + "\r\n") +
                                  (string.IsNullOrEmpty(hostname) ? null : "hostname : " + hostname + "\r\n"));

                return RecordType;
            }
            catch (Exception e)
            {
            }
            // Reached only after an exception, so the caller gets null for this item.
            return null;
        }

        private void GetFields()
        {
            JObject[] loginFields = VaultItem?.Details?.LoginFields;

            // A missing sections list leaves all section fields empty.
            foreach (SectionsClass item in VaultItem?.Details?.Sections ?? new SectionsClass[0])
            {
                // A section whose fields array is null throws here, and Convert then returns null.
                foreach (JObject field in item.Fields)
                {
                    SectionsBaseFields fieldClass = JsonConvert.DeserializeObject<SectionsBaseFields>(field.ToString());
                    // Each known id reads its value under one kind key. If that key is missing,
                    // the indexer yields null, ToString throws and the item converts to null.
                    // Unknown ids are ignored, and a repeated id keeps the last value.
                    switch (fieldClass.Id)
                    {
                        case "notesPlain":
                            this.notesPlain = fieldClass.Value["string"].ToString();
                            break;

                        case "username":
                            this.username = fieldClass.Value["string"].ToString();
                            break;

                        case "credential":
                            this.credential = fieldClass.Value["concealed"].ToString();
                            break;

                        case "type":
                            this.type = fieldClass.Value["menu"].ToString();
                            break;

                        case "filename":
                            this.filename = fieldClass.Value["string"].ToString();
                            break;

                        case "validFrom":
                            this.validFrom = fieldClass.Value["date"].ToString();
                            break;

                        case "expires":
                            this.expires = fieldClass.Value["date"].ToString();
                            break;

                        case "hostname":
                            this.hostname = fieldClass.Value["string"].ToString();
                            break;
                    }
                }
            }
            // This runs after the loop, so the item-level notes replace any section field with id
            // notesPlain. Empty item notes give "", which the notes builder then omits.
            if (string.IsNullOrEmpty(VaultItem?.Details?.NotesPlain))
            {
                this.notesPlain = "";
            }
            else
            {
                this.notesPlain = VaultItem?.Details?.NotesPlain;
            }
        }
    }
}
