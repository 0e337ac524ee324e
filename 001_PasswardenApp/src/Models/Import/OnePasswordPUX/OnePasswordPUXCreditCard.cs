/*
 * Turns a category "002" item into a card record. Convert runs GetFields, which copies section
 * values and the item's notes and url off the shared VaultItem. It then creates the record, sets
 * the title and writes eight values to their own record keys; the rest are joined into the notes
 * as "name : value" lines. It has no try/catch, so any exception from reading fields or writing
 * values reaches the caller of Convert.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RpcClientExtended.DataObjects;
using System;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Xml.XPath;

namespace Passwarden.App.Models.Import.OnePasswordPUX
{
    public class OnePasswordPUXCreditCard : ImportBase
    {
        public OnePassVaultItems VaultItem { get; set; }
        [JsonProperty("cardholder")]
        public string cardholder { get; set; }

        [JsonProperty("type")]
        public string type { get; set; }

        [JsonProperty("ccnum")]
        public string ccnum { get; set; }

        [JsonProperty("cvv")]
        public string cvv { get; set; }

        [JsonProperty("expiry")]
        public string expiry { get; set; }

        [JsonProperty("validFrom")]
        public string validFrom { get; set; }

        [JsonProperty("contactInfo")]
        public string contactInfo { get; set; }

        [JsonProperty("phoneLocal")]
        public string phoneLocal { get; set; }

        [JsonProperty("phoneTollFree")]
        public string phoneTollFree { get; set; }

        [JsonProperty("phoneIntl")]
        public string phoneIntl { get; set; }

        [JsonProperty("website")]
        public string website { get; set; }

        [JsonProperty("pin")]
        public string pin { get; set; }

        [JsonProperty("creditLimit")]
        public string creditLimit { get; set; }

        [JsonProperty("cashLimit")]
        public string cashLimit { get; set; }

        [JsonProperty("interest")]
        public string interest { get; set; }

        [JsonProperty("issuenumber")]
        public string issuenumber { get; set; }

        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }

        [JsonProperty("url")]
        public string URL { get; set; }

        /// <summary>
        /// A null Overview or Details throws here because member access is not null-guarded; a
        /// null Sections leaves the section fields empty.
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            // GetFields must run first, because every value passed to PutValue below is set only
            // there.
            GetFields();
            RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.Card);
            this.SetTitle(VaultItem.Overview.Title);
            PutValue("cardholder_name", cardholder);
            // If the item has no "type" field, type is still null and null is passed on.
            PutValue("type", type?.ToLower());
            PutValue("card_number", ccnum);
            PutValue("security_code", cvv);
            // expiration_date receives the MM.yyyy text, or the raw monthYear text when that did
            // not parse.
            PutValue("expiration_date", expiry);
            PutValue("phone_number", phoneLocal);
            PutValue("url", website);
            PutValue("pin", pin);
            // validFrom, the contact details, the extra phones, the limits, the interest and the
            // issue number have no record key here. Each non-empty one becomes a CRLF-terminated
            // notes line; if all are empty, notes is "" because concatenating null strings yields
            // empty text.
            PutValue("notes", (string.IsNullOrEmpty(NotesPlain) ? null : "notes : " + NotesPlain + "\r\n") +
                              (string.IsNullOrEmpty(validFrom) ? null : "validFrom : " + validFrom + "\r\n") +
                              (string.IsNullOrEmpty(contactInfo) ? null : "contactInfo : " + contactInfo + "\r\n") +
                              (string.IsNullOrEmpty(phoneTollFree) ? null : "phoneTollFree : " + phoneTollFree + "\r\n") +
                              (string.IsNullOrEmpty(phoneIntl) ? null : "phoneIntl : " + phoneIntl + "\r\n") +
                              (string.IsNullOrEmpty(creditLimit) ? null : "creditLimit : " + creditLimit + "\r\n") +
                              (string.IsNullOrEmpty(cashLimit) ? null : "cashLimit : " + cashLimit + "\r\n") +
                              (string.IsNullOrEmpty(interest) ? null : "interest : " + interest + "\r\n") +
                              (string.IsNullOrEmpty(issuenumber) ? null : "issuenumber :" + issuenumber + "\r\n"));

            return RecordType;
        }

        private void GetFields()
        {
            JObject[] loginFields = VaultItem.Details.LoginFields;

            foreach (SectionsClass item in VaultItem.Details.Sections ?? new SectionsClass[0])
            {
                // A section with a null fields array throws here.
                foreach (JObject field in item.Fields) 
                {
                    SectionsBaseFields fieldClass = JsonConvert.DeserializeObject<SectionsBaseFields>(field.ToString());
                    // Each known id is read under its own kind key: "creditCardType",
                    // "creditCardNumber", "concealed", "monthYear", "phone", "url" or "string". A
                    // missing key yields null and ToString throws. Unknown ids are ignored, and a
                    // repeated id keeps the last value.
                    switch (fieldClass.Id)
                    {
                        case "cardholder":
                            this.cardholder = fieldClass.Value["string"].ToString();
                            break;
                        case "type":
                            // The card type is kept as exported here and only lower-cased in
                            // Convert.
                            this.type = fieldClass.Value["creditCardType"].ToString();
                            break;
                        case "ccnum":
                            this.ccnum = fieldClass.Value["creditCardNumber"].ToString();
                            break;
                        case "cvv":
                            this.cvv = fieldClass.Value["concealed"].ToString();
                            break;
                        case "expiry":
                            string _tempExp = null;
                            try
                            {
                                // Month-year values are expected as yyyyMM: "202503" parses to
                                // March 2025 and is written as "03.2025".
                                _tempExp = DateTime.ParseExact(fieldClass.Value["monthYear"].ToString(), "yyyyMM", CultureInfo.InvariantCulture).ToString("MM.yyyy");
                            }
                            catch (Exception e)
                            {
                                // Text that does not match yyyyMM, such as a month of 13, fails
                                // ParseExact and is kept as read.
                                _tempExp = fieldClass.Value["monthYear"].ToString();
                            }

                            this.expiry = _tempExp;
                            break;
                        case "validFrom":
                            string _tempValidFrom = null;
                            try
                            {
                                // Same yyyyMM to MM.yyyy conversion as expiry, with the same
                                // raw-text fallback.
                                _tempValidFrom = DateTime.ParseExact(fieldClass.Value["monthYear"].ToString(), "yyyyMM", CultureInfo.InvariantCulture).ToString("MM.yyyy");
                            }
                            catch (Exception e)
                            {
                                _tempValidFrom = fieldClass.Value["monthYear"].ToString();
                            }
                            
                            this.validFrom = _tempValidFrom;
                            break;
                        case "contactInfo":
                            this.contactInfo = fieldClass.Value["string"].ToString();
                            break;
                        // Both "contactInfo" and "bank" write contactInfo, so when an item has
                        // both, whichever comes later in the sections wins.
                        case "bank":
                            this.contactInfo = fieldClass.Value["string"].ToString();
                            break;
                        case "phoneLocal":
                            this.phoneLocal = fieldClass.Value["phone"].ToString();
                            break;
                        case "phoneTollFree":
                            this.phoneTollFree = fieldClass.Value["phone"].ToString();
                            break;
                        case "phoneIntl":
                            this.phoneIntl = fieldClass.Value["phone"].ToString();
                            break;
                        case "website":
                            // The website comes from the "url" kind key, and it is this value that
                            // Convert writes to the record's url.
                            this.website = fieldClass.Value["url"].ToString();
                            break;
                        case "pin":
                            this.pin = fieldClass.Value["concealed"].ToString();
                            break;
                        case "creditLimit":
                            this.creditLimit = fieldClass.Value["string"].ToString();
                            break;
                        case "cashLimit":
                            this.cashLimit = fieldClass.Value["string"].ToString();
                            break;
                        case "interest":
                            this.interest = fieldClass.Value["string"].ToString();
                            break;
                        case "issuenumber":
                            this.issuenumber = fieldClass.Value["string"].ToString();
                            break;
                    }
                }
            }
            // This runs after the loop and replaces NotesPlain; empty or null item notes become
            // "", which the notes builder leaves out.
            if (string.IsNullOrEmpty(VaultItem.Details.NotesPlain))
            {
                NotesPlain = "";
            }
            else
            {
                NotesPlain = VaultItem.Details.NotesPlain;
            }

            // Because this read happens inside GetFields, an item without an overview fails before
            // CreateNewLocalRecord runs.
            URL = VaultItem.Overview.Url;
        }
    }
}
