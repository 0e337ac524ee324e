/*
 * Turns one imported email account item into a local email account record. GetFields walks the
 * item's section fields and copies each value into the property that matches its id, and it also
 * reads the item's plain notes and overview URL into notesPlain and provider_website. Convert
 * creates the record in the given vault and sets the title. It stores the POP user name and
 * password as the record's login, the website as its URL and the provider as the mail provider.
 * Everything else, including the whole SMTP block, the POP server details and the phone numbers,
 * is joined into one labelled notes text. Any exception makes Convert return null.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.OnePasswordPUX
{
    class OnePasswordPUXEmailAcount : ImportBase
    {
        /// <summary>
        /// Source item. Its sections supply the properties, and its overview supplies the title and
        /// the website.
        /// </summary>
        public OnePassVaultItems VaultItem { get; set; }
        [JsonProperty("notesPlain")] public string notesPlain { get; set; }
        [JsonProperty("pop_type")] public string pop_type { get; set; }
        [JsonProperty("pop_username")] public string pop_username { get; set; }
        [JsonProperty("pop_server")] public string pop_server { get; set; }
        [JsonProperty("pop_port")] public string pop_port { get; set; }
        /// <summary>
        /// Filled from the "concealed" entry of the pop_password field and written to the record's
        /// password.
        /// </summary>
        [JsonProperty("pop_password")] public string pop_password { get; set; }
        [JsonProperty("pop_security")] public string pop_security { get; set; }
        [JsonProperty("pop_authentication")] public string pop_authentication { get; set; }
        [JsonProperty("smtp_server")] public string smtp_server { get; set; }
        [JsonProperty("smtp_port")] public string smtp_port { get; set; }
        [JsonProperty("smtp_username")] public string smtp_username { get; set; }
        /// <summary>
        /// Also read from a "concealed" entry, but written only into the notes, as a plain "smtp
        /// password" line.
        /// </summary>
        [JsonProperty("smtp_password")] public string smtp_password { get; set; }
        [JsonProperty("smtp_security")] public string smtp_security { get; set; }
        [JsonProperty("smtp_authentication")] public string smtp_authentication { get; set; }
        [JsonProperty("provider")] public string provider { get; set; }
        /// <summary>
        /// First set from the section field with this id, then replaced by the overview URL in
        /// GetFields, so the overview URL is what Convert stores.
        /// </summary>
        [JsonProperty("provider_website")] public string provider_website { get; set; }
        [JsonProperty("phone_local")] public string phone_local { get; set; }
        [JsonProperty("phone_tollfree")] public string phone_tollfree { get; set; }

        public override RecordType Convert(RpcVault vault)
        {
            try
            {
                GetFields();
                RecordType = syncService.CreateNewLocalRecord(vault, RecordType.emailAccount);
                SetTitle(VaultItem?.Overview?.Title);
                // Only the POP user name and password reach the login fields. The SMTP user name
                // and password are kept in the notes.
                PutValue("username", pop_username);
                PutValue("password", pop_password);
                PutValue("url", provider_website);
                PutValue("mail_provider", provider);
                // Labels differ from the property names, for example "pop server" for pop_server.
                // With only pop_server "p" and smtp_port "25", the notes are "pop server :
                // p\r\nsmtp port : 25\r\n". The provider, website, POP user name and POP password
                // are not repeated here, and an all-empty set gives an empty string.
                PutValue("notes",
                    (string.IsNullOrEmpty(notesPlain) ? null : "notes : " + notesPlain + "\r\n") +
                    (string.IsNullOrEmpty(pop_type) ? null : "pop type : " + pop_type + "\r\n") +
                    (string.IsNullOrEmpty(pop_server) ? null : "pop server : " + pop_server + "\r\n") +
                    (string.IsNullOrEmpty(pop_port) ? null : "pop port : " + pop_port + "\r\n") +
                    (string.IsNullOrEmpty(pop_security) ? null : "pop security : " + pop_security + "\r\n") +
                    (string.IsNullOrEmpty(pop_authentication) ? null : "pop authentication : " + pop_authentication + "\r\n") +
                    (string.IsNullOrEmpty(smtp_server) ? null : "smtp server : " + smtp_server + "\r\n") +
                    (string.IsNullOrEmpty(smtp_port) ? null : "smtp port : " + smtp_port + "\r\n") +
                    (string.IsNullOrEmpty(smtp_username) ? null : "smtp username : " + smtp_username + "\r\n") +
                    (string.IsNullOrEmpty(smtp_password) ? null : "smtp password : " + smtp_password + "\r\n") +
                    (string.IsNullOrEmpty(smtp_security) ? null : "smtp security : " + smtp_security + "\r\n") +
                    (string.IsNullOrEmpty(smtp_authentication) ? null : "smtp authentication : " + smtp_authentication + "\r\n") +
                    (string.IsNullOrEmpty(phone_local) ? null : "phone local : " + phone_local + "\r\n") +
                    (string.IsNullOrEmpty(phone_tollfree) ? null : "phone tollfree : " + phone_tollfree + "\r\n")
                    );
                return RecordType;
            }
            catch (Exception e)
            {
            }

            // Returned only when the catch ran.
            return null;
        }

        private void GetFields()
        {
            // A missing sections list leaves all section fields empty.
            foreach (var item in VaultItem?.Details?.Sections ?? new SectionsClass[0])
            {
                foreach (var item2 in item.Fields)
                {
                    // The text form of each field is parsed as SectionsBaseFields to get its id
                    // and its value object.
                    var json = JsonConvert.DeserializeObject<SectionsBaseFields>(item2.ToString());

                    // The key read from Value follows the field kind: "menu" for pop_type and the
                    // four security and authentication settings, "concealed" for both passwords,
                    // and "string" for the rest. Ids not listed are skipped, and a repeated id
                    // keeps the value of the last field.
                    switch (json.Id)
                    {
                        case "notesPlain":
                            {
                                notesPlain = json.Value["string"].ToString();
                            }
                            break;
                        case "pop_type":
                            {
                                pop_type = json.Value["menu"].ToString();
                            }
                            break;
                        case "pop_username":
                            {
                                pop_username = json.Value["string"].ToString();
                            }
                            break;
                        case "pop_server":
                            {
                                pop_server = json.Value["string"].ToString();
                            }
                            break;
                        case "pop_port":
                            {
                                pop_port = json.Value["string"].ToString();
                            }
                            break;
                        case "pop_password":
                            {
                                pop_password = json.Value["concealed"].ToString();
                            }
                            break;
                        case "pop_security":
                            {
                                pop_security = json.Value["menu"].ToString();
                            }
                            break;
                        case "pop_authentication":
                            {
                                pop_authentication = json.Value["menu"].ToString();
                            }
                            break;
                        case "smtp_server":
                            {
                                smtp_server = json.Value["string"].ToString();
                            }
                            break;
                        case "smtp_port":
                            {
                                smtp_port = json.Value["string"].ToString();
                            }
                            break;
                        case "smtp_username":
                            {
                                smtp_username = json.Value["string"].ToString();
                            }
                            break;
                        case "smtp_password":
                            {
                                smtp_password = json.Value["concealed"].ToString();
                            }
                            break;
                        case "smtp_security":
                            {
                                smtp_security = json.Value["menu"].ToString();
                            }
                            break;
                        case "smtp_authentication":
                            {
                                smtp_authentication = json.Value["menu"].ToString();
                            }
                            break;
                        case "provider":
                            {
                                provider = json.Value["string"].ToString();
                            }
                            break;
                        case "provider_website":
                            {
                                provider_website = json.Value["string"].ToString();
                            }
                            break;
                        case "phone_local":
                            {
                                phone_local = json.Value["string"].ToString();
                            }
                            break;
                        case "phone_tollfree":
                            {
                                phone_tollfree = json.Value["string"].ToString();
                            }
                            break;
                        default:
                            break;
                    }
                }

                // Non-empty item notes replace any notesPlain section value. Otherwise notesPlain
                // becomes "", which Convert leaves out of the notes.
                if (string.IsNullOrEmpty(VaultItem?.Details?.NotesPlain))
                {
                    notesPlain = "";
                }
                else
                {
                    notesPlain = VaultItem?.Details?.NotesPlain;
                }
                // This assignment comes after the switch in each pass, so a provider_website value
                // taken from a section never survives to Convert.
                provider_website = VaultItem?.Overview?.Url;
            }
        }
    }
}
