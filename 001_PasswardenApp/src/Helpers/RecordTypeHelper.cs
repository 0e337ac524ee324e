/*
 * Builds RecordType instances for the UI from decrypted JSON payloads, and keeps a shared list of
 * vault options that feeds each record's vault selector. A payload is parsed into a JObject and
 * its record_type ID is looked up in UITypesSerializer.RecordTypes. That template is copied with a
 * vault select component inserted at index 1, and FillValuesFromJObject then copies the payload's
 * components object into the copy. VaultRecordOptions is static state shared by all callers: it
 * starts null, so InitializeInternalVaultRecordOptionsArray or ClearRecordOptions must run before
 * any add, remove or record build, and each add or remove replaces the array rather than changing
 * it. Other helpers derive list subtitles and category groups from a record's inner type.
 */
using Newtonsoft.Json.Linq;
using Passwarden.App.Models;
using RpcClientExtended.DataObjects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace Passwarden.App.Helpers
{
    /// <summary>
    /// AllFilterInnerTypes differs from AllInnerTypes by adding Other and leaving out CheckList and
    /// Document.
    /// </summary>
    public static class RecordTypeHelper
    {
        // Static list of all Inner Types, that we currently support.
        public static ObservableCollection<RecordInnerType> AllInnerTypes { get; private set; } = new ObservableCollection<RecordInnerType>()
        {
                RecordInnerType.Passport,
                RecordInnerType.DriverLicence,
                RecordInnerType.IdentityCard,
                RecordInnerType.SocialSecurityCard,
                RecordInnerType.Aircraft,
                RecordInnerType.Card,
                RecordInnerType.BankAccount,
                RecordInnerType.Login,
                RecordInnerType.Database,
                RecordInnerType.SSHKey,
                RecordInnerType.SoftwareLicence,
                RecordInnerType.SecureNote,
                RecordInnerType.CheckList,
                RecordInnerType.Document,
        };

        // Static list of Inner Types for filtering
        public static ObservableCollection<RecordInnerType> AllFilterInnerTypes { get; private set; } = new ObservableCollection<RecordInnerType>()
        {
                RecordInnerType.Other,
                RecordInnerType.Passport,
                RecordInnerType.DriverLicence,
                RecordInnerType.IdentityCard,
                RecordInnerType.SocialSecurityCard,
                RecordInnerType.Aircraft,
                RecordInnerType.Card,
                RecordInnerType.BankAccount,
                RecordInnerType.Login,
                RecordInnerType.Database,
                RecordInnerType.SSHKey,
                RecordInnerType.SoftwareLicence,
                RecordInnerType.SecureNote,
        };
        // Static helping array with Vaults. Used for RecordTypeComponent "Vault"
        public static RecordOption[] VaultRecordOptions { get; private set; } = null;
        /// <summary>
        /// Template source for GetRecordCopyById; it must be assigned before any record is built,
        /// since its RecordTypes are searched by ID.
        /// </summary>
        public static UITypesSerializer UITypesSerializer;
        /// <summary>
        /// Expects r to be JSON with an integer record_type and a components object; the result's
        /// RpcRecord is rpc, and its vault selector is preset to vaultUUID when that vault is among
        /// the options.
        /// </summary>
        public static RecordType CreateRecordFromRpc(string r, VaultRecord rpc, string vaultUUID)
        {
            // First, parse JObject from raw plaintext r.
            var payloadList = JObject.Parse(r);
            // Get the record type ID
            var recordTypeId = payloadList.Value<int>("record_type");
            // Get RecordType instance from our current enumerated records
            var rt = RecordTypeHelper.GetRecordCopyById(vaultUUID, recordTypeId, rpc);
            // Fill components values of RecordType from JObject.
            rt.FillValuesFromJObject(payloadList);
            // return filled component
            return rt;
        }
        /// <summary>
        /// Same flow as the string overload but for raw plaintext; vaultName is passed on as the
        /// key matched against the vault options' values.
        /// </summary>
        public static RecordType CreateRecordFromRpc(PlaintextData_t r, VaultRecord rpc, string vaultName)
        {
            // Convert the UTF-8 plaintext bytes and parse JObject from them.
            var plaintextBytes = r.toUCharVector().ToArray();
            // The bytes are treated as UTF-8: they are converted to UTF-16 bytes and decoded as
            // UTF-16 to get the JSON text.
            var payloadList = JObject.Parse(Encoding.Unicode.GetString(Encoding.Convert(Encoding.UTF8, Encoding.Unicode, plaintextBytes)));
            var recordTypeId = payloadList.Value<int>("record_type");
            var rt = RecordTypeHelper.GetRecordCopyById(vaultName, recordTypeId, rpc);
            rt.FillValuesFromJObject(payloadList);
            return rt;
        }
        /// <summary>
        /// Builds a copy of recordTypeId whose TagsComponents holds the copy's existing tags plus
        /// each distinct tag from the payload's components.tags array; any parse, lookup or
        /// conversion failure is swallowed and null is returned. Only VaultUUID is read from vault.
        /// </summary>
        public static RecordType CreateTagsFromRpc(RpcVault vault, string tagpayload, VaultRecord record, int recordTypeId)
        {
            try
            {
                var TagsruPayloadList = JObject.Parse(tagpayload);
                RecordType rt = RecordTypeHelper.GetRecordCopyById(vault.VaultUUID, recordTypeId, record);
                var emptyTag = new List<TagsModelRpc>();
                if (rt.TagsComponents != null)
                {
                    // The copy's own list is reused and grown in place rather than copied.
                    emptyTag = rt.TagsComponents;
                }

                foreach (var component in TagsruPayloadList)
                {
                    if (component.Key == "components")
                    {
                        if (component.Value["tags"] != null)
                        {
                            // Reparses tagpayload to reach components.tags; the value must be an
                            // array convertible to TagsModelRpc objects, otherwise the exception
                            // ends in the catch below.
                            var FromPayloadTags = JObject.Parse(tagpayload).Value<JObject>("components").Property("tags").Value;
                            JArray parseResult = JArray.Parse(FromPayloadTags.ToString());

                            foreach (var componentItems in parseResult.ToObject<List<TagsModelRpc>>())
                            {
                                // Duplicates are checked against the growing list, so repeats
                                // inside the payload collapse too: existing [a] plus payload [a,
                                // b, b] gives [a, b].
                                if (emptyTag.Where(i => i.Tag == componentItems.Tag).Any() == false)
                                {
                                    // The icon color is derived from the tag name, and the record
                                    // and vault UUIDs come from the copy and its RpcRecord, not
                                    // from the payload.
                                    emptyTag.Add(new TagsModelRpc()
                                    {
                                        Tag = componentItems.Tag,
                                        TagIconColor = TagsToBrush.GetTagIconFromName(componentItems.Tag),
                                        RecordUUId = rt?.RecordUUID,
                                        VaultUUId = rt?.RpcRecord.VaultUUID,
                                    });
                                }
                            }
                        }
                    }
                }

                rt.TagsComponents = emptyTag;

                return rt;
            }
            catch (Exception)
            { }

            return null;
        }


        public static RecordType GetRecordCopyById(string vaultName, int recordTypeId, VaultRecord vaultRecord)
        {
            var record = GetRecordCopyById(vaultName, recordTypeId);
            record.RpcRecord = vaultRecord;
            return record;
        }

        /// <summary>
        /// Passes a null vault key, so the vault selector normally gets no preset value.
        /// </summary>
        public static RecordType GetRecordCopyById(int recordTypeId)
        {
            return GetRecordCopyById(null, recordTypeId);
        }

        /// <summary>
        /// Resets the options to an empty array; this also works as the first initialization.
        /// </summary>
        public static void ClearRecordOptions()
        {
            VaultRecordOptions = new RecordOption[0];
        }
        /// <summary>
        /// First throws InvalidOperationException when no template has this ID. The vault component
        /// goes in at index 1, so every template component from index 1 onward moves up one place.
        /// </summary>
        public static RecordType GetRecordCopyById(string vaultUUID, int recordTypeId, bool withFalseRpc = false)
        {
            RecordType rt = UITypesSerializer.RecordTypes.First(i => i.ID == recordTypeId).Copy();

            var components = rt.RecordComponents.ToList();
            // RecordOptions refers to the array current at this call; later adds or removes
            // replace VaultRecordOptions and do not reach this copy, but UpdateVaultOptionName
            // renames the shared option objects, and that does show here.
            components.Insert(1, new RecordComponent
            {
                Field = "vault",
                LocalizationKey = "VAULT",
                Type = "select",
                RecordOptions = VaultRecordOptions,
            });
            rt.RecordComponents = components.ToArray();
            // The selector is preset only when the vault is among the options, so a vault skipped
            // by AddInternalVaultRecordOption for viewer-level access stays unselected.
            if (VaultRecordOptions.Any(i => i.Value == vaultUUID))
            {
                rt.RecordComponents[1].Value = vaultUUID;
            }

            if (withFalseRpc)
            {
                // Gives the copy a placeholder RpcRecord whose RecordUUID is a fresh random GUID.
                rt.RpcRecord = new VaultRecord { RecordUUID = Guid.NewGuid().ToString() }; 
            }

            return rt;
        }

        /// <summary>
        /// Picks a subtitle from fixed component positions for each inner type and returns null
        /// when the chosen value is missing or the type has no subtitle. For records built by
        /// GetRecordCopyById, index 1 is the inserted vault selector, so these positions count it.
        /// </summary>
        public static string GetSubtitleIfExist(RecordType record)
        {
            switch (record.InnerType)
            {
                case RecordInnerType.SocialSecurityCard:
                    // Joins components 2 and 3 with a space when both are set; otherwise it
                    // returns whichever one is set.
                    if (record.RecordComponents[2].Value != null && record.RecordComponents[3].Value != null)
                    {
                        return record.RecordComponents[2].Value + " " + record.RecordComponents[3].Value;
                    }
                    else if (record.RecordComponents[2].Value != null)
                    {
                        return record.RecordComponents[2].Value.ToString();
                    }
                    else if (record.RecordComponents[3].Value != null)
                    {
                        return record.RecordComponents[3].Value.ToString();
                    }
                    else
                    {
                        return null;
                    }

                case RecordInnerType.Passport:
                case RecordInnerType.DriverLicence:
                case RecordInnerType.IdentityCard:
                case RecordInnerType.Aircraft:
                    if (record.RecordComponents[3].Value != null)
                    {
                        return record.RecordComponents[3].Value.ToString();
                    }
                    else
                    {
                        return null;
                    }

                case RecordInnerType.Card:
                    // Only a non-empty string counts; a non-string value becomes "" here and
                    // yields null.
                    if (!string.IsNullOrEmpty(((record.RecordComponents[4].Value) as string ?? "")))
                    {
                        if (record.RecordComponents[4].Value.ToString().Length > 8)
                        {
                            // Keeps the first and last four characters, so "4111111111111111"
                            // gives "4111********1111"; the last four are found by reversing,
                            // taking four and reversing back.
                            return record.RecordComponents[4].Value.ToString().Substring(0, 4) + "********" + record.RecordComponents[4].Value.ToString().ReverseToString().Substring(0, 4).ReverseToString();
                        }
                        else
                        {
                            // Values of eight characters or fewer are fully masked, so no
                            // characters show.
                            return "********";
                        }
                    }
                    else
                    {
                        return null;
                    }
                   
                case RecordInnerType.Database:
                case RecordInnerType.SSHKey:
                case RecordInnerType.SoftwareLicence:
                    if (record.RecordComponents[2].Value != null)
                    {
                        return record.RecordComponents[2].Value.ToString();
                    }
                    else
                    {
                        return null;
                    }

                case RecordInnerType.BankAccount:
                case RecordInnerType.Login:
                    if (record.RecordComponents[3].Value != null)
                    {

                        return record.RecordComponents[3].Value.ToString();
                    }
                    else
                    {
                        return null;
                    }

                // SecureNote, CheckList, Document and Other fall here and get no subtitle.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Every inner type not listed, such as Other, CheckList and Document, goes to AllItems.
        /// </summary>
        public static CategoryType InnerTypeToCategoryType(RecordInnerType recordInnerType)
        {
            switch (recordInnerType)
            {
                case RecordInnerType.Database:
                case RecordInnerType.SoftwareLicence:
                case RecordInnerType.SSHKey:
                case RecordInnerType.Login:
                    return CategoryType.Accounts;

                case RecordInnerType.Passport:
                case RecordInnerType.DriverLicence:
                case RecordInnerType.Aircraft:
                case RecordInnerType.IdentityCard:
                case RecordInnerType.SocialSecurityCard:
                    return CategoryType.PersonalInfo;

                case RecordInnerType.Card:
                case RecordInnerType.BankAccount:
                    return CategoryType.Payments;

                case RecordInnerType.SecureNote:
                    return CategoryType.SecureNotes;
                default:
                    return CategoryType.AllItems;
            }
        }

        /// <summary>
        /// Sets each component's Value to valueSource["components"][Field] as a string, and a field
        /// missing from components yields null. The vault component is skipped so the selection
        /// made by GetRecordCopyById survives, and components with no Field keep their value.
        /// </summary>
        public static void FillValuesFromJObject(this RecordType recordType, JObject valueSource)
        {
            foreach (var recordComponent in recordType.RecordComponents)
            {
                if (valueSource != null && recordComponent.Field != null && recordComponent.Field != "vault")
                {
                    recordComponent.Value = (string)valueSource["components"][recordComponent.Field];
                }
            }
        }

        /// <summary>
        /// Behaves like the JObject overload after parsing; malformed JSON throws from
        /// JObject.Parse.
        /// </summary>
        public static void FillValuesFromJObject(this RecordType recordType, string value)
        {
            var valueSource = JObject.Parse(value);

            foreach (var recordComponent in recordType.RecordComponents)
            {
                if (valueSource != null && recordComponent.Field != null && recordComponent.Field != "vault")
                {
                    recordComponent.Value = (string)valueSource["components"][recordComponent.Field];
                }
            }
        }

        /// <summary>
        /// Must run before the first add or record build, since VaultRecordOptions starts null.
        /// </summary>
        public static void InitializeInternalVaultRecordOptionsArray()
        {
            VaultRecordOptions = new RecordOption[0];
        }

        /// <summary>
        /// Adds the vault unless its RpcVault has no name, its UUID is already listed, or
        /// PermissionMaskHelper.ViewerOrLowerAccess is true for its mask; the option label is
        /// vault.Name.
        /// </summary>
        public static void AddInternalVaultRecordOption(Vault vault)
        {
            if (string.IsNullOrEmpty(vault.RpcVault?.Name))
            {
                return;
            }

            if (VaultRecordOptions.FirstOrDefault((cur) => cur.Value == vault.VaultUUID) != null)
            {
                return;
            }

            if (!PermissionMaskHelper.ViewerOrLowerAccess(vault.RpcVault.PermissiomMask))
            {
                VaultRecordOptions = VaultRecordOptions.Append(new RecordOption
                {
                    Value = vault.VaultUUID,
                    LocalizationKey = vault.Name
                }).ToArray();
            }
        }
        /// <summary>
        /// Like the Vault overload but without the permission check, so any named vault not yet
        /// listed is added.
        /// </summary>
        public static void AddInternalVaultRecordOption(string vaultName, string vaultUUID)
        {
            if (string.IsNullOrEmpty(vaultName))
            {
                return;
            }

            if (VaultRecordOptions.FirstOrDefault((cur) => cur.Value == vaultUUID) != null)
            {
                return;
            }

            VaultRecordOptions = VaultRecordOptions.Append(new RecordOption
            {
                Value = vaultUUID,
                LocalizationKey = vaultName
            }).ToArray();
        }

        /// <summary>
        /// Removes by UUID, but only for a vault whose RpcVault has a name; each option's Value is
        /// compared through ToString.
        /// </summary>
        internal static void RemoveInternalVaultRecordOption(Vault vault)
        {
            if (string.IsNullOrEmpty(vault.RpcVault?.Name))
            {
                return;
            }

            VaultRecordOptions = VaultRecordOptions.Where((cur) => cur.Value.ToString() != vault.VaultUUID).ToArray();
        }
        
        /// <summary>
        /// Keeps every option whose Value text differs from vaultUUID; an unknown UUID leaves the
        /// contents unchanged.
        /// </summary>
        internal static void RemoveInternalVaultRecordOption(string vaultUUID)
        {
            VaultRecordOptions = VaultRecordOptions.Where((cur) => cur.Value.ToString() != vaultUUID).ToArray();
        }

        /// <summary>
        /// Renames the option object in place, so vault selectors already built by
        /// GetRecordCopyById show the new name too; an empty name or an unknown UUID does nothing.
        /// </summary>
        internal static void UpdateVaultOptionName(string newName, string vaultUUID)
        {
            if (string.IsNullOrEmpty(newName))
            {
                return;
            }

            var option = VaultRecordOptions.FirstOrDefault(i => i.Value == vaultUUID);
            
            if (option is not null)
            {
                option.LocalizationKey = newName;
            }
        }
    }
}
