/*
 * Turns an imported PUX reward-program item into a local Note record by writing out every section
 * as free text, without mapping known field ids. GetFields appends each section title and then one
 * line per recognised value entry of each of its fields to the String property. It also takes the
 * item's plain notes and URL. Convert then creates the record and puts the plain notes and that
 * accumulated text into notes. There is no try block here, so any exception reaches the caller.
 */
using Newtonsoft.Json;

using RpcClientExtended.DataObjects;

using System;
using Newtonsoft.Json.Linq;

namespace Passwarden.App.Models.Import.OnePasswordPUX
{
    public class OnePasswordPUXRewardProgram003 : ImportBase
    {
        public OnePassVaultItems VaultItem { get; set; }


        #region Sections
        /// <summary>
        /// notes (plain text) Plain Text Notes
        /// </summary>
        [JsonProperty(PropertyName = "notesPlain")]
        public string NotesPlain { get; set; }

        /// <summary>
        /// Accumulates the dump text across GetFields. It starts as null, and each append
        /// concatenates onto it.
        /// </summary>
        [JsonProperty(PropertyName = "string")]
        public string String { get; set; }

        [JsonProperty(PropertyName = "url")]
        public string url { get; set; }
        #endregion

        /// <summary>
        /// Creates and fills a Note record and returns it. VaultItem and its Overview must be
        /// non-null, because the title is read without null checks.
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            GetFields();
            RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordType.TypeEnum.Note);
            this.SetTitle(VaultItem.Overview.Title);
            // Plain notes come first, followed by the accumulated section text. Either part is
            // left out when empty, and both empty gives an empty string.
            this.PutValue("notes", ((String.IsNullOrEmpty(NotesPlain) ? null : "Notes Plain :" + NotesPlain + "\r\n") +
                (String.IsNullOrEmpty(String) ? null : String + "\r\n")));
            return RecordType;
        }

        /// <summary>
        /// Walks each section and each of its fields, appending text to String. A section titled
        /// "Card" holding one field whose value has only "string":"ABC" adds "  Card\r\nABC\r\n".
        /// </summary>
        private void GetFields()
        {
            foreach (var section in VaultItem?.Details?.Sections ?? new SectionsClass[0])
            {
                String = String + "  " + section.Title + "\r\n";
                foreach (var fields in section.Fields)
                {
                    SectionsBaseFields value = Newtonsoft.Json.JsonConvert.DeserializeObject<SectionsBaseFields>(fields.ToString());
                    // Fields with no value lookup, or that deserialize to null, add nothing.
                    if (value?.Value == null)
                        continue;
                    // Each key below is checked independently in a fixed order (url, string,
                    // email, address, date, monthYear, totp, concealed, phone). A field holding
                    // several of these keys adds one entry per key in that order.
                    if (value.Value.ContainsKey("url"))
                    {
                        var varurl = value.Value["url"].ToString();
                        String = String + varurl + "\r\n";
                    }
                    if (value.Value.ContainsKey("string"))
                    {
                        var varstring = value.Value["string"].ToString();
                        String = String + varstring + "\r\n";
                    }

                    if (value.Value.ContainsKey("email"))
                    {
                        // Deserializes the field's email value into the email shape.
                        var email = (value.Value["email"] as JObject)?.ToObject<EmailClass>() ?? new EmailClass { email_address = value.Value["email"]?.ToString() };
                        // The provider line is written even when provider is empty, giving
                        // "Provider : " and a line break. A plain-text email value fills only the
                        // address through the fallback.
                        String = String + "Email address : " + email.email_address + "\r\n";
                        String = String + "Provider : " + email.provider + "\r\n";
                    }
                    if (value.Value.ContainsKey("address"))
                    {
                        // The address object is parsed from its JSON text, and only its non-empty
                        // parts are appended, each as a labelled line.
                        var address = JsonConvert.DeserializeObject<IdentityAddressClass>(value.Value["address"].ToString());
                        String = String + (String.IsNullOrEmpty(address.street) ? null : "street : " + address.street + "\r\n") +
                            (String.IsNullOrEmpty(address.city) ? null : "city : " + address.city + "\r\n") +
                            (String.IsNullOrEmpty(address.country) ? null : "country : " + address.country + "\r\n") +
                            (String.IsNullOrEmpty(address.zip) ? null : "zip : " + address.zip + "\r\n") +
                            (String.IsNullOrEmpty(address.state) ? null : "state : " + address.state + "\r\n");
                    }
                    if (value.Value.ContainsKey("date"))
                    {
                        // Dates are written as month.year only. Non-numeric text makes
                        // double.Parse throw with no catch here.
                        String = String + UITypesSerializer.UnixTimeStampToDateTime(double.Parse(value.Value["date"].ToString())).ToString("MM.yyyy") + "\r\n";
                    }

                    if (value.Value.ContainsKey("monthYear"))
                    {
                        string monthYear = null;
                        try
                        {
                            // "202103" becomes "03.2021". Text that does not match yyyyMM is
                            // appended unchanged by the catch.
                            monthYear = DateTime.ParseExact(value.Value["monthYear"].ToString(), "yyyyMM", System.Globalization.CultureInfo.InvariantCulture).ToString("MM.yyyy");
                        }
                        catch (Exception e)
                        {
                            monthYear = value.Value["monthYear"].ToString();
                        }
                        String = String + monthYear + "\r\n";
                    }

                    if (value.Value.ContainsKey("totp"))
                    {
                        var varstring = value.Value["totp"].ToString();
                        String = String + varstring + "\r\n";
                    }

                    if (value.Value.ContainsKey("concealed"))
                    {
                        var varstring = value.Value["concealed"].ToString();
                        String = String + varstring + "\r\n";
                    }

                    if (value.Value.ContainsKey("phone"))
                    {
                        var varstring = value.Value["phone"].ToString();
                        String = String + varstring + "\r\n";
                    }
                }
            }
            // Takes the plain notes as they are, so null simply drops that part from Convert's
            // notes. Details and Overview must both be non-null here.
            NotesPlain = VaultItem.Details.NotesPlain;
            url = VaultItem.Overview.Url;
        }
    }
}
