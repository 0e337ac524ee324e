/*
 * Converts one Dashlane AUTHENTIFIANT entry into a local Login record: login, password and domain
 * fill the standard fields, and email, secondary login and note go into captioned notes.
 */
using Newtonsoft.Json;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Dashlane
{
    public class DashlaneAuthentifiantRecord : ImportBase
    {
        [JsonProperty("domain")]
        public string Domain { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("login")]
        public string Login { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("secondaryLogin")]
        public string SecondaryLogin { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, RecordType.Login);

			SetTitle(Title);
			// The Dashlane login, not the email, becomes the username; the email is kept only as a
			// note line.
			PutValue("username", Login);
			PutValue("password", Password);
			PutValue("url", Domain);
			PutNotes(("Email", Email),
					("Secondary login", SecondaryLogin),
					("Note", Note));

			return RecordType;
		}
	}
}
