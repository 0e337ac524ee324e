/*
 * Turns an imported PUX reward-program item into a local Note record. GetFields reads the known
 * section fields into string properties, choosing the value entry by field kind and rewriting the
 * member-since month-year. Convert then creates the record, sets its title and writes each
 * non-empty property as a line labelled with its raw property name. Any exception in Convert is
 * caught and null is returned.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using RpcClientExtended.DataObjects;

using System;

namespace Passwarden.App.Models.Import.OnePasswordPUX
{
    class OnePasswordPUXRewardProgram107 : ImportBase
    {
        /// <summary>
        /// Source item parsed from the export. Its overview title names the record, and its details
        /// supply the sections and plain notes.
        /// </summary>
        public OnePassVaultItems VaultItem { get; set; }

        #region Sections

        /// <summary>
        /// notes (plain text) Plain Text Notes
        /// </summary>

        [JsonProperty(PropertyName = "notesPlain")]
        public string notesPlain { get; set; }

        /// <summary>
        /// Company Name
        /// </summary>
        [JsonProperty(PropertyName = "company_name")]
        public string company_name { get; set; }

        /// <summary>
        /// Member Name
        /// </summary>
        [JsonProperty(PropertyName = "member_name")]
        public string member_name { get; set; }

        /// <summary>
        /// Membership Number
        /// </summary>
        [JsonProperty(PropertyName = "membership_no")]
        public string membership_no { get; set; }

        /// <summary>
        /// Pin
        /// </summary>
        [JsonProperty(PropertyName = "pin")]
        public string pin { get; set; }

        /// <summary>
        /// Additional Number
        /// </summary>
        [JsonProperty(PropertyName = "additional_no")]
        public string additional_no { get; set; }

        /// <summary>
        /// member_since
        /// </summary>
        [JsonProperty(PropertyName = "member_since")]
        public string member_since { get; set; }

        /// <summary>
        /// Customer Service Phone
        /// </summary>
        [JsonProperty(PropertyName = "customer_service_phone")]
        public string customer_service_phone { get; set; }

        /// <summary>
        /// Reservation
        /// </summary>
        [JsonProperty(PropertyName = "reservations_phone")]
        public string reservations_phone { get; set; }

        /// <summary>
        /// Website
        /// </summary>
        [JsonProperty(PropertyName = "website")]
        public string website { get; set; }
        #endregion

        /// <summary>
        /// Returns the filled Note record, or null if reading, creating or writing throws.
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            try
            {
                // Must come before the notes text is built, because that text reads only the
                // properties filled here.
                GetFields();
                // The reward program is stored as a Note; the created record is kept in RecordType
                // and returned.
                RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordType.TypeEnum.Note);
                this.SetTitle(VaultItem?.Overview?.Title);

                // Labels are the property names themselves, such as "membership_no". Empty values
                // contribute null, which concatenates as nothing, so an item with only pin "1234"
                // set produces "pin : 1234\r\n".
                this.PutValue("notes", ((String.IsNullOrEmpty(notesPlain) ? null : "notes : " + notesPlain + "\r\n") +
                             (String.IsNullOrEmpty(company_name) ? null : "company_name : " + company_name + "\r\n") +
                             (String.IsNullOrEmpty(member_name) ? null : "member_name : " + member_name + "\r\n") +
                             (String.IsNullOrEmpty(membership_no) ? null : "membership_no : " + membership_no + "\r\n") +
                             (String.IsNullOrEmpty(pin) ? null : "pin : " + pin + "\r\n") +
                             (String.IsNullOrEmpty(additional_no) ? null : "additional_no : " + additional_no + "\r\n") +
                             (String.IsNullOrEmpty(member_since) ? null : "member_since : " + member_since + "\r\n") +
                             (String.IsNullOrEmpty(customer_service_phone) ? null : "customer_service_phone : " + customer_service_phone + "\r\n") +
                             (String.IsNullOrEmpty(reservations_phone) ? null : "reservations_phone : " + reservations_phone + "\r\n") +
                             (String.IsNullOrEmpty(website) ? null : "website : " + website + "\r\n")));
                return RecordType;
            }
            catch (Exception e)
            {

            }
            return null;
        }

        /// <summary>
        /// Dispatches on each section field's id and copies the entry that fits the field's kind
        /// into the matching property. Ids not listed are ignored, and a repeated id overwrites the
        /// earlier value.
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
                        case "company_name":
                            company_name = value.Value["string"].ToString();
                            break;
                        case "member_name":
                            member_name = value.Value["string"].ToString();
                            break;
                        case "membership_no":
                            membership_no = value.Value["string"].ToString();
                            break;
                        case "pin":
                            // The pin is held in the "concealed" entry rather than "string".
                            pin = value.Value["concealed"].ToString();
                            break;
                        case "additional_no":
                            additional_no = value.Value["string"].ToString();
                            break;
                        case "member_since":
                            string member = null;
                            try
                            {
                                // yyyyMM text is rewritten as MM.yyyy, so "201905" becomes
                                // "05.2019"; the catch keeps non-matching text unchanged.
                                member = DateTime.ParseExact(value.Value["monthYear"].ToString(), "yyyyMM", System.Globalization.CultureInfo.InvariantCulture).ToString("MM.yyyy");
                            }
                            catch (Exception e)
                            {
                                member = value.Value["monthYear"].ToString();
                            }
                            member_since = member;
                            break;
                        case "customer_service_phone":
                            // Both phone numbers come from the "phone" entry, and the website
                            // comes from "url".
                            customer_service_phone = value.Value["phone"].ToString();
                            break;
                        case "reservations_phone":
                            reservations_phone = value.Value["phone"].ToString();
                            break;
                        case "website":
                            website = value.Value["url"].ToString();
                            break;
                        default:
                            break;
                    }
                }
            }
            // The item's plain notes always replace any section value here; null or empty becomes
            // an empty string, which Convert skips.
            if (String.IsNullOrEmpty(VaultItem?.Details?.NotesPlain))
                notesPlain = "";
            else
                notesPlain = VaultItem?.Details?.NotesPlain;
        }
    }
}
