/*
 * Turns an imported PUX server item into a local Note record. GetFields reads the known section
 * fields into string properties, taking password-type values from the "concealed" entry and the
 * rest from "string". Convert creates the record, titles it from the item overview, and writes
 * every non-empty property as a labelled line into notes, in declaration order. Any exception
 * during conversion is caught and null is returned.
 */
using Newtonsoft.Json;

using RpcClientExtended.DataObjects;

using System;
using Newtonsoft.Json.Linq;

namespace Passwarden.App.Models.Import.OnePasswordPUX
{
    class OnePasswordPUXServer : ImportBase
    {

        /// <summary>
        /// Source item parsed from the export. Its overview gives the title, and its details give
        /// the sections and plain notes; null parts lead to no sections and a null title.
        /// </summary>
        public OnePassVaultItems VaultItem { get; set; }

        #region Sections
        /// <summary>
        /// notes (plain text) Plain Text Notes
        /// </summary>

        [JsonProperty(PropertyName = "notesPlain")]
        public string notesPlain { get; set; }

        /// <summary>
        /// URL
        /// </summary>
        [JsonProperty(PropertyName = "url")]
        public string url { get; set; }

        /// <summary>
        /// Username
        /// </summary>
        [JsonProperty(PropertyName = "username")]
        public string username { get; set; }

        /// <summary>
        /// Password
        /// </summary>
        [JsonProperty(PropertyName = "password")]
        public string password { get; set; }

        /// <summary>
        /// Admin console URL
        /// </summary>
        [JsonProperty(PropertyName = "admin_console_url")]
        public string admin_console_url { get; set; }


        /// <summary>
        /// Admin console username
        /// </summary>
        [JsonProperty(PropertyName = "admin_console_username")]
        public string admin_console_username { get; set; }

        /// <summary>
        /// Admin console password
        /// </summary>
        [JsonProperty(PropertyName = "admin_console_password")]
        public string admin_console_password { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string name { get; set; }

        /// <summary>
        /// Website
        /// </summary>
        [JsonProperty(PropertyName = "website")]
        public string website { get; set; }

        /// <summary>
        /// Support contact URL
        /// </summary>
        [JsonProperty(PropertyName = "support_contact_url")]
        public string support_contact_url { get; set; }

        /// <summary>
        /// Support contact phone
        /// </summary>
        [JsonProperty(PropertyName = "support_contact_url")]
        public string support_contact_phone { get; set; }
        #endregion

        /// <summary>
        /// Builds and returns the Note record for this item, or null when any step throws.
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            try
            {
                // Fills the properties the notes text is assembled from, so it has to come first.
                GetFields();
                RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordType.TypeEnum.Note);
                this.SetTitle(VaultItem?.Overview?.Title);

                // Each non-empty property becomes one "name : value" CRLF line, and empty ones add
                // nothing. With only url "host" and username "root" set, the text is "url :
                // host\r\nusername : root\r\n".
                this.PutValue("notes", ((String.IsNullOrEmpty(notesPlain) ? null : "notes : " + notesPlain + "\r\n") +
                             (String.IsNullOrEmpty(url) ? null : "url : " + url + "\r\n") +
                             (String.IsNullOrEmpty(username) ? null : "username : " + username + "\r\n") +
                             (String.IsNullOrEmpty(password) ? null : "password : " + password + "\r\n") +
                             (String.IsNullOrEmpty(admin_console_url) ? null : "admin_console_url : " + admin_console_url + "\r\n") +
                             (String.IsNullOrEmpty(admin_console_username) ? null : "admin_console_username : " + admin_console_username + "\r\n") +
                             (String.IsNullOrEmpty(admin_console_password) ? null : "admin_console_password : " + admin_console_password + "\r\n") +
                             (String.IsNullOrEmpty(name) ? null : "name : " + name + "\r\n") +
                             (String.IsNullOrEmpty(website) ? null : "website : " + website + "\r\n") +
                             (String.IsNullOrEmpty(support_contact_url) ? null : "support_contact_url : " + support_contact_url + "\r\n") +
                             (String.IsNullOrEmpty(support_contact_phone) ? null : "support_contact_phone : " + support_contact_phone + "\r\n")));

                return RecordType;
            }
            catch (Exception e)
            {

            }
            return null;
        }

        /// <summary>
        /// Copies each recognised section field into its property by id. Ids outside the switch are
        /// skipped, and a later field with the same id overwrites the earlier one.
        /// </summary>
        private void GetFields()
        {
            var loginFields = VaultItem?.Details?.LoginFields;

            // A missing sections list leaves all section fields empty.
            foreach (var sections in VaultItem?.Details?.Sections ?? new SectionsClass[0])
            {
                foreach (var field in sections.Fields)
                {
                    SectionsBaseFields value = Newtonsoft.Json.JsonConvert.DeserializeObject<SectionsBaseFields>(field.ToString());
                    switch (value.Id)
                    {
                        case "notesPlain":
                            notesPlain = value.Value["string"].ToString();
                            break;
                        case "url":
                            // The url and website fields are read from the "string" entry, not
                            // from a "url" entry.
                            url = value.Value["string"].ToString();
                            break;
                        case "username":
                            username = value.Value["string"].ToString();
                            break;
                        case "password":
                            // Both password fields are read from the "concealed" entry, and all
                            // other fields from "string".
                            password = value.Value["concealed"].ToString();
                            break;
                        case "admin_console_url":
                            admin_console_url = value.Value["string"].ToString();
                            break;
                        case "admin_console_username":
                            admin_console_username = value.Value["string"].ToString();
                            break;
                        case "admin_console_password":
                            admin_console_password = value.Value["concealed"].ToString();
                            break;
                        case "name":
                            name = value.Value["string"].ToString();
                            break;
                        case "website":
                            website = value.Value["string"].ToString();
                            break;
                        case "support_contact_url":
                            support_contact_url = value.Value["string"].ToString();
                            break;
                        case "support_contact_phone":
                            support_contact_phone = value.Value["string"].ToString();
                            break;
                        default:
                            break;
                    }
                }
            }
            // The item's own plain notes always replace a section-read notesPlain; a missing value
            // becomes an empty string, so no notes line is written.
            if (String.IsNullOrEmpty(VaultItem?.Details?.NotesPlain))
                notesPlain = "";
            else
                notesPlain = VaultItem?.Details?.NotesPlain;

        }
    }
}
