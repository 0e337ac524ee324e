/*
 * Converts a driver licence item into a driver record. Number, class, name, gender, address,
 * country and the two dates fill dedicated keys through PutValue. Height, conditions, state and
 * free text go to notes.
 */
using RpcClientExtended.DataObjects;
using Newtonsoft.Json;
namespace Passwarden.App.Models.Import.OnePassword
{
    public class OnePasswordDriverLicenseTypeName : ImportBase
    {
        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }
        [JsonProperty("fullname")]
        public string Fullname { get; set; }
        [JsonProperty("address")]
        public string Address { get; set; }
        [JsonProperty("birthdate_dd")]
        public string BirthdateDD { get; set; }
        [JsonProperty("birthdate_mm")]
        public string BirthdateMM { get; set; }
        [JsonProperty("birthdate_yy")]
        public string BirthdateYY { get; set; }
        [JsonProperty("birthdate")]
        public string Birthdate { get; set; }
        [JsonProperty("sex")]
        public string Sex { get; set; }
        [JsonProperty("height")]
        public string Height { get; set; }
        [JsonProperty("number")]
        public string Number { get; set; }
        [JsonProperty("class")]
        public string Class { get; set; }
        [JsonProperty("conditions")]
        public string Conditions { get; set; }
        [JsonProperty("state")]
        public string State { get; set; }
        [JsonProperty("country")]
        public string Country { get; set; }
        [JsonProperty("expiry_date_mm")]
        public string ExpiryDateMM { get; set; }
        [JsonProperty("expiry_date_yy")]
        public string ExpiryDateYY { get; set; }
        [JsonProperty("expiry_date")]
        public string ExpiryDate { get; set; }
        public override RecordType Convert(RpcVault vault)
        {

            // The record is created with RecordType.driver and assigned before any PutValue call,
            // and the same object is returned.
            RecordType = syncService.CreateNewLocalRecord(vault,RecordType.driver);
            PutValue("drivers_license_number", Number);
            PutValue("license_class", Class);
            PutValue("full_name", Fullname);
            PutValue("gender", DefineGender(Sex));
            PutValue("address", Address);
            PutValue("country", Country);
            // The birth date is composed from day, month and year parts and then parsed, as in the
            // identity conversion.
            PutValue("date_of_birth", TryParseStringToDate(ComposeDate(BirthdateDD,BirthdateMM,BirthdateYY)));
            // The expiry has only month and year keys, so ComposeDate is called with two arguments
            // here, and that day-less result is what TryParseStringToDate receives.
            PutValue("expiration_date", TryParseStringToDate(ComposeDate(ExpiryDateMM,ExpiryDateYY)));
            // State gets no dedicated key in this record and is kept in the notes with height and
            // conditions.
            PutNotes(("Height", Height), ("Conditions", Conditions), ("State", State),("Notes", NotesPlain));
            return RecordType;


         
        }
      

    }
}
