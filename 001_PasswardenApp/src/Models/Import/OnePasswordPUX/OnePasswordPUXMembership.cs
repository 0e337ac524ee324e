/*
 * Turns an imported PUX membership item into a local Note record. GetFields fills the string
 * properties from the item's section fields, choosing the value entry by field kind (text, url,
 * phone, month-year or concealed). Convert then creates the record, titles it from the item
 * overview and writes every non-empty property as a labelled line into its notes. Month-year
 * fields are reformatted while they are read, so Convert only concatenates text. Any exception in
 * Convert makes it return null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using RpcClientExtended.DataObjects;

using System;

namespace Passwarden.App.Models.Import.OnePasswordPUX
{
    class OnePasswordPUXMembership : ImportBase
    {
        /// <summary>
        /// Source item parsed from the export. GetFields reads its detail sections and plain notes,
        /// and Convert reads its overview title; a null anywhere along those paths yields no
        /// sections or a null title.
        /// </summary>
        public OnePassVaultItems VaultItem { get; set; }

        #region Sections

        /// <summary>
        /// notes (plain text) Plain Text Notes
        /// </summary>

        [JsonProperty(PropertyName = "notesPlain")]
        public string notesPlain { get; set; }

        /// <summary>
        /// org_name
        /// </summary>
        [JsonProperty(PropertyName = "org_name")]
        public string org_name { get; set; }

        /// <summary>
        /// website
        /// </summary>
        [JsonProperty(PropertyName = "website")]
        public string website { get; set; }

        /// <summary>
        /// phone
        /// </summary>
        [JsonProperty(PropertyName = "phone")]
        public string phone { get; set; }

        /// <summary>
        /// member_name
        /// </summary>
        [JsonProperty(PropertyName = "member_name")]
        public string member_name { get; set; }


        /// <summary>
        /// member_since
        /// </summary>
        [JsonProperty(PropertyName = "member_since")]
        public string member_since { get; set; }

        /// <summary>
        /// expiry_date
        /// </summary>
        [JsonProperty(PropertyName = "expiry_date")]
        public string expiry_date { get; set; }

        /// <summary>
        /// membership_no
        /// </summary>
        [JsonProperty(PropertyName = "membership_no")]
        public string membership_no { get; set; }

        /// <summary>
        /// pin
        /// </summary>
        [JsonProperty(PropertyName = "pin")]
        public string pin { get; set; }
        #endregion

        /// <summary>
        /// Returns the created record with title and notes set, or null if reading fields, creating
        /// the record or writing values throws.
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            try
            {
                // Fills the properties that the notes text below is built from, so it has to come
                // first.
                GetFields();
                // Membership data has no own record kind here and is stored as a Note.
                RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordType.TypeEnum.Note);
                this.SetTitle(VaultItem?.Overview?.Title);

                // Lines appear in this fixed order, and the website line comes before the
                // organisation name. Empty properties contribute null, which concatenates as
                // nothing, so an item with only phone "555" set yields "phone : 555\r\n".
                this.PutValue("notes", ((String.IsNullOrEmpty(notesPlain) ? null : "notes plain : " + notesPlain + "\r\n") +
                             (String.IsNullOrEmpty(website) ? null : "website : " + website + "\r\n") +
                             (String.IsNullOrEmpty(org_name) ? null : "org name : " + org_name + "\r\n") +
                             (String.IsNullOrEmpty(phone) ? null : "phone : " + phone + "\r\n") +
                             (String.IsNullOrEmpty(member_name) ? null : "member name : " + member_name + "\r\n") +
                             (String.IsNullOrEmpty(member_since) ? null : "member since : " + member_since + "\r\n") +
                             (String.IsNullOrEmpty(expiry_date) ? null : "expiry date : " + expiry_date + "\r\n") +
                             (String.IsNullOrEmpty(membership_no) ? null : "membership no : " + membership_no + "\r\n") +
                             (String.IsNullOrEmpty(pin) ? null : "pin : " + pin + "\r\n")));
                return RecordType;
            }
            catch (Exception e)
            {

            }
            return null;
        }

        /// <summary>
        /// Copies each known section field into its property by id, reading the value entry that
        /// matches the field's kind. Ids outside the switch are skipped, and a repeated id
        /// overwrites the earlier value.
        /// </summary>
        private void GetFields()
        {
            var loginFields = VaultItem?.Details?.LoginFields;

            // A missing details or sections object leaves all section fields empty.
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
                        // Organisation and member names come from the "string" entry, the website
                        // from "url", the phone from "phone" and the pin from "concealed".
                        case "org_name":
                            org_name = value.Value["string"].ToString();
                            break;
                        case "website":
                            website = value.Value["url"].ToString();
                            break;
                        case "phone":
                            phone = value.Value["phone"].ToString();
                            break;
                        case "member_name":
                            member_name = value.Value["string"].ToString();
                            break;
                        case "member_since":
                            string membersince = null;
                            try
                            {
                                // The month-year text is expected as four-digit year then
                                // two-digit month and is rewritten as month.year, so "202103"
                                // becomes "03.2021".
                                membersince = DateTime.ParseExact(value.Value["monthYear"].ToString(), "yyyyMM", System.Globalization.CultureInfo.InvariantCulture).ToString("MM.yyyy");
                            }
                            catch (Exception e)
                            {
                                // Text that does not match yyyyMM is kept as it was rather than
                                // dropped.
                                membersince = value.Value["monthYear"].ToString();
                            }
                            member_since = membersince;
                            break;
                        case "expiry_date":
                            string expirydate = null;
                            try
                            {
                                // Uses the same yyyyMM to MM.yyyy rewrite as member since, keeping
                                // the raw text when parsing fails.
                                expirydate = DateTime.ParseExact(value.Value["monthYear"].ToString(), "yyyyMM", System.Globalization.CultureInfo.InvariantCulture).ToString("MM.yyyy");
                            }
                            catch (Exception e)
                            {

                                expirydate = value.Value["monthYear"].ToString();
                            }
                            expiry_date = expirydate;
                            break;
                        case "membership_no":
                            membership_no = value.Value["string"].ToString();
                            break;
                        case "pin":
                            pin = value.Value["concealed"].ToString();
                            break;
                        default:
                            break;
                    }
                }
            }
            // Plain notes on the item's details always override a section-provided notesPlain. A
            // missing value becomes an empty string, which Convert omits.
            if (String.IsNullOrEmpty(VaultItem?.Details?.NotesPlain))
                notesPlain = "";
            else
                notesPlain = VaultItem?.Details?.NotesPlain;
        }
    }
}
