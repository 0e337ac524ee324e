/*
 * Turns an imported PUX outdoor-licence item into a local Note record. GetFields copies known
 * section fields into string properties, keeping the two dates as raw numeric text. Convert
 * creates the record, sets its title, converts both dates to day.month.year, and joins all
 * non-empty values into labelled note lines. A failure anywhere in Convert, including a date that
 * is not numeric, is caught and turns into a null result.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using RpcClientExtended.DataObjects;

using System;
using System.Linq;

namespace Passwarden.App.Models.Import.OnePasswordPUX
{
    class OnePasswordPUXOutdoorLicance : ImportBase
    {


        /// <summary>
        /// Source item parsed from the export. Its overview title becomes the record title, and its
        /// details supply the sections and plain notes.
        /// </summary>
        public OnePassVaultItems VaultItem { get; set; }

        #region Sections

        /// <summary>
        /// notes (plain text) Plain Text Notes
        /// </summary>

        [JsonProperty(PropertyName = "notesPlain")]
        public string notesPlain { get; set; }

        /// <summary>
        /// name
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string name { get; set; }

        /// <summary>
        /// valid_from
        /// </summary>
        [JsonProperty(PropertyName = "valid_from")]
        public string valid_from { get; set; }

        /// <summary>
        /// expires
        /// </summary>
        [JsonProperty(PropertyName = "expires")]
        public string expires { get; set; }

        /// <summary>
        /// game
        /// </summary>
        [JsonProperty(PropertyName = "game")]
        public string game { get; set; }

        /// <summary>
        /// quota
        /// </summary>
        [JsonProperty(PropertyName = "quota")]
        public string quota { get; set; }

        /// <summary>
        /// state
        /// </summary>
        [JsonProperty(PropertyName = "state")]
        public string state { get; set; }

        /// <summary>
        /// country
        /// </summary>
        [JsonProperty(PropertyName = "country")]
        public string country { get; set; }
        #endregion

        /// <summary>
        /// Builds a Note record from this item and returns it, or returns null if any step throws.
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            try
            {
                // Has to run first, because every value written below comes from the properties it
                // fills.
                GetFields();
                RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordType.TypeEnum.Note);
                this.SetTitle(VaultItem?.Overview?.Title);

                // Each date is converted only when present. Non-numeric text makes double.Parse
                // throw, which ends in the null return below. A present date such as 1 June 2020
                // is written as 01.06.2020.
                string strvalid_from = String.IsNullOrEmpty(valid_from) ? null : UITypesSerializer.UnixTimeStampToDateTime(double.Parse(valid_from)).ToString("dd.MM.yyyy");
                string strexpires = String.IsNullOrEmpty(expires) ? null : UITypesSerializer.UnixTimeStampToDateTime(double.Parse(expires)).ToString("dd.MM.yyyy");

                // Some labels differ from the property names: name becomes "full name", game
                // "approved wildlife" and quota "maximum quota". The date lines test the converted
                // strings, so a missing date produces no line.
                this.PutValue("notes", ((String.IsNullOrEmpty(notesPlain) ? null : "notes : " + notesPlain + "\r\n") +
                             (String.IsNullOrEmpty(name) ? null : "full name : " + name + "\r\n") +
                             (String.IsNullOrEmpty(strvalid_from) ? null : "valid from : " + strvalid_from + "\r\n") +
                             (String.IsNullOrEmpty(strexpires) ? null : "expires : " + strexpires + "\r\n") +
                             (String.IsNullOrEmpty(game) ? null : "approved wildlife : " + game + "\r\n") +
                             (String.IsNullOrEmpty(quota) ? null : "maximum quota : " + quota + "\r\n") +
                             (String.IsNullOrEmpty(state) ? null : "state : " + state + "\r\n") +
                             (String.IsNullOrEmpty(country) ? null : "country : " + country + "\r\n")));
                return RecordType;
            }
            catch (Exception e)
            {

            }
            return null;
        }

        /// <summary>
        /// Assigns each recognised section field to its property by id, using the "string" entry,
        /// or the "date" entry for valid_from and expires. Other ids are ignored, and later
        /// duplicates overwrite earlier ones.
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
                        case "name":
                            name = value.Value["string"].ToString();
                            break;
                        case "valid_from":
                            // Date values are stored as text here and converted only in Convert.
                            valid_from = value.Value["date"].ToString();
                            break;
                        case "expires":
                            expires = value.Value["date"].ToString();
                            break;
                        case "game":
                            game = value.Value["string"].ToString();
                            break;
                        case "quota":
                            quota = value.Value["string"].ToString();
                            break;
                        case "state":
                            state = value.Value["string"].ToString();
                            break;
                        case "country":
                            country = value.Value["string"].ToString();
                            break;
                        default:
                            break;
                    }
                }
            }
            // The details' plain notes always win over a section value; null or empty is stored as
            // an empty string so no notes line is written.
            if (String.IsNullOrEmpty(VaultItem?.Details?.NotesPlain))
                notesPlain = "";
            else
                notesPlain = VaultItem?.Details?.NotesPlain;
        }
    }
}
