/*
 * Turns one imported login item into a local login record. GetFields reads the username, password
 * and account-key login fields and takes the notes and URL from the item. Convert creates the
 * record in the given vault, sets the title and writes these values, putting the account key and
 * the notes together in the notes text. Nothing catches exceptions, so a missing part of the item
 * or a failed parse makes Convert throw.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.OnePasswordPUX
{
    public class OnePasswordPUXLogin : ImportBase
    {
        public OnePassVaultItems VaultItem { get; set; }
        [JsonProperty("username")] public string Username { get; set; }
        [JsonProperty("password")] public string Password { get; set; }
        [JsonProperty("account-key")] public string AccountKey { get; set; }
        [JsonProperty("notesPlain")] public string NotesPlain { get; set; }
        [JsonProperty("url")] public string URL { get; set; }

        public override RecordType Convert(RpcVault vault)
        {          
            GetFields();
            RecordType = syncService.CreateNewLocalRecord(vault, RecordType.Login);
            SetTitle(VaultItem.Overview.Title);
            PutValue("username", Username);
            PutValue("password", Password);
            PutValue("url", URL);
            // With only notes "N" set, this gives "Notes Plain :N\r\n". With neither value set, it
            // is an empty string.
            PutValue("notes", (string.IsNullOrEmpty(AccountKey) ? null : "Account-key : " + AccountKey + "\r\n") + (string.IsNullOrEmpty(NotesPlain) ? null : "Notes Plain :" + NotesPlain + "\r\n"));
            return RecordType;
        }

        private void GetFields()
        {           
            var loginFields = VaultItem.Details.LoginFields;

            foreach (var item in loginFields)
            {
                var json = JsonConvert.DeserializeObject<DetailsBaseLoginFields>(item.ToString());

                // Fields of other names are ignored.
                switch (json.Name)
                {
                    case "username":
                        {
                            Username = json.Value;
                        }
                        break;
                    case "password":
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
            // These are taken from the item after the loop, so they do not depend on the login
            // fields.
            NotesPlain = VaultItem.Details.NotesPlain;
            URL = VaultItem.Overview.Url;
        }
    }
}
