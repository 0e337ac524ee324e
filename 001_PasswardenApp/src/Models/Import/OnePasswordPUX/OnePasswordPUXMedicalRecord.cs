/*
 * Turns an imported PUX medical-record item into a local Note record. Convert first calls
 * GetFields, which walks every section field of VaultItem and copies values into the string
 * properties by field id. It then creates the record, sets its title from the item overview, and
 * folds the non-empty properties into one labelled notes text. The properties are the only state
 * the two methods share, so GetFields has to run before the notes are built. If anything in
 * Convert throws, the exception is caught and null is returned instead of a record.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using RpcClientExtended.DataObjects;

using System;

namespace Passwarden.App.Models.Import.OnePasswordPUX
{
    class OnePasswordPUXMedicalRecord : ImportBase
    {
        /// <summary>
        /// Source item parsed from the export. Convert reads its overview title, and GetFields
        /// reads its detail sections and plain notes. When it or a nested part is null, the
        /// null-conditional reads give a null title and no sections.
        /// </summary>
        public OnePassVaultItems VaultItem { get; set; }

        #region Sections

        /// <summary>
        /// notes (plain text) Plain Text Notes
        /// </summary>

        [JsonProperty(PropertyName = "notesPlain")]
        public string notesPlain { get; set; }

        /// <summary>
        /// Date
        /// </summary>
        [JsonProperty(PropertyName = "date")]
        public string date { get; set; }

        /// <summary>
        /// Location
        /// </summary>
        [JsonProperty(PropertyName = "location")]
        public string location { get; set; }

        /// <summary>
        /// healthcareprofessional
        /// </summary>
        [JsonProperty(PropertyName = "healthcareprofessional")]
        public string healthcareprofessional { get; set; }

        /// <summary>
        /// patient Patient
        /// </summary>
        [JsonProperty(PropertyName = "patient")]
        public string patient { get; set; }

        /// <summary>
        /// reason
        /// </summary>
        [JsonProperty(PropertyName = "reason")]
        public string reason { get; set; }

        /// <summary>
        /// medication Medication
        /// </summary>
        [JsonProperty(PropertyName = "medication")]
        public string medication { get; set; }

        /// <summary>
        /// Dosage
        /// </summary>
        [JsonProperty(PropertyName = "dosage")]
        public string dosage { get; set; }

        /// <summary>
        /// Notes
        /// </summary>
        [JsonProperty(PropertyName = "notes")]
        public string notes { get; set; }
        #endregion

        /// <summary>
        /// Returns the newly created record filled from this item, or null when any step below
        /// throws.
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            try
            {
                // Properties must be filled before the notes text is assembled from them.
                GetFields();
                // Medical data is stored as a Note record, which is kept in RecordType and
                // returned at the end.
                RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordType.TypeEnum.Note);
                this.SetTitle(VaultItem?.Overview?.Title);

                // An empty date gives null here, and the date line is then left out. Otherwise the
                // text must parse as a double; if double.Parse throws, the catch below makes
                // Convert return null. The converted moment is written day.month.year, so 5 March
                // 2021 becomes 05.03.2021.
                string sDate = String.IsNullOrEmpty(date) ? null : UITypesSerializer.UnixTimeStampToDateTime(double.Parse(date)).ToString("dd.MM.yyyy");

                // Each non-empty property adds one "label : value" line ending in CRLF. An empty
                // property adds null, which C# string concatenation treats as empty. With only
                // location "Clinic" and reason "Checkup" set, the text is "location :
                // Clinic\r\nreason : Checkup\r\n"; with nothing set it is an empty string. The
                // notes property uses the label "medication notes".
                this.PutValue("notes", ((String.IsNullOrEmpty(notesPlain) ? null : "notesPlain : " + notesPlain + "\r\n") +
                             (String.IsNullOrEmpty(date) ? null : "date : " + sDate + "\r\n") +
                             (String.IsNullOrEmpty(location) ? null : "location : " + location + "\r\n") +
                             (String.IsNullOrEmpty(healthcareprofessional) ? null : "healthcareprofessional : " + healthcareprofessional + "\r\n") +
                             (String.IsNullOrEmpty(patient) ? null : "patient : " + patient + "\r\n") +
                             (String.IsNullOrEmpty(reason) ? null : "reason : " + reason + "\r\n") +
                             (String.IsNullOrEmpty(medication) ? null : "medication : " + medication + "\r\n") +
                             (String.IsNullOrEmpty(dosage) ? null : "dosage : " + dosage + "\r\n") +
                             (String.IsNullOrEmpty(notes) ? null : "medication notes : " + notes + "\r\n")));
                return RecordType;
            }
            catch (Exception e)
            {

            }
            // Reached only after an exception was caught in the try block.
            return null;
        }

        /// <summary>
        /// Matches each section field's id against the known names and copies the value's "string"
        /// entry, or its "date" entry for the date field, into the matching property. Unknown ids
        /// are ignored. When two fields share an id, the later one wins.
        /// </summary>
        private void GetFields()
        {
            var loginFields = VaultItem?.Details?.LoginFields;

            // A missing details or sections object leaves all section fields empty.
            foreach (var sections in VaultItem?.Details?.Sections ?? new SectionsClass[0])
            {
                foreach (var field in sections.Fields)
                {
                    // The raw field is turned back into JSON text and deserialized, which exposes
                    // its Id and its Value lookup.
                    SectionsBaseFields value = Newtonsoft.Json.JsonConvert.DeserializeObject<SectionsBaseFields>(field.ToString());
                    switch (value.Id)
                    {
                        case "notesPlain":
                            notesPlain = value.Value["string"].ToString();
                            break;
                        case "date":
                            date = value.Value["date"].ToString();
                            break;
                        case "location":
                            location = value.Value["string"].ToString();
                            break;
                        case "healthcareprofessional":
                            healthcareprofessional = value.Value["string"].ToString();
                            break;
                        case "patient":
                            patient = value.Value["string"].ToString();
                            break;
                        case "reason":
                            reason = value.Value["string"].ToString();
                            break;
                        case "medication":
                            medication = value.Value["string"].ToString();
                            break;
                        case "dosage":
                            dosage = value.Value["string"].ToString();
                            break;
                        case "notes":
                            notes = value.Value["string"].ToString();
                            break;
                        default:
                            break;
                    }
                }
            }
            // The item's own plain notes always replace any notesPlain read from a section. A null
            // or empty value becomes an empty string, which Convert then leaves out of the notes.
            if (String.IsNullOrEmpty(VaultItem?.Details?.NotesPlain))
                notesPlain = "";
            else
                notesPlain = VaultItem?.Details?.NotesPlain;
        }
    }
}
