/*
 * Turns a parsed import archive into new local vault records. OnePasswordModel holds the Records
 * array. Each OnePasswordRecord keeps a type-name string, a title and the raw secureContents
 * token. Converting a record matches the type name to a per-type model, which is re-deserialized
 * from that token; its Convert creates a record in the given vault through the inherited
 * syncService and fills it with PutValue slots and PutNotes label/value lines. The outer record
 * then copies back the created record and the IsFieldLengthExceeded flag and sets the trimmed
 * title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.OnePassword
{
    /// <summary>
    /// Holds the secureContents of an ISP entry; with no typed record layout, every field becomes a
    /// labelled line in a secure note.
    /// </summary>
    internal class OnePasswordISPTypeName : ImportBase
    {
        /// <summary>
        /// The JsonProperty names are the keys read from the secureContents object, and a key
        /// missing from it leaves the property null.
        /// </summary>
        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }

        [JsonProperty("userid")]
        public string UserId { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("pin")]
        public string Pin { get; set; }

        [JsonProperty("dialup_number")]
        public string DialupNumber { get; set; }

        [JsonProperty("website")]
        public string Website { get; set; }

        [JsonProperty("phone_local")]
        public string PhoneLocal { get; set; }

        [JsonProperty("phone_tollfree")]
        public string PhoneTollfree { get; set; }

        /// <summary>
        /// The new record is stored in the inherited RecordType before PutNotes runs, so the notes
        /// go onto that record, and the same object is returned.
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            RecordType = syncService.CreateNewLocalRecord(vault, RecordType.secureNote);

            // Each tuple is a label and its value; the order here is the order the lines are
            // passed, with the free-text notes last.
            PutNotes(("User Id", UserId), ("Password", Password), ("Pin", Pin), ("Dialup number", DialupNumber),
                ("Website", Website), ("Phone local", PhoneLocal), ("Phone toll free", PhoneTollfree), ("Notes", NotesPlain));

            return RecordType;
        }
    }

    /// <summary>
    /// Holds an iTunes entry, which is also stored as a secure note whose notes hold the account
    /// name, password, security question and answer.
    /// </summary>
    public class OnePasswordiTunesTypeName : ImportBase
    {
        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("question")]
        public string Question { get; set; }

        [JsonProperty("answer")]
        public string Answer { get; set; }

        /// <summary>
        /// Creates the secure note first, then passes all fields as labelled notes; nothing goes
        /// into typed field slots.
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            RecordType = syncService.CreateNewLocalRecord(vault, RecordType.secureNote);
            PutNotes(("Username", Username), ("Password", Password), ("Question", Question), ("Answer", Answer),
                ("Notes", NotesPlain));

            return RecordType;
        }
    }

    /// <summary>
    /// Holds a software licence entry; some fields map to typed slots of a licence record, and the
    /// rest fall back to notes.
    /// </summary>
    public class OnePasswordLicenseTypeName : ImportBase
    {
        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }

        [JsonProperty("product_version")]
        public string ProductVersion { get; set; }

        [JsonProperty("reg_code")]
        public string RegCode { get; set; }

        [JsonProperty("reg_name")]
        public string RegName { get; set; }

        [JsonProperty("reg_email")]
        public string RegEmail { get; set; }

        [JsonProperty("company")]
        public string Company { get; set; }

        [JsonProperty("download_link")]
        public string DownloadLink { get; set; }

        [JsonProperty("publisher_name")]
        public string PublisherName { get; set; }

        [JsonProperty("publisher_website")]
        public string PublisherWebsite { get; set; }

        [JsonProperty("retail_price")]
        public string RetailPrice { get; set; }

        [JsonProperty("support_email")]
        public string SupportEmail { get; set; }

        /// <summary>
        /// The order date arrives both split into day, month and year parts and as a single
        /// order_date; Convert builds the purchase date from the three parts.
        /// </summary>
        [JsonProperty("order_date_dd")]
        public string OrderDateDD { get; set; }

        [JsonProperty("order_date_mm")]
        public string OrderDateMM { get; set; }

        [JsonProperty("order_date_yy")]
        public string OrderDateYY { get; set; }

        [JsonProperty("order_date")]
        public string OrderDate { get; set; }

        [JsonProperty("order_number")]
        public string OrderNumber { get; set; }

        [JsonProperty("order_total")]
        public string OrderTotal { get; set; }

        /// <summary>
        /// Creates the record with the SoftwareLicence inner type, cast to int for
        /// CreateNewLocalRecord. It then fills named slots and passes the remaining purchase and
        /// support details as notes.
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.SoftwareLicence);

            // The first argument is the slot key in the created licence record; the product name
            // slot is filled from the publisher name field.
            PutValue("product_name", PublisherName);
            PutValue("licensed_to", RegName);
            PutValue("company", Company);
            PutValue("version", ProductVersion);
            PutValue("license_key", RegCode);
            PutValue("url", PublisherWebsite);
            PutValue("registered_email", RegEmail);

            // ComposeDate gets the parts in day, month, year order; the result is passed as text
            // in the notes, not parsed into a date.
            PutNotes(("Purchase date", ComposeDate(OrderDateDD, OrderDateMM, OrderDateYY)),
                ("Support email", SupportEmail), ("Retail price", RetailPrice), ("Order total", OrderTotal),
                ("Order number", OrderNumber), ("Download link", DownloadLink), ("Notes", NotesPlain));

            return RecordType;
        }
    }

    /// <summary>
    /// Holds a membership entry, stored as a secure note with group, contact, member and date
    /// details in the notes.
    /// </summary>
    public class OnePasswordMembershipTypeName : ImportBase
    {
        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }

        [JsonProperty("org_name")]
        public string OrgName { get; set; }

        [JsonProperty("website")]
        public string Website { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("member_name")]
        public string MemberName { get; set; }

        /// <summary>
        /// Membership dates carry only month and year parts, so ComposeDate gets two arguments here
        /// instead of the three used for full dates.
        /// </summary>
        [JsonProperty("member_since_mm")]
        public string MemberSinceMM { get; set; }

        [JsonProperty("member_since_yy")]
        public string MemberSinceYY { get; set; }

        [JsonProperty("member_since")]
        public string MemberSince { get; set; }

        [JsonProperty("expiry_date_mm")]
        public string ExpiryDateMM { get; set; }

        [JsonProperty("expiry_date_yy")]
        public string ExpiryDateYY { get; set; }

        [JsonProperty("expiry_date")]
        public string ExpiryDate { get; set; }

        [JsonProperty("membership_no")]
        public string MembershipNo { get; set; }

        [JsonProperty("pin")]
        public string Pin { get; set; }

        /// <summary>
        /// Builds a secure note whose notes list the organisation under the label "Group", followed
        /// by the member's details and then the two composed month-and-year dates.
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            RecordType = syncService.CreateNewLocalRecord(vault, RecordType.secureNote);
            PutNotes(("Group", OrgName), ("Website", Website), ("Phone", Phone), ("Member name", MemberName),
                ("Member since", ComposeDate(MemberSinceMM, MemberSinceYY)), ("Expiry date", ComposeDate(ExpiryDateMM, ExpiryDateYY)),
                ("Member ID", MembershipNo), ("Pin", Pin), ("Notes", NotesPlain));

            return RecordType;
        }
    }

    /// <summary>
    /// Root object of the import file. Its "Records" array is the list of entries, each converted
    /// on its own.
    /// </summary>
    public class OnePasswordModel
    {
        [JsonProperty("Records")]
        public OnePasswordRecord[] AllRecords { get; set; }
    }

    /// <summary>
    /// Holds a passport entry; its identity fields and dates map to typed slots of a passport
    /// record.
    /// </summary>
    public class OnePasswordPassportTypeName : ImportBase
    {
        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }

        /// <summary>
        /// The passport's "type" value is written into the passport_type slot as is.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("issuing_country")]
        public string IssuingCountry { get; set; }

        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("fullname")]
        public string Fullname { get; set; }

        [JsonProperty("sex")]
        public string Sex { get; set; }

        [JsonProperty("nationality")]
        public string Nationality { get; set; }

        [JsonProperty("issuing_authority")]
        public string IssuingAuthority { get; set; }

        /// <summary>
        /// Birth, issue and expiry dates each come as separate day, month and year strings plus a
        /// combined string; Convert builds each date from the three parts.
        /// </summary>
        [JsonProperty("birthdate_dd")]
        public string BirthdateDD { get; set; }

        [JsonProperty("birthdate_mm")]
        public string BirthdateMM { get; set; }

        [JsonProperty("birthdate_yy")]
        public string BirthdateYY { get; set; }

        [JsonProperty("birthdate")]
        public string Birthdate { get; set; }

        [JsonProperty("birthplace")]
        public string Birthplace { get; set; }

        [JsonProperty("issue_date_dd")]
        public string IssueDateDD { get; set; }

        [JsonProperty("issue_date_mm")]
        public string IssueDateMM { get; set; }

        [JsonProperty("issue_date_yy")]
        public string IssueDateYY { get; set; }

        [JsonProperty("issue_date")]
        public string IssueDate { get; set; }

        [JsonProperty("expiry_date_dd")]
        public string ExpiryDateDD { get; set; }

        [JsonProperty("expiry_date_mm")]
        public string ExpiryDateMM { get; set; }

        [JsonProperty("expiry_date_yy")]
        public string ExpiryDateYY { get; set; }

        [JsonProperty("expiry_date")]
        public string ExpiryDate { get; set; }

        /// <summary>
        /// Creates a Passport inner-type record, then fills typed slots. Birthplace, issuing
        /// country and free-text notes have no slot and go into the notes.
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.Passport);

            PutValue("passport_type", Type);
            PutValue("passport_number", Number);
            PutValue("full_name", Fullname);
            // The raw sex string is passed through DefineGender before being stored as the gender
            // slot.
            PutValue("gender", DefineGender(Sex));
            PutValue("nationality", Nationality);
            // Each date is composed from its three parts in day, month, year order and then passed
            // through TryParseStringToDate, so the slot gets a parsed date value rather than the
            // raw text.
            PutValue("date_of_birth", TryParseStringToDate(ComposeDate(BirthdateDD, BirthdateMM, BirthdateYY)));
            // The place_of_issue slot is filled from the issuing authority; the issuing country
            // goes to the notes instead.
            PutValue("place_of_issue", IssuingAuthority);
            PutValue("date_of_issue", TryParseStringToDate(ComposeDate(IssueDateDD, IssueDateMM, IssueDateYY)));
            PutValue("expiration_date", TryParseStringToDate(ComposeDate(ExpiryDateDD, ExpiryDateMM, ExpiryDateYY)));

            PutNotes(
                ("Birthplace", Birthplace),
                ("Issuing country", IssuingCountry),
                ("Notes", NotesPlain));

            return RecordType;
        }
    }

    /// <summary>
    /// Holds a standalone password entry with an optional list of URLs, converted into a login
    /// record.
    /// </summary>
    public class OnePasswordPasswordTypeName : ImportBase
    {
        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        /// Each element is a OnePasswordWebFormUrl; Convert uses its ToString form.
        /// </summary>
        [JsonProperty("URLs")]
        public OnePasswordWebFormUrl[] Urls { get; set; }

        /// <summary>
        /// The first URL becomes the login's url slot. All later URLs are joined into a single
        /// notes line, next to the password slot and free-text notes.
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            RecordType = syncService.CreateNewLocalRecord(vault, RecordType.Login);

            // Stays empty when there are no URLs, so the "URLs" notes line then gets an empty
            // string.
            var additionalUrls = new StringBuilder();

            // The null and length checks let First below run only on a non-empty array, so a
            // missing or empty "URLs" key skips URL handling.
            if (Urls != null && Urls.Length != 0)
            {
                var firstUrl = Urls.First().ToString();
                // The last character of the first URL's string form is cut off before it is
                // stored. An empty string sets no url slot at all, which also keeps Remove from
                // getting index -1.
                if (firstUrl.Length > 0) PutValue("url", firstUrl.Remove(firstUrl.Length - 1, 1));
                // The remaining URLs' strings are appended back to back with nothing added between
                // them. Example: with three URLs, the second's and third's strings are
                // concatenated and the first is not included.
                foreach (var url in Urls.Skip(1)) additionalUrls.Append(url.ToString());

                // Only one character is cut, from the end of the whole joined text, not from each
                // appended string; the length check keeps Remove from running on an empty builder.
                if (additionalUrls.Length > 0)
                    additionalUrls.Remove(additionalUrls.Length - 1, 1);
            }

            PutValue("password", Password);

            // The extra URLs and the free-text notes become two labelled notes lines.
            PutNotes(("URLs", additionalUrls.ToString()), ("Notes", NotesPlain));

            return RecordType;
        }
    }

    /// <summary>
    /// One entry of the import file, whose type name selects which per-type model reads its
    /// secureContents. It also inherits ImportBase, so it carries the resulting record and the
    /// length-exceeded flag back to its caller.
    /// </summary>
    public class OnePasswordRecord : ImportBase
    {
        [JsonProperty("typeName")]
        public string TypeName { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Kept as a raw JToken because its shape differs per type name. It is turned back into a
        /// string and deserialized into the matching model.
        /// </summary>
        [JsonProperty("secureContents")]
        public JToken TypeJsonContent { get; set; }

        /// <summary>
        /// Returns the created record with its title set, or null. Null comes back when conversion
        /// throws, and the value left in RecordType comes back when no type name matches.
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            // Any exception is caught below, from deserialization, a per-type Convert or trimming
            // the title. The caller then gets null for this entry instead of the import stopping.
            try
            {
                FillRecordTypeByTypeName(vault);
                // RecordType is tested because an unmatched type name leaves it unassigned by the
                // switch, and then no title is set.
                if (RecordType != null)
                {
                    // The title is trimmed before being set. A null Title throws here and ends in
                    // the catch, so the method returns null.
                    SetTitle(Title.Trim());
                }
                return RecordType;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Selects the per-type model by exact case-sensitive string comparison, as a C# string
        /// switch does. A null or unknown type name matches no case and leaves RecordType and
        /// IsFieldLengthExceeded unchanged.
        /// </summary>
        private void FillRecordTypeByTypeName(RpcVault vault)
        {
            // Each case follows the same three steps: deserialize secureContents into the model,
            // call its Convert with the same vault, and copy its IsFieldLengthExceeded flag. The
            // copy is needed because the flag is set on the inner model, not on this record.
            switch (TypeName)
            {
                case "wallet.government.Passport":
                    {
                        // Round-trips the token through its JSON text into the typed model; a null
                        // TypeJsonContent throws here and is caught in Convert.
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordPassportTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                // The local variable keeps the name passport in every case, whatever model type it
                // holds.
                case "wallet.computer.Router":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordRouterTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                case "wallet.onlineservices.InstantMessenger":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordInstantMessengerTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                case "wallet.onlineservices.iTunes":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordiTunesTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                case "wallet.onlineservices.ISP":
                    {
                        var passport = JsonConvert.DeserializeObject<OnePasswordISPTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                case "securenotes.SecureNote":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordSecureNoteTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                case "wallet.onlineservices.AmazonS3":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordAmazonS3TypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                case "wallet.membership.RewardProgram":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordRewardProgramTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                case "wallet.computer.UnixServer":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordUnixServerTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                case "wallet.government.HuntingLicense":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordHuntingLicenseTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                // The ".v2" suffix is part of the matched string, so only entries with exactly
                // this type name use the Emailv2 model.
                case "wallet.onlineservices.Email.v2":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordEmailv2TypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                case "wallet.computer.Database":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordDatabaseTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                case "wallet.computer.License":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordLicenseTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                case "wallet.onlineservices.FTP":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordFTPTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                case "wallet.onlineservices.GenericAccount":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordGenericAccountTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                case "wallet.government.SsnUS":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordSsnUSTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                case "wallet.financial.CreditCard":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordCreditCardTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                case "wallet.onlineservices.DotMac":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordDotMacTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                case "identities.Identity":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordIdentityTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                case "wallet.financial.BankAccountUS":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordBankAccountUSTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                case "wallet.government.DriversLicense":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordDriverLicenseTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                case "wallet.membership.Membership":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordMembershipTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                case "webforms.WebForm":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordWebFormTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
                // Standalone password entries are handled like the others. Their URLs are then
                // processed by OnePasswordPasswordTypeName.Convert.
                case "passwords.Password":
                    {
                        var passport =
                            JsonConvert.DeserializeObject<OnePasswordPasswordTypeName>(TypeJsonContent.ToString());
                        RecordType = passport.Convert(vault);
                        IsFieldLengthExceeded = passport.IsFieldLengthExceeded;
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Holds a generic account entry, converted into a login record with typed slots only.
    /// </summary>
    public class OnePasswordGenericAccountTypeName : ImportBase
    {
        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        /// Unlike the secure-note types, the free-text notes go into the record's "notes" slot via
        /// PutValue rather than through PutNotes.
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            RecordType = syncService.CreateNewLocalRecord(vault, RecordType.Login);

            PutValue("username", Username);
            PutValue("password", Password);
            PutValue("notes", NotesPlain);

            return RecordType;
        }
    }

    /// <summary>
    /// Holds a reward programme entry, stored as a secure note with company, member and contact
    /// details in the notes.
    /// </summary>
    public class OnePasswordRewardProgramTypeName : ImportBase
    {
        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }

        [JsonProperty("customer_service_phone")]
        public string CustomerServicePhone { get; set; }

        [JsonProperty("company_name")]
        public string CompanyName { get; set; }

        [JsonProperty("member_name")]
        public string MemberName { get; set; }

        [JsonProperty("membership_no")]
        public string MembershipNo { get; set; }

        [JsonProperty("reservations_phone")]
        public string ReservationsPhone { get; set; }

        [JsonProperty("pin")]
        public string Pin { get; set; }

        /// <summary>
        /// Only month and year parts of the membership start are read, so the date is composed from
        /// two parts.
        /// </summary>
        [JsonProperty("member_since_mm")]
        public string MemberSinceMM { get; set; }

        [JsonProperty("member_since_yy")]
        public string MemberSinceYY { get; set; }

        [JsonProperty("website")]
        public string Website { get; set; }

        [JsonProperty("additional_no")]
        public string AdditionalNo { get; set; }

        /// <summary>
        /// Creates a secure note and passes every field as a labelled notes line, with the composed
        /// member-since date placed after the additional number.
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            RecordType = syncService.CreateNewLocalRecord(vault, RecordType.secureNote);

            // The member ID label is filled from membership_no, and the website and free-text
            // notes come last.
            PutNotes(("Company name", CompanyName), ("Pin", Pin), ("Member name", MemberName),
                ("Member ID", MembershipNo), ("Additional No", AdditionalNo),
                ("Member since", ComposeDate(MemberSinceMM, MemberSinceYY)),
                ("Customer service phone", CustomerServicePhone), ("Reservations phone", ReservationsPhone),
                ("Website", Website), ("Notes", NotesPlain));

            return RecordType;
        }
    }
}
