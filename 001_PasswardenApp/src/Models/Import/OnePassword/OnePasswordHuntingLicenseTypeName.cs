/*
 * Converts a hunting licence item into a secure-note record. Convert joins the split day, month
 * and year keys of its two dates through ComposeDate and writes everything as labelled notes.
 */
using RpcClientExtended.DataObjects;
using Newtonsoft.Json;
namespace Passwarden.App.Models.Import.OnePassword
{
    public class OnePasswordHuntingLicenseTypeName : ImportBase
    {
        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// Both dates arrive as separate _dd, _mm and _yy keys, which Convert hands to ComposeDate
        /// in day, month, year order.
        /// </summary>
        [JsonProperty("valid_from_dd")]
        public string ValidFromDD { get; set; }
        [JsonProperty("valid_from_mm")]
        public string ValidFromMM { get; set; }
        [JsonProperty("valid_from_yy")]
        public string ValidFromYY { get; set; }
        [JsonProperty("valid_from")]
        public string ValidFrom { get; set; }
        [JsonProperty("expires_dd")]
        public string ExpiresDD { get; set; }
        [JsonProperty("expires_mm")]
        public string ExpiresMM { get; set; }
        [JsonProperty("expires_yy")]
        public string ExpiresYY { get; set; }
        [JsonProperty("expires")]
        public string Expires { get; set; }
        /// <summary>
        /// The JSON key "game" becomes ApprovedWildlife and "quota" becomes MaximumQuota, matching
        /// the labels used in the notes.
        /// </summary>
        [JsonProperty("game")]
        public string ApprovedWildlife { get; set; }
        [JsonProperty("quota")]
        public string MaximumQuota { get; set; }
        [JsonProperty("state")]
        public string State { get; set; }
        [JsonProperty("country")]
        public string Country { get; set; }
        public override RecordType Convert(RpcVault vault)
        {

            RecordType = syncService.CreateNewLocalRecord(vault,RecordType.secureNote);
            // The composed dates are stored as labelled text without going through
            // TryParseStringToDate, unlike the identity and driver licence conversions.
            PutNotes(("Name", Name), ("Valid from", ComposeDate(ValidFromDD,ValidFromMM,ValidFromYY)), ("Expires",ComposeDate(ExpiresDD,ExpiresMM,ExpiresYY)), ("Approved wildlife", ApprovedWildlife), ("Maximum quota", MaximumQuota), ("State", State), ("Country", Country), ("Notes", NotesPlain));
            return RecordType;
        }

    }
}
