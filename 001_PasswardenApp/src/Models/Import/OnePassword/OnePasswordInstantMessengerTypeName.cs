/*
 * Converts an instant messenger account into an emailAccount record, reusing its username,
 * password and incoming server keys, with the account type and notes sent to PutNotes.
 */
using RpcClientExtended.DataObjects;
using Newtonsoft.Json;
namespace Passwarden.App.Models.Import.OnePassword
{
    public class OnePasswordInstantMessengerTypeName : ImportBase
    {
        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }
        [JsonProperty("account_type")]
        public string AccountType { get; set; }
        [JsonProperty("username")]
        public string Username { get; set; }
        /// <summary>
        /// Unlike the other keys here, "Password" and "Server" are capitalised in their
        /// JsonProperty names.
        /// </summary>
        [JsonProperty("Password")]
        public string Password { get; set; }
        [JsonProperty("Server")]
        public string Server { get; set; }
        [JsonProperty("port")]
        public string Port { get; set; }
        public override RecordType Convert(RpcVault vault)
        {

            RecordType = syncService.CreateNewLocalRecord(vault,RecordType.emailAccount);
            PutValue("username", Username);
            PutValue("password", Password);
            // The messenger server and port are stored in the incoming mail server keys of the
            // emailAccount record.
            PutValue("incoming_mail_server", Server);
            PutValue("incoming_mail_server_port", Port);
            PutNotes(("Account Type", AccountType), ("Notes", NotesPlain) );
            return RecordType;
        }
       

    }
}
