/*
 * Converts an email account item with separate POP and SMTP settings into an emailAccount record.
 * Convert splits the data two ways. The POP side and the provider details fill dedicated record
 * keys through PutValue. The SMTP credentials, security and authentication settings, the phone
 * numbers and the free text go into notes through one PutNotes call. The PutValue calls run after
 * the record is created and assigned to RecordType.
 */
using RpcClientExtended.DataObjects;
using Newtonsoft.Json;
namespace Passwarden.App.Models.Import.OnePassword
{
    public class OnePasswordEmailv2TypeName : ImportBase
    {
        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }
        [JsonProperty("pop_type")]
        public string PopType { get; set; }
        [JsonProperty("pop_username")]
        public string PopUsername { get; set; }
        [JsonProperty("pop_server")]
        public string PopServer { get; set; }
        [JsonProperty("pop_port")]
        public string PopPort { get; set; }
        [JsonProperty("pop_password")]
        public string PopPassword { get; set; }
        [JsonProperty("pop_security")]
        public string PopSecurity { get; set; }
        [JsonProperty("pop_authentication")]
        public string PopAuthentication { get; set; }
        [JsonProperty("smtp_server")]
        public string SmtpServer { get; set; }
        [JsonProperty("smtp_port")]
        public string SmtpPort { get; set; }
        [JsonProperty("smtp_username")]
        public string SmtpUsername { get; set; }
        [JsonProperty("smtp_password")]
        public string SmtpPassword { get; set; }
        [JsonProperty("smtp_security")]
        public string SmtpSecurity { get; set; }
        [JsonProperty("smtp_authentication")]
        public string SmtpAuthentication { get; set; }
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

            RecordType = syncService.CreateNewLocalRecord(vault,RecordType.emailAccount);
            // Only the POP credentials land in the record's username and password keys; the SMTP
            // credentials are kept separately in the notes below.
            PutValue("username",PopUsername);
            PutValue("password", PopPassword);
            PutValue("mail_provider", Provider);
            PutValue("incoming_mail_server",PopServer);
            PutValue("incoming_mail_server_port",PopPort);
            // The provider's website, not a mail server, is what fills the url key.
            PutValue("url",ProviderWebsite);
            PutValue("outgoing_mail_server",SmtpServer);
            PutValue("outgoing_mail_server_port",SmtpPort);
            // Pop type, authentication and security have no record key, so they share the notes
            // with the SMTP settings, ahead of the phone numbers and free text.
            PutNotes(("Smtp username", SmtpUsername), ("Smtp password", SmtpPassword), ("Smtp security", SmtpSecurity), ("Smtp authentication", SmtpAuthentication), ("Pop type", PopType), ("Pop authentication", PopAuthentication),("Pop security", PopSecurity), ("Phone local", PhoneLocal), ("Phone toll free", PhoneTollfree),("Notes", NotesPlain));
            return RecordType;
        }
     

    }
}
