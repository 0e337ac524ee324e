/*
 * Converts an identity item into an identity record. Name, gender, company, birth date, phone,
 * email and a one-line address are set through PutValue, and the rest goes to notes. Convert first
 * builds Street from the top-level address lines. If Sections is present, it then looks for a
 * structured address object among the section fields and uses it only to fill Street, Country,
 * Region, Zip and State values that are still empty. Those properties are overwritten in place, so
 * the address line and notes built afterwards see the merged values.
 */
using RpcClientExtended.DataObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Text;

namespace Passwarden.App.Models.Import.OnePassword
{
    /// <summary>
    /// Identity item; Street and Region carry no JSON mapping. Street comes from address1/address2,
    /// or else from the first address found in Sections; Region comes only from Sections.
    /// </summary>
    public class OnePasswordIdentityTypeName : ImportBase
    {
        public string Street { get; set; }
        public string Region { get; set; }

        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }
        [JsonProperty("firstname")]
        public string Firstname { get; set; }
        [JsonProperty("initial")]
        public string Initial { get; set; }
        [JsonProperty("lastname")]
        public string Lastname { get; set; }
        [JsonProperty("sex")]
        public string Sex { get; set; }
        [JsonProperty("birthdate_dd")]
        public string BirthdateDD { get; set; }
        [JsonProperty("birthdate_mm")]
        public string BirthdateMM { get; set; }
        [JsonProperty("birthdate_yy")]
        public string BirthdateYY { get; set; }
        [JsonProperty("birthdate")]
        public string Birthdate { get; set; }
        [JsonProperty("occupation")]
        public string Occupation { get; set; }
        [JsonProperty("company")]
        public string Company { get; set; }
        [JsonProperty("department")]
        public string Department { get; set; }
        [JsonProperty("jobtitle")]
        public string Jobtitle { get; set; }
        [JsonProperty("country")]
        public string Country { get; set; }
        [JsonProperty("state")]
        public string State { get; set; }
        [JsonProperty("city")]
        public string City { get; set; }
        [JsonProperty("zip")]
        public string Zip { get; set; }
        [JsonProperty("address1")]
        public string Address1 { get; set; }
        [JsonProperty("address2")]
        public string Address2 { get; set; }
        [JsonProperty("defphone_local")]
        public string DefphoneLocal { get; set; }
        [JsonProperty("defphone")]
        public string Defphone { get; set; }
        [JsonProperty("homephone_local")]
        public string HomephoneLocal { get; set; }
        [JsonProperty("homephone")]
        public string Homephone { get; set; }
        [JsonProperty("cellphone_local")]
        public string CellphoneLocal { get; set; }
        [JsonProperty("cellphone")]
        public string Cellphone { get; set; }
        [JsonProperty("busphone_local")]
        public string BusphoneLocal { get; set; }
        [JsonProperty("busphone")]
        public string Busphone { get; set; }
        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("reminderq")]
        public string Reminderq { get; set; }
        [JsonProperty("remindera")]
        public string Remindera { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("website")]
        public string Website { get; set; }
        [JsonProperty("icq")]
        public string ICQ { get; set; }
        [JsonProperty("skype")]
        public string Skype { get; set; }
        [JsonProperty("aim")]
        public string Aim { get; set; }
        [JsonProperty("yahoo")]
        public string Yahoo { get; set; }
        [JsonProperty("msn")]
        public string MSN { get; set; }
        [JsonProperty("forumsig")]
        public string Forumsig { get; set; }
        [JsonProperty("sections")]
        public OnePasswordSection[] Sections { get; set; }
        public override RecordType Convert(RpcVault vault)
        {

            RecordType = syncService.CreateNewLocalRecord(vault,RecordType.identity);
            PutValue("first_name", Firstname);
            PutValue("last_name", Lastname);
            // Sex goes through DefineGender before it is stored, the same call the driver licence
            // conversion uses.
            PutValue("gender", DefineGender(Sex));
            PutValue("company", Company);
            // The birth date parts are composed in day, month, year order and then passed to
            // TryParseStringToDate, so the record gets the parsed form and not the raw strings.
            PutValue("date_of_birth", TryParseStringToDate(ComposeDate(BirthdateDD,BirthdateMM,BirthdateYY)));
            PutValue("phone_number", Defphone);
            PutValue("email", Email);
            // Non-empty lines are joined with ", ". Example: "1 Main St" and "Apt 2" give "1 Main
            // St, Apt 2", and Address1 alone gives "1 Main St". When both are empty the result is
            // "", which lets the section address take over below.
            Street = string.Join(", ", new[] { Address1, Address2 }.Where(s => !string.IsNullOrEmpty(s)));
            if (Sections != null)
            {
                try
                {
                    // For each section only the first field with a non-null v token is looked at,
                    // and the first such token with HasValues true is kept. A plain string or
                    // number token has no child values, so it is skipped. This means a section
                    // whose first v token is a string is passed over even if a later field holds
                    // the address.
                    var addressInfo = Sections
                   .Select(cur => cur.Fields?.FirstOrDefault(i => i.OnePasswordFieldV != null)?.OnePasswordFieldV)
                   .FirstOrDefault(i => i?.HasValues == true);
                    if (addressInfo != null)
                    {
                        // Street is taken from the section address only when the top-level address
                        // lines are empty.
                        if (string.IsNullOrEmpty(Street))
                        {
                            // Value<string> with a string key returns null for a missing key. On
                            // an array token it throws, and the empty catch keeps any assignments
                            // made before that point.
                            Street = addressInfo.Value<string>("street");
                        }
                        // Country, Zip and State from the section only fill gaps, so top-level
                        // values win. Region has no top-level key and is filled here unless
                        // already set.
                        if (string.IsNullOrEmpty(Country))
                        {
                            Country = addressInfo.Value<string>("country");
                        }
                        if (string.IsNullOrEmpty(Region))
                        {
                            Region = addressInfo.Value<string>("region");
                        }
                        if (string.IsNullOrEmpty(Zip))
                        {
                            Zip = addressInfo.Value<string>("zip");
                        }
                        if (string.IsNullOrEmpty(State))
                        {
                            State = addressInfo.Value<string>("state");
                        }
                    }
                }
                catch
                {
                }

            }
            // The address is Street, City and Zip in that order; Country, State and Region go to
            // the notes instead.
            var builder = new StringBuilder();
            if (!string.IsNullOrEmpty(Street)) builder.Append(Street + ", ");
            if (!string.IsNullOrEmpty(City)) builder.Append(City + ", ");
            if (!string.IsNullOrEmpty(Zip)) builder.Append(Zip);
            var formattedAddress = builder.ToString();
            // Drops the separator left when Zip is empty. Example: Street "1 Main St", City
            // "Springfield" and no Zip give "1 Main St, Springfield, ", which is trimmed to "1
            // Main St, Springfield".
            if (formattedAddress.EndsWith(", ")) formattedAddress = formattedAddress.Remove(formattedAddress.Length - 2, 2);
            PutValue("address", formattedAddress);
            PutNotes(("Username", Username), ("Initial", Initial), ("Occupation", Occupation), ("Department", Department), ("Job", Jobtitle), ("Country", Country), ("State", State), ("Reminder question", Reminderq), ("Reminder answer", Remindera), ("Website", Website), ("ICQ", ICQ), ("Skype", Skype), ("Aim", Aim), ("Yahoo", Yahoo), ("MSN", MSN), ("Forumsig", Forumsig), ("Region", Region), ("Homephone", Homephone), ("Cellphone", Cellphone), ("Bus phone", Busphone), ("Notes", NotesPlain));
            return RecordType;
        }

    }
}
