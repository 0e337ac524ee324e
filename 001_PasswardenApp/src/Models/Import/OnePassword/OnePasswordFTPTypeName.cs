/*
 * Converts a file-transfer server item into a secure-note record. The server, path, login,
 * provider details and phone numbers are all written as labelled notes, because Convert sets no
 * dedicated record keys.
 */
using RpcClientExtended.DataObjects;
using Newtonsoft.Json;
using System;

namespace Passwarden.App.Models.Import.OnePassword
{
    public class OnePasswordFTPTypeName : ImportBase
    {
        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }
        [JsonProperty("server")]
        public string Server { get; set; }
        [JsonProperty("path")]
        public string Path { get; set; }
        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
        [JsonProperty("provider")]
        public string Provider { get; set; }
        [JsonProperty("provider_website")]
        public string ProviderWebsite { get; set; }
        [JsonProperty("phone_local")]
        public string PhoneLocal { get; set; }
        [JsonProperty("phone_tollfree")]
        public string PhoneTollfree { get; set; }
        public override RecordType Convert(RpcVault vault)
        {

            RecordType = syncService.CreateNewLocalRecord(vault,RecordType.secureNote);
            // Username and Password end up as note text next to the server. The order here is the
            // order passed to PutNotes, with the free-text notes last.
            PutNotes(("Server", Server), ("Path", Path), ("Username", Username),("Password",Password), ("Provider", Provider), ("Provider website", ProviderWebsite), ("Phone local", PhoneLocal), ("Phone toll free", PhoneTollfree), ("Notes", NotesPlain));
            return RecordType;
        }

    }
}
