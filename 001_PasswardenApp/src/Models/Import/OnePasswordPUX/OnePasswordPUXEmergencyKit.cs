/*
 * Turns one imported emergency kit item into a local login record. GetFields reads the login
 * fields, mapping email to the user name, master-password to the password and account-key to the
 * account key, then takes the notes and URL from the item. Convert creates the record and writes
 * these values, putting the key and the notes together in the notes text.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.OnePasswordPUX
{
    class OnePasswordPUXEmergencyKit : ImportBase
    {
        public OnePassVaultItems VaultItem { get; set; }
        [JsonProperty("username")] public string Username { get; set; }
        [JsonProperty("password")] public string Password { get; set; }
        [JsonProperty("account-key")] public string AccountKey { get; set; }
        [JsonProperty("notesPlain")] public string NotesPlain { get; set; }
        [JsonProperty("url")] public string URL { get; set; }

        public override RecordType Convert(RpcVault vault)
        {
            // There is no try here, so a null item, details, overview or login field list throws
            // out of Convert instead of returning null.
            GetFields();
            RecordType = syncService.CreateNewLocalRecord(vault, RecordType.Login);
            SetTitle(VaultItem.Overview.Title);
            PutValue("username", Username);
            PutValue("password", Password);
            PutValue("url", URL);
            // With key "K" and notes "N" this gives "Account-key : K\r\nNotes Plain :N\r\n". The
            // notes label has no space after its colon.
            PutValue("notes", (string.IsNullOrEmpty(AccountKey) ? null : "Account-key : " + AccountKey + "\r\n") + (string.IsNullOrEmpty(NotesPlain) ? null : "Notes Plain :" + NotesPlain + "\r\n"));
            return RecordType;
        }

        private void GetFields()
        {           
            var loginFields = VaultItem.Details.LoginFields;

            foreach (var item in loginFields)
            {
                var json = JsonConvert.DeserializeObject<DetailsBaseLoginFields>(item.ToString());
                
                // Names other than these three are ignored, and a repeated name keeps its last
                // value.
                switch (json.Name)
                {
                    case "email":
                        {
                            Username = json.Value;
                        }
                        break;
                    case "master-password":
                        {
                            Password = json.Value;
                        }
                        break;
                    case "account-key":
                        {
                            AccountKey = json.Value;
                        }
                        break;
                    default:
                        break;
                }
            }
            NotesPlain = VaultItem.Details.NotesPlain;
            URL = VaultItem.Overview.Url;
        }
    }
}
