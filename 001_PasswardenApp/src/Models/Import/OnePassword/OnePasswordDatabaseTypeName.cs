/*
 * Converts a database item, deserialized by Newtonsoft.Json from snake_case keys, into a
 * secure-note record that Convert fills through a single PutNotes call.
 */
using RpcClientExtended.DataObjects;
using Newtonsoft.Json;
namespace Passwarden.App.Models.Import.OnePassword
{
    public class OnePasswordDatabaseTypeName : ImportBase
    {
        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }
        [JsonProperty("database_type")]
        public string DatabaseType { get; set; }
        /// <summary>
        /// The JSON key is "hostname", but the value is labelled "Server" in the notes.
        /// </summary>
        [JsonProperty("hostname")]
        public string Server { get; set; }
        [JsonProperty("port")]
        public string Port { get; set; }
        [JsonProperty("database")]
        public string Database { get; set; }
        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
        [JsonProperty("sid")]
        public string SID { get; set; }
        [JsonProperty("alias")]
        public string Alias { get; set; }
        [JsonProperty("options")]
        public string Options { get; set; }
        public override RecordType Convert(RpcVault vault)
        {

            RecordType = syncService.CreateNewLocalRecord(vault,RecordType.secureNote);
            // Labels and values are passed as (label, value) tuples in display order, and the
            // free-text notes go last.
            PutNotes(("Database Type", DatabaseType), ("Server", Server), ("Port", Port), ("Database", Database), ("Username", Username), ("Password", Password), ("SID", SID), ("Alias", Alias), ("Options", Options), ("Notes", NotesPlain));
            return RecordType; 
           

        }


    }
}
