/*
 * Turns one imported database item into a local database record. Convert first calls GetFields,
 * which walks every field of every section of VaultItem.Details, copies values into the string
 * properties by field id, and then replaces notesPlain with the item's own plain notes. Convert
 * then creates the record in the given vault, sets its title from the item overview and writes all
 * collected values into one notes text, with one labelled line per non-empty value. Any exception
 * during these steps makes Convert return null.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.OnePasswordPUX
{
    class OnePasswordPUXDatabase : ImportBase
    {
        /// <summary>
        /// Source item: GetFields reads its sections and notes, and Convert reads the overview
        /// title. Every read uses ?., so a null item still gives a record, with a null title and
        /// empty notes.
        /// </summary>
        public OnePassVaultItems VaultItem { get; set; }
        /// <summary>
        /// Filled only by GetFields. The JSON names on these attributes match the section field ids
        /// that the switch looks for.
        /// </summary>
        [JsonProperty("notesPlain")] public string notesPlain { get; set; }
        [JsonProperty("database_type")] public string database_type { get; set; }
        [JsonProperty("hostname")] public string hostname { get; set; }
        [JsonProperty("port")] public string port { get; set; }
        [JsonProperty("database")] public string database { get; set; }
        [JsonProperty("username")] public string username { get; set; }
        [JsonProperty("password")] public string password { get; set; }
        [JsonProperty("sid")] public string sid { get; set; }
        [JsonProperty("alias")] public string alias { get; set; }
        [JsonProperty("options")] public string options { get; set; }

        public override RecordType Convert(RpcVault vault)
        {
            try
            {
                // This runs before the record is created, so a failure while reading sections stops
                // the call before any local record exists.
                GetFields();
                RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.Database);
                SetTitle(VaultItem?.Overview?.Title);
                // Each non-empty value becomes "label : value\r\n", and each empty one adds null,
                // which concatenation treats as empty. With only hostname "h" and port "1", the
                // notes are "server : h\r\nport : 1\r\n". With nothing set they are an empty
                // string, not null.
                PutValue("notes",
                    (string.IsNullOrEmpty(notesPlain) ? null : "notesPlain : " + notesPlain + "\r\n") +
                    (string.IsNullOrEmpty(database_type) ? null : "type : " + database_type + "\r\n") +
                    (string.IsNullOrEmpty(hostname) ? null : "server : " + hostname + "\r\n") +
                    (string.IsNullOrEmpty(port) ? null : "port : " + port + "\r\n") +
                    (string.IsNullOrEmpty(database) ? null : "database : " + database + "\r\n") +
                    (string.IsNullOrEmpty(username) ? null : "username : " + username + "\r\n") +
                    (string.IsNullOrEmpty(password) ? null : "password : " + password + "\r\n") +
                    (string.IsNullOrEmpty(sid) ? null : "SID : " + sid + "\r\n") +
                    (string.IsNullOrEmpty(alias) ? null : "alias : " + alias + "\r\n") +
                    (string.IsNullOrEmpty(options) ? null : "connection options : " + options + "\r\n"));

                return RecordType;
            }
            catch (Exception e)
            {
            }

            // Reached only when the catch ran, so the caller gets null for an item that failed at
            // any step.
            return null;
        }

        private void GetFields()
        {
            // A null Sections list skips the loop, so items without sections keep their title
            // and notes.
            foreach (var item in VaultItem?.Details?.Sections ?? new SectionsClass[0])
            {
                foreach (var item2 in item.Fields)
                {
                    // The text form of each field is parsed as SectionsBaseFields to get its id
                    // and its value object.
                    var json = JsonConvert.DeserializeObject<SectionsBaseFields>(item2.ToString());

                    // The id picks the property. The key read from Value follows the field kind:
                    // "menu" for database_type, "concealed" for password and "string" for the
                    // rest. Unknown ids fall to default and are dropped, and a repeated id keeps
                    // the last value.
                    switch (json.Id)
                    {
                        case "notesPlain":
                            {
                                notesPlain = json.Value["string"].ToString();
                            }
                            break;
                        case "database_type":
                            {
                                database_type = json.Value["menu"].ToString();
                            }
                            break;
                        case "hostname":
                            {
                                hostname = json.Value["string"].ToString();
                            }
                            break;
                        case "port":
                            {
                                port = json.Value["string"].ToString();
                            }
                            break;
                        case "database":
                            {
                                database = json.Value["string"].ToString();
                            }
                            break;
                        case "username":
                            {
                                username = json.Value["string"].ToString();
                            }
                            break;
                        case "password":
                            {
                                password = json.Value["concealed"].ToString();
                            }
                            break;
                        case "sid":
                            {
                                sid = json.Value["string"].ToString();
                            }
                            break;
                        case "alias":
                            {
                                alias = json.Value["string"].ToString();
                            }
                            break;
                        case "options":
                            {
                                options = json.Value["string"].ToString();
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            // This runs after the loop, so the item's own NotesPlain replaces any notesPlain
            // section value. When that is null or empty, notesPlain becomes "", which Convert
            // leaves out of the notes.
            if (string.IsNullOrEmpty(VaultItem?.Details?.NotesPlain))
            {
                notesPlain = "";
            }
            else
            {
                notesPlain = VaultItem?.Details?.NotesPlain;
            }
        }
    }
}
