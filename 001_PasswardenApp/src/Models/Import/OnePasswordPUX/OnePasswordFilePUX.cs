/*
 * Deserializes the PUX JSON export into a tree of accounts, vaults and items, and turns each item
 * into a local record. OnePassVaultItems.Convert picks a converter class by the item's
 * categoryUuid. It hands that converter the item through VaultItem and returns the record the
 * converter builds, so each converter reads its values from the shared item rather than from the
 * JSON directly. Section fields are kept as raw JObjects. They are either read by those
 * converters, which look up a kind key such as "string" or "concealed" in each field's value, or
 * flattened by GetSecureContents into one object keyed by field id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Passwarden.App.Models.Import.OnePasswordPUX;
using RpcClientExtended.DataObjects;
using System;
using System.Linq;

namespace Passwarden.App.Models.Import.OnePasswordPUX
{
    /// <summary>
    /// Root of the export: the top-level "accounts" array, each account holding its vaults and
    /// their items.
    /// </summary>
    public class OnePasswordFilePUX
    {
        [JsonProperty("accounts")]
        public Accounts[] Accounts { get; set; }
    }

    public class Accounts
    {
        /// <summary>
        /// Account attributes are kept as an untyped JObject, so any key the export holds survives
        /// deserialization without a matching property.
        /// </summary>
        [JsonProperty("attrs")]
        public JObject Attrs { get; set; }

        [JsonProperty("vaults")]
        public OnePassVaults[] Vaults { get; set; }
    }

    /// <summary>
    /// One vault within an account; its items are what Convert and GetSecureContents work on.
    /// </summary>
    public class OnePassVaults
    {
        [JsonProperty("attrs")]
        public JObject Attrs { get; set; }

        [JsonProperty("items")]
        public OnePassVaultItems[] Items { get; set; }
    }

    /// <summary>
    /// One exported item; Convert stores the converted record in the inherited RecordType as well
    /// as returning it.
    /// </summary>
    public class OnePassVaultItems : ImportBase
    {
        /// <summary>
        /// The category code is kept as a string, so the dispatch in Convert compares exact text:
        /// "001" matches but "1" does not.
        /// </summary>
        [JsonProperty("categoryUuid")]
        public string CategoryUUID { get; set; }

        [JsonProperty("details")]
        public DetailsClass Details { get; set; }

        [JsonProperty("overview")]
        public OverviewClass Overview { get; set; }

        /// <summary>
        /// Each branch creates a fresh converter and sets its VaultItem to this item, because the
        /// converters read titles, notes and sections from it. It then stores the converter's
        /// result in RecordType and returns it. A converter that catches its own failure hands back
        /// null, and that null is returned here too.
        /// </summary>
        public override RpcClientExtended.DataObjects.RecordType Convert(RpcClientExtended.DataObjects.RpcVault vault)
        {
            switch (CategoryUUID)
            {
                // Each case string must match categoryUuid exactly; codes "003" and "107" go to
                // two separate reward-program converter classes.
                case "001":
                    OnePasswordPUXLogin onePasswordPUXLogin = new OnePasswordPUXLogin();
                    // VaultItem must be set before Convert, which reads it at once through its
                    // field-gathering step.
                    onePasswordPUXLogin.VaultItem = this;
                    RecordType = onePasswordPUXLogin.Convert(vault);
                    break;
                case "002":
                    OnePasswordPUXCreditCard onePasswordPUXCreditCard = new OnePasswordPUXCreditCard();
                    onePasswordPUXCreditCard.VaultItem = this;
                    RecordType = onePasswordPUXCreditCard.Convert(vault);
                    break;
                case "004":
                    OnePasswordPUXIdentity identity = new OnePasswordPUXIdentity();
                    identity.VaultItem = this;
                    RecordType = identity.Convert(vault);
                    break;
                case "003":
                    OnePasswordPUXRewardProgram003 onePasswordPUXRewardProgram003 = new OnePasswordPUXRewardProgram003();
                    onePasswordPUXRewardProgram003.VaultItem = this;
                    RecordType = onePasswordPUXRewardProgram003.Convert(vault);
                    break;
                case "100":
                    OnePasswordPUXSoftwareLicence onePasswordPUXSoftwareLicence = new OnePasswordPUXSoftwareLicence();
                    onePasswordPUXSoftwareLicence.VaultItem = this;
                    RecordType = onePasswordPUXSoftwareLicence.Convert(vault);
                    break;
                case "101":
                    OnePasswordPUXBankAccount onePasswordPUXBankAccount = new OnePasswordPUXBankAccount();
                    onePasswordPUXBankAccount.VaultItem = this;
                    RecordType = onePasswordPUXBankAccount.Convert(vault);
                    break;
                case "102":
                    OnePasswordPUXDatabase onePasswordPUXDatabase = new OnePasswordPUXDatabase();
                    onePasswordPUXDatabase.VaultItem = this;
                    RecordType = onePasswordPUXDatabase.Convert(vault);
                    break;
                case "103":
                    OnePasswordPUXDriverLicence onePasswordPUXDriverLicence = new OnePasswordPUXDriverLicence();
                    onePasswordPUXDriverLicence.VaultItem = this;
                    RecordType = onePasswordPUXDriverLicence.Convert(vault);
                    break;
                case "104":
                    OnePasswordPUXOutdoorLicance onePasswordPUXOutdoorLicance = new OnePasswordPUXOutdoorLicance();
                    onePasswordPUXOutdoorLicance.VaultItem = this;
                    RecordType = onePasswordPUXOutdoorLicance.Convert(vault);
                    break;
                case "105":
                    OnePasswordPUXMembership onePasswordPUXMembership = new OnePasswordPUXMembership();
                    onePasswordPUXMembership.VaultItem = this;
                    RecordType = onePasswordPUXMembership.Convert(vault);
                    break;
                case "106":
                    OnePasswordPUXPassport onePasswordPUXPassport = new OnePasswordPUXPassport();
                    onePasswordPUXPassport.VaultItem = this;
                    RecordType = onePasswordPUXPassport.Convert(vault);
                    break;
                case "107":
                    OnePasswordPUXRewardProgram107 onePasswordPUXRewardProgram107 = new OnePasswordPUXRewardProgram107();
                    onePasswordPUXRewardProgram107.VaultItem = this;
                    RecordType = onePasswordPUXRewardProgram107.Convert(vault);
                    break;
                case "108":
                    OnePasswordPUXSocialSecurityNumber onePasswordPUXSocialSecurityNumber = new OnePasswordPUXSocialSecurityNumber();
                    onePasswordPUXSocialSecurityNumber.VaultItem = this;
                    RecordType = onePasswordPUXSocialSecurityNumber.Convert(vault);
                    break;
                case "109":
                    OnePasswordPUXWirelessRouter onePasswordPUXWirelessRouter = new OnePasswordPUXWirelessRouter();
                    onePasswordPUXWirelessRouter.VaultItem = this;
                    RecordType = onePasswordPUXWirelessRouter.Convert(vault);
                    break;
                case "110":
                    OnePasswordPUXServer onePasswordPUXServer = new OnePasswordPUXServer();
                    onePasswordPUXServer.VaultItem = this;
                    RecordType = onePasswordPUXServer.Convert(vault);
                    break;
                case "111":
                    OnePasswordPUXEmailAcount onePasswordPUXEmailAcount = new OnePasswordPUXEmailAcount();
                    onePasswordPUXEmailAcount.VaultItem = this;
                    RecordType = onePasswordPUXEmailAcount.Convert(vault);
                    break;
                case "112":
                    OnePasswordPUXApiCredential onePasswordPUXApiCredential = new OnePasswordPUXApiCredential();
                    onePasswordPUXApiCredential.VaultItem = this;
                    RecordType = onePasswordPUXApiCredential.Convert(vault);
                    break;
                case "113":
                    OnePasswordPUXMedicalRecord onePasswordPUXMedicalRecord = new OnePasswordPUXMedicalRecord();
                    onePasswordPUXMedicalRecord.VaultItem = this;
                    RecordType = onePasswordPUXMedicalRecord.Convert(vault);
                    break;
                case "114":
                    OnePasswordPUXSHHKey onePasswordPUXSHHKey = new OnePasswordPUXSHHKey();
                    onePasswordPUXSHHKey.VaultItem = this;
                    RecordType = onePasswordPUXSHHKey.Convert(vault);
                    break;
                case "115":
                    OnePasswordPUXCryptoWalet onePasswordPUXCryptoWalet = new OnePasswordPUXCryptoWalet();
                    onePasswordPUXCryptoWalet.VaultItem = this;
                    RecordType = onePasswordPUXCryptoWalet.Convert(vault);
                    break;
            }
            // With no matching case, such as an unlisted code or a null categoryUuid, no converter
            // runs and RecordType is returned as it was before the call.
            return RecordType;
        }

        /// <summary>
        /// The section fields as the flat secureContents of a .1pif item, whose converters read the
        /// same field ids: each value as it is, an email as its address, a date (Unix seconds) also
        /// as id_dd, id_mm and id_yy, and the item's notes as notesPlain.
        /// </summary>
        public JObject GetSecureContents()
        {
            // notesPlain is written before the loop, so a section field whose id is also
            // "notesPlain" overwrites the item's notes in the result.
            var contents = new JObject { ["notesPlain"] = Details?.NotesPlain };

            // Flattens every field of every section in order; a null sections array or a section
            // with a null fields array contributes nothing. Each field is converted to
            // SectionsBaseFields only to read its id and value.
            foreach (var field in (Details?.Sections ?? new SectionsClass[0]).SelectMany(cur => cur.Fields ?? new JObject[0]).Select(cur => cur.ToObject<SectionsBaseFields>()))
            {
                // A field's value is an object whose key names its kind, e.g. {"concealed": "x"}
                // or {"date": <seconds>}. Only the first property is used: its name picks the
                // handling and its value is the content.
                var value = field.Value?.Properties().FirstOrDefault();

                // Fields with no id, or with a missing or empty value object, are skipped and
                // leave no entry at all.
                if (field.Id == null || value == null)
                {
                    continue;
                }

                // The entry is keyed by field id, so a later field with the same id replaces an
                // earlier one. A nested object, as an email value has, is reduced to its
                // "email_address" entry; any other value is stored as read.
                contents[field.Id] = value.Value is JObject inner ? inner["email_address"] : value.Value;

                // Date fields keep their raw seconds under the id and also get three split
                // entries.
                if (value.Name == "date")
                {
                    // The value must be numeric for the double cast. For id "expires" the entries
                    // are expires_dd, expires_mm and expires_yy; ToString adds no zero padding, so
                    // the fifth of March yields "5" and "3".
                    var date = UITypesSerializer.UnixTimeStampToDateTime((double)value.Value);
                    contents[field.Id + "_dd"] = date.Day.ToString();
                    contents[field.Id + "_mm"] = date.Month.ToString();
                    contents[field.Id + "_yy"] = date.Year.ToString();
                }
            }

            return contents;
        }
    }

    /// <summary>
    /// Item body: the login fields stay raw JObjects, while the sections carry the kind-keyed
    /// fields that the converters switch over.
    /// </summary>
    public class DetailsClass
    {
        [JsonProperty("loginFields")]
        public JObject[] LoginFields { get; set; }

        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }

        [JsonProperty("sections")]
        public SectionsClass[] Sections { get; set; }
    }

    /// <summary>
    /// A titled group of fields; each field stays a JObject until a reader converts it to
    /// SectionsBaseFields.
    /// </summary>
    public class SectionsClass
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("fields")]
        public JObject[] Fields { get; set; }
    }

    /// <summary>
    /// Summary data; the converters take the record title from here, and the card converter also
    /// reads the url.
    /// </summary>
    public class OverviewClass
    {
        [JsonProperty("subtitle")]
        public string Subtitle { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }

    /// <summary>
    /// Typed shape of one login field entry; the loginFields array itself is kept as JObjects.
    /// </summary>
    public class DetailsBaseLoginFields
    {
        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("fieldType")]
        public string FieldType { get; set; }

        [JsonProperty("designation")]
        public string Designation { get; set; }
    }

    /// <summary>
    /// Typed shape of one section field. Value stays a JObject because its single key varies with
    /// the field's kind: "string", "concealed", "menu", "phone", "date", "monthYear" and others
    /// read by the converters.
    /// </summary>
    public class SectionsBaseFields
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("value")]
        public JObject Value { get; set; }

        [JsonProperty("indexAtSource")]
        public string indexAtSource { get; set; }

        [JsonProperty("guarded")]
        public string guarded { get; set; }

        [JsonProperty("multiline")]
        public string multiline { get; set; }

        [JsonProperty("dontGenerate")]
        public string dontGenerate { get; set; }

        [JsonProperty("inputTraits")]
        public internalSectionsInputTraits inputTraits { get; set; }
    }

    public class internalSectionsField
    {
        [JsonProperty("string")]
        public string String { get; set; }
    }

    public class internalSectionsInputTraits
    {
        [JsonProperty("keyboard")]
        public string keyboard { get; set; }

        [JsonProperty("correction")]
        public string correction { get; set; }

        [JsonProperty("capitalization")]
        public string capitalization { get; set; }
    }

    public class IdentityAddressClass
    {
        [JsonProperty("street")]
        public string street { get; set; }

        [JsonProperty("city")]
        public string city { get; set; }

        [JsonProperty("country")]
        public string country { get; set; }

        [JsonProperty("zip")]
        public string zip { get; set; }

        [JsonProperty("state")]
        public string state { get; set; }
    }

    /// <summary>
    /// Shape of an email value; GetSecureContents reads the same email_address key straight from
    /// the JObject.
    /// </summary>
    public class EmailClass
    {
        [JsonProperty("email_address")]
        public string email_address { get; set; }

        [JsonProperty("provider")]
        public string provider { get; set; }
    }
}
