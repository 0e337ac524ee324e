/*
 * Turns one imported identity item into a local identity record. GetFields copies each section
 * field into the property that matches its id, keeping the address as raw text, then takes
 * notesPlain and website from the item itself. Convert creates the record in the given vault,
 * turns the birth date into day.month.year text and parses the address into labelled lines. It
 * writes the name, gender, birth date, company, address, default phone and email into their own
 * fields, and joins all remaining values into the notes. Any exception in these steps, including
 * one in GetFields, makes Convert return null.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.OnePasswordPUX
{
    class OnePasswordPUXIdentity : ImportBase
    {
        /// <summary>
        /// Source item. Every read of it uses ?., so a null item leaves all values empty and the
        /// title null.
        /// </summary>
        public OnePassVaultItems VaultItem { get; set; }
        [JsonProperty("notesPlain")] public string notesPlain { get; set; }
        [JsonProperty("firstname")] public string firstname { get; set; }
        [JsonProperty("initial")] public string initial { get; set; }
        [JsonProperty("lastname")] public string lastname { get; set; }
        [JsonProperty("gender")] public string gender { get; set; }
        [JsonProperty("birthdate")] public string birthdate { get; set; }
        [JsonProperty("occupation")] public string occupation { get; set; }
        [JsonProperty("company")] public string company { get; set; }
        [JsonProperty("department")] public string department { get; set; }
        [JsonProperty("jobtitle")] public string jobtitle { get; set; }
        /// <summary>
        /// Raw text of the address field's "address" entry, which Convert parses again. It is null
        /// when the item has no address field.
        /// </summary>
        [JsonProperty("address")] public string address { get; set; }
        /// <summary>
        /// Built in Convert from the parsed address, with one labelled line per non-empty part.
        /// GetFields never fills it.
        /// </summary>
        public string addressString { get; set; }
        /// <summary>
        /// Only the default phone goes to the record's phone number. The home, cell and business
        /// phones go to the notes.
        /// </summary>
        [JsonProperty("defphone")] public string defphone { get; set; }
        [JsonProperty("homephone")] public string homephone { get; set; }
        [JsonProperty("cellphone")] public string cellphone { get; set; }
        [JsonProperty("busphone")] public string busphone { get; set; }
        [JsonProperty("username")] public string username { get; set; }
        [JsonProperty("reminderq")] public string reminderq { get; set; }
        [JsonProperty("remindera")] public string remindera { get; set; }
        /// <summary>
        /// Read from the "string" entry, like most text fields, and stored in the record's email
        /// field.
        /// </summary>
        [JsonProperty("email")] public string email { get; set; }
        /// <summary>
        /// No section case sets this, so it only ever holds what GetFields takes from the overview.
        /// </summary>
        [JsonProperty("website")] public string website { get; set; }
        [JsonProperty("aim")] public string aim { get; set; }
        [JsonProperty("yahoo")] public string yahoo { get; set; }
        [JsonProperty("msn")] public string msn { get; set; }
        [JsonProperty("forumsig")] public string forumsig { get; set; }
        [JsonProperty("oizjmudz3ybppklclwwv7grlvm")] public string oizjmudz3ybppklclwwv7grlvm { get; set; }
        [JsonProperty("jbkwqrxf5xmjk27fwsyuapqg4a")] public string jbkwqrxf5xmjk27fwsyuapqg4a { get; set; }
        [JsonProperty("icq")] public string icq { get; set; }
        [JsonProperty("skype")] public string skype { get; set; }

        /// <summary>
        /// Returns null on any exception, for example an unparsable birth date.
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            try
            {
                GetFields();
                RecordType = syncService.CreateNewLocalRecord(vault, RecordType.identity);
                SetTitle(VaultItem?.Overview?.Title);
                PutValue("first_name", firstname);
                PutValue("last_name", lastname);
                PutValue("gender", gender);
                // The birth date text is parsed as a double using the current culture, passed to
                // UITypesSerializer.UnixTimeStampToDateTime, and formatted as a two-digit day,
                // two-digit month and four-digit year separated by dots.
                if (!string.IsNullOrEmpty(birthdate))
                    birthdate = UITypesSerializer.UnixTimeStampToDateTime(double.Parse(birthdate)).ToString("dd.MM.yyyy");
                PutValue("date_of_birth", birthdate);
                PutValue("company", company);
                // this.address holds the raw JSON of the address field. If the item has no address
                // field, it is null and an empty object is read, so the address stays empty.
                var address = JsonConvert.DeserializeObject<IdentityAddressClass>(this.address ?? "{}");
                // The local variable named address hides the property, which is why the property
                // is read as this.address above. Each present part adds "label : value\r\n" in the
                // order street, city, country, zip, state. With only street "A" and zip "1",
                // addressString is "street : A\r\nzip : 1\r\n". With no parts it is an empty
                // string.
                addressString = 
                (string.IsNullOrEmpty(address.street) ? null : "street : " + address.street + "\r\n") +
                (string.IsNullOrEmpty(address.city) ? null : "city : " + address.city + "\r\n") +
                (string.IsNullOrEmpty(address.country) ? null : "country : " + address.country + "\r\n") +
                (string.IsNullOrEmpty(address.zip) ? null : "zip : " + address.zip + "\r\n") +
                (string.IsNullOrEmpty(address.state) ? null : "state : " + address.state + "\r\n");
                PutValue("address",addressString);
                PutValue("phone_number", defphone);
                PutValue("email", email);
                // email is not part of these notes. website holds the overview
                // URL, because GetFields sets it last.
                PutValue("notes", 
                    (string.IsNullOrEmpty(notesPlain) ? null : notesPlain + "\r\n") +
                    (string.IsNullOrEmpty(initial) ? null : "initial : " + initial + "\r\n") +
                    (string.IsNullOrEmpty(department) ? null : "department : " + department + "\r\n") +
                    (string.IsNullOrEmpty(jobtitle) ? null : "jobtitle : " + jobtitle + "\r\n") +
                    (string.IsNullOrEmpty(occupation) ? null : "occupation : " + occupation + "\r\n") +
                    (string.IsNullOrEmpty(cellphone) ? null : "cellphone : " + cellphone + "\r\n") +
                    (string.IsNullOrEmpty(busphone) ? null : "busphone : " + busphone + "\r\n") +
                    (string.IsNullOrEmpty(username) ? null : "username : " + username + "\r\n") +
                    (string.IsNullOrEmpty(reminderq) ? null : "reminderq : " + reminderq + "\r\n") +
                    (string.IsNullOrEmpty(remindera) ? null : "remindera : " + remindera + "\r\n") +
                    (string.IsNullOrEmpty(website) ? null : "website : " + website + "\r\n") +
                    (string.IsNullOrEmpty(aim) ? null : "aim : " + aim + "\r\n") +
                    (string.IsNullOrEmpty(yahoo) ? null : "yahoo : " + yahoo + "\r\n") +
                    (string.IsNullOrEmpty(msn) ? null : "msn : " + msn + "\r\n") +
                    (string.IsNullOrEmpty(forumsig) ? null : "forumsig : " + forumsig + "\r\n") +
                    (string.IsNullOrEmpty(icq) ? null : "icq : " + icq + "\r\n") +
                    (string.IsNullOrEmpty(homephone) ? null : "homephone : " + homephone + "\r\n") +
                    (string.IsNullOrEmpty(skype) ? null : "skype : " + skype + "\r\n"));
                return RecordType;
            }
            catch (Exception e)
            {
            }

            // Reached only when the catch ran.
            return null;
        }

        private void GetFields()
        {
            // A missing sections list leaves all section fields empty.
            foreach (var item in VaultItem?.Details?.Sections ?? new SectionsClass[0])
            {
                foreach (var item2 in item.Fields)
                {
                    // The text form of each field is parsed as SectionsBaseFields to get its id
                    // and its value object.
                    var json = JsonConvert.DeserializeObject<SectionsBaseFields>(item2.ToString());

                    // The key read from Value follows the field kind: "date" for birthdate,
                    // "address" for address, "phone" for the four phone ids and "string" for the
                    // rest. Unknown ids, including website and notesPlain, are skipped, and a
                    // repeated id keeps its last value.
                    switch (json.Id)
                    {
                        case "firstname":
                            {
                                firstname = json.Value["string"].ToString();
                            }
                            break;
                        case "initial":
                            {
                                initial = json.Value["string"].ToString();
                            }
                            break;
                        case "lastname":
                            {
                                lastname = json.Value["string"].ToString();
                            }
                            break;
                        case "gender":
                            {
                                gender = json.Value["string"].ToString();
                            }
                            break;
                        case "birthdate":
                            {
                                birthdate = json.Value["date"].ToString();
                            }
                            break;
                        case "occupation":
                            {
                                occupation = json.Value["string"].ToString();
                            }
                            break;
                        case "company":
                            {
                                company = json.Value["string"].ToString();
                            }
                            break;
                        case "department":
                            {
                                department = json.Value["string"].ToString();
                            }
                            break;
                        case "jobtitle":
                            {
                                jobtitle = json.Value["string"].ToString();
                            }
                            break;
                        case "address":
                            {
                                // Keeps the text form of the address entry, which Convert parses
                                // as JSON into IdentityAddressClass.
                                address = json.Value["address"].ToString();
                            }
                            break;
                        case "defphone":
                            {
                                defphone = json.Value["phone"].ToString();
                            }
                            break;
                        case "homephone":
                            {
                                homephone = json.Value["phone"].ToString();
                            }
                            break;
                        case "cellphone":
                            {
                                cellphone = json.Value["phone"].ToString();
                            }
                            break;
                        case "busphone":
                            {
                                busphone = json.Value["phone"].ToString();
                            }
                            break;
                        case "username":
                            {
                                username = json.Value["string"].ToString();
                            }
                            break;
                        case "reminderq":
                            {
                                reminderq = json.Value["string"].ToString();
                            }
                            break;
                        case "remindera":
                            {
                                remindera = json.Value["string"].ToString();
                            }
                            break;
                        case "email":
                            {
                                email = json.Value["string"].ToString();
                            }
                            break;
                        case "aim":
                            {
                                aim = json.Value["string"].ToString();
                            }
                            break;
                        case "yahoo":
                            {
                                yahoo = json.Value["string"].ToString();
                            }
                            break;
                        case "msn":
                            {
                                msn = json.Value["string"].ToString();
                            }
                            break;
                        case "forumsig":
                            {
                                forumsig = json.Value["string"].ToString();
                            }
                            break;
                        case "icq":
                            {
                                icq = json.Value["string"].ToString();
                            }
                            break;
                        case "skype":
                            {
                                skype = json.Value["string"].ToString();
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // notesPlain is set here, and Convert writes it to the notes.
            if (string.IsNullOrEmpty(VaultItem?.Details?.NotesPlain))
            {
                notesPlain = "";
            }
            else
            {
                notesPlain = VaultItem?.Details?.NotesPlain;
            }
            // Null when the item or its overview is missing, in which case Convert leaves the
            // website line out of the notes.
            website = VaultItem?.Overview?.Url;
        }
    }
}
