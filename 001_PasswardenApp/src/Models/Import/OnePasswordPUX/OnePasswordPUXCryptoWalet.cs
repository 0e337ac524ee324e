/*
 * Turns a category "115" item into a secure-note record. GetFields copies the notes, recovery
 * phrase, password and wallet address off the shared VaultItem. Convert then writes each non-empty
 * one as a "name : value" line in the notes, in that fixed order. Any exception is caught, and
 * Convert returns null.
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
    class OnePasswordPUXCryptoWalet : ImportBase
    {
        public OnePassVaultItems VaultItem { get; set; }
        [JsonProperty("notesPlain")]
        public string notesPlain { get; set; }

        [JsonProperty("recoveryPhrase")]
        public string recoveryPhrase { get; set; }

        [JsonProperty("password")]
        public string password { get; set; }

        [JsonProperty("walletAddress")]
        public string walletAddress { get; set; }

        public override RecordType Convert(RpcVault vault)
        {
            try
            {
                GetFields();
                RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.SecureNote);
                SetTitle(VaultItem?.Overview?.Title);
                PutValue("notes", (string.IsNullOrEmpty(notesPlain) ? null : "notesPlain : " + notesPlain + "\r\n") +
                                  (string.IsNullOrEmpty(recoveryPhrase) ? null : "recoveryPhrase : " + recoveryPhrase + "\r\n") +
                                  (string.IsNullOrEmpty(password) ? null : "password : " + password + "\r\n") +
                                  (string.IsNullOrEmpty(walletAddress) ? null : "walletAddress : " + walletAddress + "\r\n"));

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

            // A null sections array gives no iterations; a section with a null fields array
            // throws, making Convert return null.
            foreach (SectionsClass item in VaultItem?.Details?.Sections ?? new SectionsClass[0])
            {
                foreach (JObject field in item.Fields)
                {
                    SectionsBaseFields fieldClass = JsonConvert.DeserializeObject<SectionsBaseFields>(field.ToString());
                    // recoveryPhrase and password are read under the "concealed" key, the others
                    // under "string". A missing key makes ToString throw, and a repeated id keeps
                    // its last value.
                    switch (fieldClass.Id)
                    {
                        case "notesPlain":
                            this.notesPlain = fieldClass.Value["string"].ToString();
                            break;

                        case "recoveryPhrase":
                            this.recoveryPhrase = fieldClass.Value["concealed"].ToString();
                            break;

                        case "password":
                            this.password = fieldClass.Value["concealed"].ToString();
                            break;

                        case "walletAddress":
                            this.walletAddress = fieldClass.Value["string"].ToString();
                            break;
                    }
                }
            }
            // This runs after the loop, so the item's own notes replace any section notesPlain.
            // With no item notes, notesPlain is "" and its line is omitted.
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
