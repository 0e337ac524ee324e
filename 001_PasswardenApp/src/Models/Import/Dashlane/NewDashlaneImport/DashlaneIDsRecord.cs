/*
 * Turns one row of a Dashlane CSV export of identity documents into a new record in the given
 * vault. Convert picks the record kind from the row's type column, creates it through syncService,
 * and stores it in the inherited RecordType property. It then fills fields and notes through the
 * ImportBase helpers SetTitle, PutValue, PutNotes and TryParseStringToDate. Any exception makes
 * Convert return null instead of a record.
 */
using CsvHelper.Configuration.Attributes;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Dashlane.NewDashlaneImport
{
    /// <summary>
    /// Deseriable class that's formed from csv file that Dashlane exported
    /// </summary>
    public class DashlaneIDsRecord : ImportBase
    {
        #region CSV Properties

        /// <summary>
        /// Matching the 'type' entry from Dashlane's export.
        /// </summary>      
        [Name("type")]
        public string Type { get; set; }

        /// <summary>
        /// Matching the 'number' entry from Dashlane's export.
        /// </summary>      
        [Name("number")]
        public string Number { get; set; }

        /// <summary>
        /// Matching the 'name' entry from Dashlane's export.
        /// </summary>      
        [Name("name")]
        public string Name { get; set; }

        /// <summary>
        /// Matching the 'issue_date' entry from Dashlane's export.
        /// </summary>      
        [Name("issue_date")]
        public string Issue_Date { get; set; }

        /// <summary>
        /// Matching the 'expiration_date' entry from Dashlane's export.
        /// </summary>      
        [Name("expiration_date")]
        public string Expiration_Date { get; set; }

        /// <summary>
        /// Matching the 'place_of_issue' entry from Dashlane's export.
        /// </summary>      
        [Name("place_of_issue")]
        public string Place_Of_Issue { get; set; }

        /// <summary>
        /// Matching the 'state' entry from Dashlane's export.
        /// </summary>      
        [Name("state")]
        public string State { get; set; }

        #endregion CSV Properties

        /// <summary>
        /// Every branch first creates the record, so the later SetTitle and PutValue calls have a
        /// target. The branch's value is then read back from RecordType.
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            // Record creation, date parsing and field writes all run inside this try, so a failure
            // at any step discards the whole row.
            try
            {
                // The match is exact and case-sensitive. A type such as "Card" or any other
                // unlisted value matches no case, creates nothing, and returns whatever RecordType
                // already held.
                switch (Type)
                {
                    case "card":
                        RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.ID_CARD);
                        SetTitle(Name);
                        PutValue("id_card_number", Number);
                        PutValue("full_name", Name);
                        PutValue("date_of_issue", TryParseStringToDate(Issue_Date));
                        PutValue("expiration_date", TryParseStringToDate(Expiration_Date));
                        // Country is added to the notes only when the state column has text, so a
                        // blank column adds no note.
                        if (!string.IsNullOrEmpty(State)) { PutNotes(("Country", State)); }
                        break;
                    case "passport":
                        RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.PASSPORT);
                        SetTitle(Name);
                        PutValue("passport_number", Number);
                        PutValue("full_name", Name);
                        PutValue("date_of_issue", TryParseStringToDate(Issue_Date));
                        PutValue("expiration_date", TryParseStringToDate(Expiration_Date));
                        PutValue("place_of_issue", Place_Of_Issue);
                        if (!string.IsNullOrEmpty(State)) { PutNotes(("Country", State)); }
                        break;
                    case "license":
                        RecordType = syncService.CreateNewLocalRecord(vault, RecordType.driver);
                        SetTitle(Name);
                        PutValue("drivers_license_number", Number);
                        PutValue("full_name", Name);
                        PutValue("date_of_issue", TryParseStringToDate(Issue_Date));
                        PutValue("expiration_date", TryParseStringToDate(Expiration_Date));
                        PutValue("place_of_issue", Place_Of_Issue);
                        if (!string.IsNullOrEmpty(State)) { PutNotes(("Country", State)); }
                        break;
                    // Expiration date, place of issue and state go into the notes with their
                    // labels. State is passed here without the empty check the other branches use.
                    case "social_security":
                        RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.SOCIAL_SECURITY_NUMBER);
                        SetTitle(Name);
                        PutValue("social_security_number", Number);
                        PutValue("full_name", Name);
                        PutValue("date_of_birth", TryParseStringToDate(Issue_Date));
                        PutNotes(("expiration_date",Expiration_Date), ("place_of_issue", Place_Of_Issue), ("Country", State));
                        break;
                    case "tax_number":
                        // This row becomes a secure note with the fixed title "Tax Number". The
                        // Name column is not used, and the number is stored only in the notes.
                        RecordType = syncService.CreateNewLocalRecord(vault, RecordType.secureNote);
                        SetTitle("Tax Number");
                        PutNotes(("tax_number", Number));
                        break;
                }
                return RecordType;
            }
            catch (System.Exception)
            {
                // The caller gets null here, not a half-filled record.
                return null;
            }
        }
    }
}
