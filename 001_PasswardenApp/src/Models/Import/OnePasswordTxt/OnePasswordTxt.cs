/*
 * Imports a line-based plain-text export in which each record is a run of "key=value" lines,
 * including a "notesPlain=" line, and records are separated by a blank line. OnePasswordTxtModel
 * strips carriage returns, splits the text into one ordered token list per record, and wraps each
 * list in an OnePasswordTxtRecord. That record's Convert picks a category class by the value of
 * its third token, runs the class's Convert and returns null if anything throws. Each category
 * class derives from OnePasswordTxtBase. Its PutValue takes a token by export key and removes it
 * from the shared list, so calls must come before PutLastTokensToNotesValue, which writes whatever
 * tokens remain into the record's last component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RpcClientExtended.DataObjects;
using Passwarden.App.Helpers;

namespace Passwarden.App.Models.Import.OnePasswordTxt
{
    public class OnePasswordTxtBankAccount : OnePasswordTxtBase
    {
        public OnePasswordTxtBankAccount(List<KeyValuePair<string, string>> tokens) : base(tokens) { }

        /// <summary>
        /// The first argument of each PutValue call is the record component and the second is the
        /// export key to consume. Missing keys yield "".
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.BankAccount);
            SetTitle("title");
            PutValue("bank_name", "bank name");
            PutValue("swift", "SWIFT");
            PutValue("iban", "IBAN");
            PutValue("pin", "PIN");
            PutLastTokensToNotesValue();
            return RecordType;
        }
    }

    public class OnePasswordTxtCreditCard : OnePasswordTxtBase
    {
        public OnePasswordTxtCreditCard(List<KeyValuePair<string, string>> tokens) : base(tokens) { }

        public override RecordType Convert(RpcVault vault)
        {
            RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.Card);
            SetTitle("title");
            PutValue("cardholder_name", "cardholder name");
            PutValue("card_number", "number");
            PutValue("type", "type");
            PutValue("pin", "PIN");
            // "expiry date" is consumed here, so it is no longer among the leftover tokens and is
            // not date-formatted into the notes.
            PutValue("expiration_date", "expiry date");
            PutValue("phone_number", "phone (intl)");
            PutLastTokensToNotesValue();
            return RecordType;
        }
    }

    public class OnePasswordTxtDriverLicense : OnePasswordTxtBase
    {
        public OnePasswordTxtDriverLicense(List<KeyValuePair<string, string>> tokens) : base(tokens) { }

        public override RecordType Convert(RpcVault vault)
        {
            RecordType = syncService.CreateNewLocalRecord(vault, RecordType.driver);
            SetTitle("title");
            PutValue("drivers_license_number", "number");
            PutValue("license_class", "license class");
            PutValue("full_name", "full name");
            PutValue("gender", "sex");
            PutValue("address", "address");
            PutValue("country", "country");
            PutValue("date_of_birth", "date of birth");
            PutValue("expiration_date", "expiry date");
            PutLastTokensToNotesValue();
            return RecordType;
        }
    }

    public class OnePasswordTxtEmailAccount : OnePasswordTxtBase
    {
        public OnePasswordTxtEmailAccount(List<KeyValuePair<string, string>> tokens) : base(tokens) { }

        public override RecordType Convert(RpcVault vault)
        {
            RecordType = syncService.CreateNewLocalRecord(vault, RecordType.emailAccount);
            SetTitle("title");
            PutValue("username", "username");
            PutValue("password", "password");
            PutValue("incoming_mail_server", "server");
            // Both ports use the key "port number". This first call removes the first such token,
            // so the call for the outgoing port gets the second one, or "" if the record had only
            // one.
            PutValue("incoming_mail_server_port", "port number");
            PutValue("outgoing_mail_server", "SMTP server");
            PutValue("outgoing_mail_server_port", "port number");
            PutLastTokensToNotesValue();
            return RecordType;
        }
    }

    public class OnePasswordTxtIdentity : OnePasswordTxtBase
    {
        public OnePasswordTxtIdentity(List<KeyValuePair<string, string>> tokens) : base(tokens) { }

        public override RecordType Convert(RpcVault vault)
        {
            RecordType = syncService.CreateNewLocalRecord(vault, RecordType.identity);
            SetTitle("title");
            PutValue("first_name", "first name");
            PutValue("last_name", "last name");
            PutValue("gender", "sex");
            PutValue("company", "company");
            PutValue("date_of_birth", "birth date");
            PutValue("phone_number", "default phone");
            PutValue("email", "email");
            PutLastTokensToNotesValue();
            return RecordType;
        }
    }

    public class OnePasswordTxtLogin : OnePasswordTxtBase
    {
        public OnePasswordTxtLogin(List<KeyValuePair<string, string>> tokens) : base(tokens) { }

        public override RecordType Convert(RpcVault vault)
        {
            RecordType = syncService.CreateNewLocalRecord(vault, RecordType.Login);
            SetTitle("title");
            PutValue("username", "username");
            PutValue("password", "password");
            // The export's "website" key fills the login url. Any remaining tokens, the note text
            // among them, go to the notes.
            PutValue("url", "website");
            PutLastTokensToNotesValue();
            return RecordType;
        }
    }

    /// <summary>
    /// Parses the whole export text once, in the constructor, into AllRecords. Each entry is an
    /// OnePasswordTxtRecord that is not yet converted.
    /// </summary>
    public class OnePasswordTxtModel
    {
        public List<ImportBase> AllRecords { get; private set; }

        /// <summary>
        /// Returns the token lists in text order. Text after the last "\nnotesPlain=" marker never
        /// starts a record and is dropped.
        /// </summary>
        private List<List<KeyValuePair<string, string>>> SplitAllRecordsPlainText(String plainTextAllRecords)
        {
            List <List<KeyValuePair<string, string>>> recordsInitTokens = new List<List<KeyValuePair<string, string>>>();

            // Each call consumes one record from the front of the text and shortens the text
            // through the ref argument. The loop ends once no notes line is left in the text.
            while (!string.IsNullOrEmpty(plainTextAllRecords) && plainTextAllRecords.Contains("\nnotesPlain="))
            {
                recordsInitTokens.Add(GetRecordTokensAndTitle(ref plainTextAllRecords));
            }

            return recordsInitTokens;
        }

        /// <summary>
        /// Parses the record at the front of plainTextRecord into ordered tokens and then cuts that
        /// record off the front of the string. The tokens come first from the lines before the
        /// notes line, next from the "key=value" lines after the note text up to the first blank
        /// line, and last a "notesPlain" token holding the note text.
        /// </summary>
        private List<KeyValuePair<string, string>> GetRecordTokensAndTitle(ref string plainTextRecord)
        {
            List<KeyValuePair<string, string>> tokens = new List<KeyValuePair<string, string>>();

            // Only lines before the first "\nnotesPlain=" are read here. Each line containing '='
            // is split at its first '=', so "url=a=b" gives key "url" and value "a=b".
            string[] tokensArray = plainTextRecord.Substring(0, plainTextRecord.IndexOf("\nnotesPlain=")).Split(new char[] { '\n' });
            for (int i = 0; i < tokensArray.Length; i++)
            {
                if (tokensArray[i].Contains("=") && !string.IsNullOrEmpty(tokensArray[i]))
                {
                    tokens.Add(new KeyValuePair<string, string>(tokensArray[i].Substring(0, tokensArray[i].IndexOf('=')), tokensArray[i].Substring(tokensArray[i].IndexOf('=') +1)));
                }
            }

            List<string> notesTokensList = new List<string>();
            // The 12 skips "\n" plus the 11 characters of "notesPlain=", so plainTextNote starts
            // at the note text itself.
            var plainTextNote = plainTextRecord.Substring(plainTextRecord.IndexOf("\nnotesPlain=") + 12);
            string notesTitle = null;
            string notesTokensString = "";
            bool reachedEnd = false;
            // A quoted note may span several lines up to the next quote. An unquoted note ends at
            // the first newline.
            if (plainTextNote.StartsWith("\""))
            {
                // A quoted note runs up to the next quote. The +1 skips that closing quote, so the
                // rest starts at the newline after it.
                notesTitle = plainTextNote.Substring(0, plainTextNote.IndexOf("\"", 1)).Trim(new char[] { '"' });
                var restPlainText = plainTextNote.Substring(plainTextNote.IndexOf("\"", 1) + 1);
                // With no blank line left, this is the last record: all remaining text becomes
                // note tokens, and reachedEnd later empties the input.
                if (restPlainText.IndexOf("\n\n") == -1)
                {
                    notesTokensString = restPlainText;
                    reachedEnd = true;
                }
                else
                {
                    notesTokensString = restPlainText.Substring(0, restPlainText.IndexOf("\n\n"));
                }
                notesTokensList = notesTokensString.Split(new char[] { '\n' }).ToList();
                for (int i = 0; i < notesTokensList.Count; i++)
                {
                    if (notesTokensList[i].Contains("=") && !string.IsNullOrEmpty(notesTokensList[i]))
                    {
                        tokens.Add(new KeyValuePair<string, string>(notesTokensList[i].Substring(0, notesTokensList[i].IndexOf('=')), notesTokensList[i].Substring(notesTokensList[i].IndexOf('=') + 1)));
                    }
                }
            }
            else
            {
                // For example "hello\nkey=v\n\ntitle=B..." gives the title "hello".
                notesTitle = plainTextNote.Substring(0, plainTextNote.IndexOf("\n"));
                // The rest keeps its leading "\n", so the tokens string starts with a newline and
                // the later "\n\n" search still finds the separator right after it.
                var restPlainText = plainTextNote.Substring(plainTextNote.IndexOf("\n"));
                if (restPlainText.IndexOf("\n\n") == -1)
                {
                    notesTokensString = restPlainText;
                    reachedEnd = true;
                }
                else
                {
                    notesTokensString = restPlainText.Substring(0, restPlainText.IndexOf("\n\n"));
                }
                notesTokensList = notesTokensString.Split(new char[] { '\n' }).ToList();
                for (int i = 0; i < notesTokensList.Count; i++)
                {
                    if (notesTokensList[i].Contains("=") && !string.IsNullOrEmpty(notesTokensList[i]))
                    {
                        tokens.Add(new KeyValuePair<string, string>(notesTokensList[i].Substring(0, notesTokensList[i].IndexOf('=')), notesTokensList[i].Substring(notesTokensList[i].IndexOf('=') + 1)));
                    }
                }
            }

            // The note text is always added last, so it stays the final token unless something
            // removes it. PutLastTokensToNotesValue depends on this when it writes only
            // Tokens.Last().
            tokens.Add(new KeyValuePair<string, string>("notesPlain", notesTitle));

            // The search for the tokens string starts after the note text, and its length plus 2
            // skips the "\n\n" separator. For example, with rest "\nk=v\n\ntitle=B", the tokens
            // string is "\nk=v", so the remaining input starts at "title=B". An empty tokens
            // string is found at the search start, so only the two newlines are skipped.
            plainTextRecord = reachedEnd ? string.Empty : plainTextRecord.Substring(plainTextRecord.IndexOf(notesTokensString, plainTextRecord.IndexOf("\nnotesPlain=") + 12 + notesTitle.Length) + notesTokensString.Length + 2);

            return tokens;
        }

        public OnePasswordTxtModel(String plainTextAllRecords)
        {
            AllRecords = new List<ImportBase>();
            // Removing "\r" makes Windows line endings match the "\n"-only markers
            // ("\nnotesPlain=", "\n\n") that the parser searches for.
            if (plainTextAllRecords.Contains("\r"))
            {
                plainTextAllRecords = plainTextAllRecords.Replace("\r", "");
            }
            // The records are only tokenized here. Conversion into vault records happens later,
            // when Convert is called on each entry.
            foreach (List<KeyValuePair<string, string>> initTokens in SplitAllRecordsPlainText(plainTextAllRecords))
            {
                AllRecords.Add(new OnePasswordTxtRecord(initTokens));
            }
        }
    }

    public class OnePasswordTxtPassport : OnePasswordTxtBase
    {
        public OnePasswordTxtPassport(List<KeyValuePair<string, string>> tokens) : base(tokens) { }

        public override RecordType Convert(RpcVault vault)
        {
            RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.Passport);
            SetTitle("title");
            PutValue("passport_type", "type");
            PutValue("passport_number", "number");
            PutValue("full_name", "full name");
            PutValue("gender", "sex");
            PutValue("nationality", "nationality");
            PutValue("date_of_birth", "date of birth");
            PutValue("date_of_issue", "issued on");
            PutValue("expiration_date", "expiry date");
            PutLastTokensToNotesValue();
            return RecordType;
        }
    }

    public class OnePasswordTxtPassword : OnePasswordTxtBase
    {
        public OnePasswordTxtPassword(List<KeyValuePair<string, string>> tokens) : base(tokens) { }

        public override RecordType Convert(RpcVault vault)
        {
            RecordType = syncService.CreateNewLocalRecord(vault, RecordType.Login);
            SetTitle("title");
            PutValue("password", "password");
            PutValue("url", "website");
            PutLastTokensToNotesValue();
            return RecordType;
        }
    }

    public class OnePasswordTxtRecord : ImportBase
    {
        /// <summary>
        /// The ordered tokens of one record as built by the parser, with notesPlain last. The same
        /// list instance is handed to the category class, which consumes it.
        /// </summary>
        protected List<KeyValuePair<string, string>> Tokens { get; set; }

        public OnePasswordTxtRecord(List<KeyValuePair<string, string>> tokens)
        {
            Tokens = tokens;
        }

        /// <summary>
        /// Any exception during conversion, such as too few tokens, an empty list or a non-numeric
        /// date value, makes this return null instead of a record.
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            try
            {
                FillRecordTypeTxt(vault);
                return RecordType;
            }
            catch
            {
                return null;
            }
        }

        private void FillRecordTypeTxt(RpcVault vault)
        {
            // The third token in parse order selects the category. A record with fewer than three
            // tokens throws here, and Convert turns that into null.
            switch (Tokens[2].Value)
            {
                case "001":
                    var observableLogin = new OnePasswordTxtLogin(Tokens);
                    RecordType = observableLogin.Convert(vault);
                    // The category class is a separate ImportBase instance, so its truncation flag
                    // is copied back onto this wrapper after its Convert has run.
                    IsFieldLengthExceeded = observableLogin.IsFieldLengthExceeded;
                    break;
                case "002":
                    var observableCreditCard = new OnePasswordTxtCreditCard(Tokens);
                    RecordType = observableCreditCard.Convert(vault);
                    IsFieldLengthExceeded = observableCreditCard.IsFieldLengthExceeded;
                    break;
                case "004":
                    var observableIdentity = new OnePasswordTxtIdentity(Tokens);
                    RecordType = observableIdentity.Convert(vault);
                    IsFieldLengthExceeded = observableIdentity.IsFieldLengthExceeded;
                    break;
                case "005":
                    var observablePassword = new OnePasswordTxtPassword(Tokens);
                    RecordType = observablePassword.Convert(vault);
                    IsFieldLengthExceeded = observablePassword.IsFieldLengthExceeded;
                    break;
                case "101":
                    var observableBankAccount = new OnePasswordTxtBankAccount(Tokens);
                    RecordType = observableBankAccount.Convert(vault);
                    IsFieldLengthExceeded = observableBankAccount.IsFieldLengthExceeded;
                    break;
                case "103":
                    var observableDriverLicense = new OnePasswordTxtDriverLicense(Tokens);
                    RecordType = observableDriverLicense.Convert(vault);
                    IsFieldLengthExceeded = observableDriverLicense.IsFieldLengthExceeded;
                    break;
                case "106":
                    var observablePassport = new OnePasswordTxtPassport(Tokens);
                    RecordType = observablePassport.Convert(vault);
                    IsFieldLengthExceeded = observablePassport.IsFieldLengthExceeded;
                    break;
                case "108":
                    var observableSocialSecurityNumber = new OnePasswordTxtSocialSecurityNumber(Tokens);
                    RecordType = observableSocialSecurityNumber.Convert(vault);
                    IsFieldLengthExceeded = observableSocialSecurityNumber.IsFieldLengthExceeded;
                    break;
                case "109":
                    var observableWifi = new OnePasswordTxtWirelessRouter(Tokens);
                    RecordType = observableWifi.Convert(vault);
                    IsFieldLengthExceeded = observableWifi.IsFieldLengthExceeded;
                    break;
                case "100":
                    var observableSorfwareLicense = new OnewPasswordTxtSoftwareLicense(Tokens);
                    RecordType = observableSorfwareLicense.Convert(vault);
                    IsFieldLengthExceeded = observableSorfwareLicense.IsFieldLengthExceeded;
                    break;
                case "111":
                    var observableEmail = new OnePasswordTxtEmailAccount(Tokens);
                    RecordType = observableEmail.Convert(vault);
                    IsFieldLengthExceeded = observableEmail.IsFieldLengthExceeded;
                    break;
                // These listed codes and any unknown code all become secure notes, with their
                // leftover tokens written as notes text.
                case "003":
                case "006":
                case "102":
                case "104":
                case "105":
                case "107":
                case "110":
                default:
                    var observableSecureNote = new OnePasswordTxtSecureNote(Tokens);
                    RecordType = observableSecureNote.Convert(vault);
                    IsFieldLengthExceeded = observableSecureNote.IsFieldLengthExceeded;
                    break;
            }
        }
    }

    /// <summary>
    /// Base for the category classes. It reads values by removing tokens from the shared list,
    /// which leaves the unmapped ones for the notes.
    /// </summary>
    public abstract class OnePasswordTxtBase : ImportBase
    {
        protected List<KeyValuePair<string, string>> Tokens { get; set; }

        public OnePasswordTxtBase(List<KeyValuePair<string, string>> tokens)
        {
            Tokens = tokens;
        }

        /// <summary>
        /// Returns the value of the first token with this key and removes that token, so a second
        /// call with the same key reaches the next duplicate. Returns "" when the key is absent.
        /// </summary>
        protected string GetValue(string key)
        {
            KeyValuePair<string, string> itemToRemove = Tokens.FirstOrDefault(cur => cur.Key == key);
            // FirstOrDefault yields a default pair (null key, null value) when nothing matches,
            // and that pair is what marks a missing key. Parsed tokens always have string keys.
            if (!itemToRemove.Equals(new KeyValuePair<string, string>()))
            {
                var res = Tokens.First(cur => cur.Key == key).Value;
                Tokens.Remove(itemToRemove);
                return res;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Here the second argument is an export key, not a value. The consumed token's value, or
        /// "" if there is none, is what reaches the base PutValue.
        /// </summary>
        protected override void PutValue(string recordComponentField, string value)
        {
            base.PutValue(recordComponentField, GetValue(value));
        }

        /// <summary>
        /// Tokens with these keys are left out of the notes text, even though they were not
        /// consumed by a PutValue call.
        /// </summary>
        private static List<string> invalidTokensForNotes = new List<string>() { "section", "title", "category", "uuid", "ainfo", "scope", "autoSubmit", "tags" };

        protected bool IsValidTokenForNotes(string key)
        {
            return !invalidTokensForNotes.Any(cur => cur == key);
        }

        /// <summary>
        /// Writes into the record's last component. With two or more tokens that qualify for the
        /// notes, it builds a "key: value" line per token. Otherwise it writes only the final
        /// token's value, normally the note text.
        /// </summary>
        protected void PutLastTokensToNotesValue()
        {

            // The count includes the notesPlain token. For example, leftovers {category, pin=1234,
            // notesPlain=hi} give two qualifying tokens, so the result is "pin: 1234\nnotesPlain:
            // hi\n".
            if (Tokens.Where(cur => IsValidTokenForNotes(cur.Key)).Count() > 1)
            {
                foreach (var item in Tokens)
                {
                    if (IsValidTokenForNotes(item.Key))
                    {
                        // These date keys hold Unix timestamps. The value is parsed as a double,
                        // converted through UnixTimeStampToUniversalDateTime and printed in the
                        // short "d" date pattern. A non-numeric value throws.
                        if (item.Key == "valid from" || item.Key == "member since" || item.Key == "expiry date" || item.Key == "expires")
                        {
                            var componentToAddValue = RecordType.RecordComponents.Last();
                            componentToAddValue.Value += item.Key + ": " + UITypesSerializer.UnixTimeStampToUniversalDateTime(System.Convert.ToDouble(item.Value)).ToString("d") + "\n";
                        }
                        else
                        {
                            var componentToAddValue = RecordType.RecordComponents.Last();
                            componentToAddValue.Value += item.Key + ": " + item.Value + "\n";
                        }
                    }
                }
                // The appended text is passed through Limit with the component's Length and
                // IsFieldLengthExceeded.
                RecordType.RecordComponents.Last().Value = RecordType.RecordComponents.Last().Value.ToString().Limit(RecordType.RecordComponents.Last().Length, IsFieldLengthExceeded);
            }
            else
            {
                // Tokens.Last() throws on an empty list, which ends in a null record from
                // OnePasswordTxtRecord.Convert.
                RecordType.RecordComponents.Last().Value = Tokens.Last().Value.Limit(RecordType.RecordComponents.Last().Length, IsFieldLengthExceeded);
            }
        }
    }

    public class OnePasswordTxtSocialSecurityNumber : OnePasswordTxtBase
    {
        public OnePasswordTxtSocialSecurityNumber(List<KeyValuePair<string, string>> tokens) : base(tokens) { }

        public override RecordType Convert(RpcVault vault)
        {
            RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.SocialSecurityCard);
            SetTitle("title");
            PutValue("social_security_number", "number");
            PutValue("full_name", "name");
            PutLastTokensToNotesValue();
            return RecordType;
        }
    }

    public class OnePasswordTxtWirelessRouter : OnePasswordTxtBase
    {
        public OnePasswordTxtWirelessRouter(List<KeyValuePair<string, string>> tokens) : base(tokens) { }

        public override RecordType Convert(RpcVault vault)
        {
            RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.Wifi);
            SetTitle("title");
            PutValue("ssid", "network name");
            // The raw "wireless security" text is stored untranslated, unlike the JSON import.
            PutValue("wireless_security_type", "wireless security");
            PutValue("router_management_url", "server / IP address");
            PutValue("wireless_network_password", "wireless network password");
            PutLastTokensToNotesValue();
            return RecordType;
        }
    }

    public class OnePasswordTxtSecureNote : OnePasswordTxtBase
    {
        public OnePasswordTxtSecureNote(List<KeyValuePair<string, string>> tokens) : base(tokens) { }

        public override RecordType Convert(RpcVault vault)
        {
            // Only the title is mapped. Every other qualifying token goes into the notes through
            // PutLastTokensToNotesValue.
            RecordType = syncService.CreateNewLocalRecord(vault, RecordType.secureNote);
            SetTitle("title");
            PutLastTokensToNotesValue();
            return RecordType;
        }
    }
}
