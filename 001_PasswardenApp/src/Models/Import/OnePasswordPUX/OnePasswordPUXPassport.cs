/*
 * Turns an imported PUX passport item into a local Passport record. GetFields fills string
 * properties from the item's section fields. Convert creates the record, titles it, and stores
 * most properties under dedicated passport keys. Only birthplace, issuing authority and the plain
 * notes go into a combined notes text. Dates are passed on as the raw text read from the item, and
 * any exception in Convert leads to a null result.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using RpcClientExtended.DataObjects;

using System;

namespace Passwarden.App.Models.Import.OnePasswordPUX
{
    class OnePasswordPUXPassport : ImportBase
    {
        /// <summary>
        /// Source item parsed from the export; its overview supplies the title and its details
        /// supply sections and plain notes.
        /// </summary>
        public OnePassVaultItems VaultItem { get; set; }

        #region Sections
        /// <summary>
        /// Notes
        /// </summary>

        [JsonProperty(PropertyName = "notesPlain")]
        public string notesPlain { get; set; }

        /// <summary>
        /// Type
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string type { get; set; }

        /// <summary>
        /// Issuing Country
        /// </summary>
        [JsonProperty(PropertyName = "issuing_country")]
        public string issuing_country { get; set; }

        /// <summary>
        /// Number
        /// </summary>
        [JsonProperty(PropertyName = "number")]
        public string number { get; set; }

        /// <summary>
        /// full_name
        /// </summary>
        [JsonProperty(PropertyName = "fullname")]
        public string fullname { get; set; }

        /// <summary>
        /// Gender
        /// </summary>
        [JsonProperty(PropertyName = "gender")]
        public string gender { get; set; }

        /// <summary>
        /// Nationality
        /// </summary>
        [JsonProperty(PropertyName = "nationality")]
        public string nationality { get; set; }

        /// <summary>
        /// Authority
        /// </summary>
        [JsonProperty(PropertyName = "issuing_authority")]
        public string issuing_authority { get; set; }

        /// <summary>
        /// Date of birth
        /// </summary>
        [JsonProperty(PropertyName = "birthdate")]
        public string birthdate { get; set; }

        /// <summary>
        /// birthplace
        /// </summary>
        [JsonProperty(PropertyName = "birthplace")]
        public string birthplace { get; set; }

        /// <summary>
        /// Date of issue
        /// </summary>
        [JsonProperty(PropertyName = "issue_date")]
        public string issue_date { get; set; }

        /// <summary>
        /// expiry_date
        /// </summary>
        [JsonProperty(PropertyName = "expiry_date")]
        public string expiry_date { get; set; }
        #endregion


        /// <summary>
        /// Returns the Passport record built from this item, or null when any step throws.
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            try
            {
                // Fills the properties used by every PutValue call that follows.
                GetFields();
                // Unlike the other item kinds, passports get their own record type, so the values
                // below have dedicated keys.
                RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordType.TypeEnum.Passport);
                this.SetTitle(VaultItem?.Overview?.Title);

                // Property names map onto different keys: issuing_country goes to place_of_issue,
                // number to passport_number and fullname to full_name. The three date keys receive
                // the raw date text exactly as GetFields read it, with no conversion.
                this.PutValue("passport_type", type);
                this.PutValue("place_of_issue", issuing_country);
                this.PutValue("passport_number", number);
                this.PutValue("full_name", fullname);
                this.PutValue("gender", gender);
                this.PutValue("nationality", nationality);
                this.PutValue("date_of_birth", birthdate);
                this.PutValue("date_of_issue", issue_date);
                this.PutValue("expiration_date", expiry_date);


                // Only the values without a dedicated key land in notes, one labelled
                // CRLF-terminated line each. Empty values add nothing, so an item with none of the
                // three gets an empty string.
                this.PutValue("notes", (
                    (String.IsNullOrEmpty(notesPlain) ? null : "notesPlain : " + notesPlain + "\r\n") +
                    (String.IsNullOrEmpty(birthplace) ? null : "birthplace : " + birthplace + "\r\n") +
                    (String.IsNullOrEmpty(issuing_authority) ? null : "issuing_authority : " + issuing_authority + "\r\n")));
                return RecordType;
            }
            catch (Exception e)
            {

            }
            return null;
        }


        /// <summary>
        /// Copies each section field into the property named by its id, using the "string" entry,
        /// or the "date" entry for birthdate, issue_date and expiry_date. Unknown ids are skipped,
        /// and duplicates keep the last value.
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
                        case "type":
                            type = value.Value["string"].ToString();
                            break;
                        case "issuing_country":
                            issuing_country = value.Value["string"].ToString();
                            break;
                        case "number":
                            number = value.Value["string"].ToString();
                            break;
                        case "fullname":
                            fullname = value.Value["string"].ToString();
                            break;
                        case "gender":
                            gender = value.Value["string"].ToString();
                            break;
                        case "nationality":
                            nationality = value.Value["string"].ToString();
                            break;
                        case "issuing_authority":
                            issuing_authority = value.Value["string"].ToString();
                            break;
                        case "birthdate":
                            // Dates are kept as the raw "date" text, and Convert passes that text
                            // straight on.
                            birthdate = value.Value["date"].ToString();
                            break;
                        case "birthplace":
                            birthplace = value.Value["string"].ToString();
                            break;
                        case "issue_date":
                            issue_date = value.Value["date"].ToString();
                            break;
                        case "expiry_date":
                            expiry_date = value.Value["date"].ToString();
                            break;
                        default:
                            break;
                    }
                }
            }
            // The details' own plain notes always replace a section-read notesPlain; when absent,
            // an empty string keeps the notes line out.
            if (String.IsNullOrEmpty(VaultItem?.Details?.NotesPlain))
                notesPlain = "";
            else
                notesPlain = VaultItem?.Details?.NotesPlain;

        }
    }
}
