/*
 * Turns a category "101" item into a bank-account record. Convert runs GetFields to copy section
 * values off the shared VaultItem into the properties, then creates the record, sets the title and
 * writes eight properties to their own record keys. The notes, branch phone and branch address
 * have no key of their own, so they are joined into the notes text as "name : value" lines. If
 * anything throws, the catch makes Convert return null.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RpcClientExtended.DataObjects;
using System;
using System.Net.NetworkInformation;
using System.Xml.XPath;

namespace Passwarden.App.Models.Import.OnePasswordPUX
{
    class OnePasswordPUXBankAccount : ImportBase
    {
        public OnePassVaultItems VaultItem { get; set; }
        [JsonProperty("notesPlain")]
        public string notesPlain { get; set; }

        [JsonProperty("bankName")]
        public string bankName { get; set; }

        [JsonProperty("owner")]
        public string owner { get; set; }

        [JsonProperty("accountType")]
        public string accountType { get; set; }

        [JsonProperty("routingNo")]
        public string routingNo { get; set; }

        [JsonProperty("accountNo")]
        public string accountNo { get; set; }

        [JsonProperty("swift")]
        public string swift { get; set; }

        [JsonProperty("iban")]
        public string iban { get; set; }

        [JsonProperty("telephonePin")]
        public string telephonePin { get; set; }

        [JsonProperty("branchPhone")]
        public string branchPhone { get; set; }

        [JsonProperty("branchAddress")]
        public string branchAddress { get; set; }

        public override RecordType Convert(RpcVault vault)
        {
            try
            {
                GetFields();
                // GetFields runs before the record is created, so a failure while reading fields
                // returns null before CreateNewLocalRecord is ever called.
                RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.BankAccount);
                SetTitle(VaultItem?.Overview?.Title);
                PutValue("bank_name", bankName);
                PutValue("name_on_account", owner);
                // accountType holds the raw "menu" text from the export, passed on unchanged.
                PutValue("type", accountType);
                PutValue("routing_number", routingNo);
                PutValue("account_number", accountNo);
                PutValue("swift", swift);
                PutValue("iban", iban);
                PutValue("pin", telephonePin);
                // Null parts add nothing to the concatenation: with only branchPhone set, notes is
                // "branchPhone : " followed by the number and CRLF.
                PutValue("notes", (string.IsNullOrEmpty(notesPlain) ? null : "notesPlain : " + notesPlain + "\r\n") +
                                  (string.IsNullOrEmpty(branchPhone) ? null : "branchPhone : " + branchPhone + "\r\n") +
                                  (string.IsNullOrEmpty(branchAddress) ? null : "branchAddress : " + branchAddress + "\r\n"));

                return RecordType;
            }
            catch (Exception e)
            {
            }
            return null;
        }

        private void GetFields()
        {
            JObject[] loginFields = VaultItem?.Details?.LoginFields;

            // A null sections array yields no iterations; a null fields array inside a section
            // throws, and Convert returns null.
            foreach (SectionsClass item in VaultItem?.Details?.Sections ?? new SectionsClass[0])
            {
                foreach (JObject field in item.Fields)
                {
                    SectionsBaseFields fieldClass = JsonConvert.DeserializeObject<SectionsBaseFields>(field.ToString());
                    // Values come from different kind keys: accountType from "menu", telephonePin
                    // from "concealed", branchPhone from "phone" and the rest from "string". A
                    // missing key makes ToString throw, and a repeated id keeps the last value.
                    switch (fieldClass.Id)
                    {
                        case "notesPlain":
                            this.notesPlain = fieldClass.Value["string"].ToString();
                            break;

                        case "bankName":
                            this.bankName = fieldClass.Value["string"].ToString();
                            break;

                        case "owner":
                            this.owner = fieldClass.Value["string"].ToString();
                            break;

                        case "accountType":
                            this.accountType = fieldClass.Value["menu"].ToString();
                            break;

                        case "routingNo":
                            this.routingNo = fieldClass.Value["string"].ToString();
                            break;

                        case "accountNo":
                            this.accountNo = fieldClass.Value["string"].ToString();
                            break;

                        case "swift":
                            this.swift = fieldClass.Value["string"].ToString();
                            break;

                        case "iban":
                            this.iban = fieldClass.Value["string"].ToString();
                            break;

                        case "telephonePin":
                            this.telephonePin = fieldClass.Value["concealed"].ToString();
                            break;

                        case "branchPhone":
                            this.branchPhone = fieldClass.Value["phone"].ToString();
                            break;

                        case "branchAddress":
                            this.branchAddress = fieldClass.Value["string"].ToString();
                            break;
                    }
                }
            }
            // Item-level notes win over any section field with id notesPlain because this runs
            // after the loop. Empty notes become "", which the notes builder skips.
            if (string.IsNullOrEmpty(VaultItem?.Details?.NotesPlain))
            {
                this.notesPlain = "";
            }
            else
            {
                this.notesPlain = VaultItem?.Details?.NotesPlain;
            }
        }
    }
}
