/*
 * Turns one imported driver licence item into a local driver record. GetFields collects values
 * from the item's section fields by id, then sets notesPlain from the item's own notes. Convert
 * then creates the record in the given vault, sets the title from the overview, and puts the name,
 * address, birth date, gender, country, number, class and expiry into their own record fields.
 * Height, conditions and state are folded, with the notes, into one labelled notes text. Any
 * exception in these steps makes Convert return null.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.OnePasswordPUX
{
    class OnePasswordPUXDriverLicence : ImportBase
    {
        /// <summary>
        /// Source item. Every read uses ?., so a null item still yields a record, with a null title
        /// and no values.
        /// </summary>
        public OnePassVaultItems VaultItem { get; set; }
        [JsonProperty("notesPlain")] public string notesPlain { get; set; }
        [JsonProperty("fullname")] public string fullname { get; set; }
        [JsonProperty("address")] public string address { get; set; }
        [JsonProperty("birthdate")] public string birthdate { get; set; }
        [JsonProperty("gender")] public string gender { get; set; }
        [JsonProperty("height")] public string height { get; set; }
        [JsonProperty("number")] public string number { get; set; }
        /// <summary>
        /// Named Class because class is a C# keyword. The JSON name stays "class".
        /// </summary>
        [JsonProperty("class")] public string Class { get; set; }
        [JsonProperty("conditions")] public string conditions { get; set; }
        [JsonProperty("state")] public string state { get; set; }
        [JsonProperty("country")] public string country { get; set; }
        /// <summary>
        /// Holds the text of the section value under "monthYear", and Convert writes it unchanged
        /// to expiration_date.
        /// </summary>
        [JsonProperty("expiry_date")] public string expiry_date { get; set; }

        public override RecordType Convert(RpcVault vault)
        {
            try
            {
                GetFields();
                RecordType = syncService.CreateNewLocalRecord(vault, RecordType.driver);
                SetTitle(VaultItem?.Overview?.Title);
                // Values go in as read from the sections, with no conversion. For example, the
                // birth date keeps the text of its "date" entry.
                PutValue("full_name", (fullname));
                PutValue("address", address);
                PutValue("date_of_birth", birthdate);
                PutValue("gender", gender);
                PutValue("country", country);
                PutValue("drivers_license_number", number);
                PutValue("license_class", Class);
                PutValue("expiration_date", expiry_date);
                // Only non-empty values add a line. With height "h" and state "s", the notes are
                // "height : h\r\nstate : s\r\n". With none set they are an empty string.
                PutValue("notes",
                    (string.IsNullOrEmpty(notesPlain) ? null : "notesPlain : " + notesPlain + "\r\n") +
                    (string.IsNullOrEmpty(height) ? null : "height : " + height + "\r\n") +
                    (string.IsNullOrEmpty(conditions) ? null : "conditions : " + conditions + "\r\n") +
                    (string.IsNullOrEmpty(state) ? null : "state : " + state + "\r\n")
                    );
                return RecordType;
            }
            catch (Exception e)
            {
            }

            // Reached only after an exception in GetFields or while building the record.
            return null;
        }

        private void GetFields()
        {
            // A missing sections list leaves all section fields empty.
            foreach (var item in VaultItem?.Details?.Sections ?? new SectionsClass[0])
            {
                foreach (var item2 in item.Fields)
                {
                    var json = JsonConvert.DeserializeObject<SectionsBaseFields>(item2.ToString());

                    // Most ids read the "string" entry; birthdate reads "date" and expiry_date
                    // reads "monthYear". Other ids are ignored, and a repeated id keeps its last
                    // value.
                    switch (json.Id)
                    {
                        case "notesPlain":
                            {
                                notesPlain = json.Value["string"].ToString();
                            }
                            break;
                        case "fullname":
                            {
                                fullname = json.Value["string"].ToString();
                            }
                            break;
                        case "address":
                            {
                                address = json.Value["string"].ToString();
                            }
                            break;
                        case "birthdate":
                            {
                                birthdate =json.Value["date"].ToString();
                            }
                            break;
                        case "gender":
                            {
                                gender =json.Value["string"].ToString();
                            }
                            break;
                        case "height":
                            {
                                height =json.Value["string"].ToString();
                            }
                            break;
                        case "number":
                            {
                                number =json.Value["string"].ToString();
                            }
                            break;
                        case "class":
                            {
                                Class =json.Value["string"].ToString();
                            }
                            break;
                        case "conditions":
                            {
                                conditions =json.Value["string"].ToString();
                            }
                            break;
                        case "state":
                            {
                                state =json.Value["string"].ToString();
                            }
                            break;
                        case "country":
                            {
                                country =json.Value["string"].ToString();
                            }
                            break;
                        case "expiry_date":
                            {
                                expiry_date =json.Value["monthYear"].ToString();
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            // After the loop, the item's own notes replace any notesPlain section value. Null or
            // empty notes become "", which Convert then leaves out.
            if (string.IsNullOrEmpty(VaultItem?.Details?.NotesPlain))
            {
                notesPlain = "";
            }
            else
            {
                notesPlain = VaultItem?.Details?.NotesPlain;
            }
        }
    }
}
