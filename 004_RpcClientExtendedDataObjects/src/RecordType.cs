using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// App-side record: a template from <see cref="UITypesSerializer"/> (id, category, kind, icon
    /// and components) plus, once filled, the values of one record and its server copy RpcRecord.
    /// Only the template part is serialized; the server never sees this type.
    /// </summary>
    public class RecordType : StorageCapable
    {
        /// <summary>
        /// Template ids used by the importers. A template id is the number of its RecordInnerType.
        /// </summary>
        public const int identity = (int)RecordInnerType.CONTACTS;
        public const int driver = (int)RecordInnerType.DRIVERS_LICENSE;
        public const int Login = (int)RecordInnerType.RECORD_TYPE_LOGIN;
        public const int emailAccount = (int)RecordInnerType.EMAIL_ACCOUNT;
        public const int secureNote = (int)RecordInnerType.SECURE_NOTES;

        /// <summary>
        /// Template ids by name, for callers that cast to int.
        /// </summary>
        public enum TypeEnum
        {
            Passport = (int)RecordInnerType.PASSPORT,
            Note = (int)RecordInnerType.SECURE_NOTES,
        }

        [JsonProperty("icon_key")]
        string iconKey;

        /// <summary>
        /// Template id, the "record_type" of the payload.
        /// </summary>
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("category_id")]
        public ulong CategoryID { get; set; }

        [JsonProperty("inner_type")]
        public RecordInnerType InnerType { get; set; }

        [JsonProperty("components")]
        public RecordComponent[] RecordComponents { get; set; }

        /// <summary>
        /// Icon picked in the "select_icon" component if any, else the template's icon. For logins
        /// it is the service name the favicon is loaded for.
        /// </summary>
        [JsonIgnore]
        public string IconKey
        {
            get
            {
                var selected = GetComponentValue("select_icon");
                return string.IsNullOrEmpty(selected) ? iconKey : selected;
            }
        }

        /// <summary>
        /// Server copy of the record (encrypted payload, ids, revision).
        /// </summary>
        [JsonIgnore]
        public VaultRecord RpcRecord { get; set; }

        [JsonIgnore]
        public List<TagsModelRpc> TagsComponents { get; set; }

        [JsonIgnore]
        public string RecordUUID
        {
            get { return RpcRecord?.RecordUUID; }
        }

        /// <summary>
        /// Encrypted payload of RpcRecord.
        /// </summary>
        [JsonIgnore]
        public string Payload
        {
            get { return RpcRecord?.PayLoad; }
        }

        [JsonIgnore]
        public bool IsSynced
        {
            get { return RpcRecord?.IsSynced ?? false; }
            set { if (RpcRecord != null) RpcRecord.IsSynced = value; }
        }

        [JsonIgnore]
        public bool StoredWithError
        {
            get { return RpcRecord?.StoredWithError ?? false; }
            set { if (RpcRecord != null) RpcRecord.StoredWithError = value; }
        }

        [JsonIgnore]
        public Action DataUpdated { get; set; }

        [JsonIgnore]
        public DateTime CreatedDateTime
        {
            get { return UITypesSerializer.UnixTimeStampToDateTime(RpcRecord?.CreatedAtUnix ?? 0); }
        }

        [JsonIgnore]
        public DateTime UpdatedDateTime
        {
            get { return UITypesSerializer.UnixTimeStampToDateTime(RpcRecord?.UpdatedAtUnix ?? 0); }
        }

        /// <summary>
        /// Deep copy of the template: components and options are new objects, and RpcRecord a copy
        /// of its server fields, so an edit copy reads the record's payload without writing to
        /// it; tags and the DataUpdated handler are not copied.
        /// </summary>
        public RecordType Copy()
        {
            var copy = new RecordType
            {
                iconKey = iconKey,
                ID = ID,
                CategoryID = CategoryID,
                InnerType = InnerType,
                RecordComponents = RecordComponents?.Select(c => c?.Copy()).ToArray(),
            };
            if (RpcRecord != null)
            {
                copy.RpcRecord = new VaultRecord();
                copy.RpcRecord.MemberClone(RpcRecord);
            }
            return copy;
        }

        /// <summary>
        /// Value of the "mail_provider" component of an email account, used as its favicon key.
        /// </summary>
        public string GetMailProvider()
        {
            return GetComponentValue("mail_provider");
        }

        /// <summary>
        /// Sets each component's Value from valueSource["components"][Field]; the "vault"
        /// component keeps its value, and a field missing from the source becomes null.
        /// </summary>
        public void FillValuesFromJObject(JObject valueSource)
        {
            if (valueSource == null || RecordComponents == null)
            {
                return;
            }

            var components = valueSource["components"] as JObject;

            foreach (var component in RecordComponents)
            {
                if (component?.Field == null || component.Field == "vault")
                {
                    continue;
                }

                var token = components?[component.Field];
                component.Value = token is JValue value ? (string)value : token?.ToString(Formatting.None);
            }
        }

        /// <summary>
        /// Takes the server state of source into this record: its RpcRecord fields and, when set,
        /// its tags. Components and DataUpdated stay as they are.
        /// </summary>
        public void MemberClone(RecordType source)
        {
            if (source == null || ReferenceEquals(source, this))
            {
                return;
            }

            if (RpcRecord == null)
            {
                RpcRecord = source.RpcRecord;
            }
            else
            {
                RpcRecord.MemberClone(source.RpcRecord);
            }

            if (source.TagsComponents != null)
            {
                TagsComponents = source.TagsComponents;
            }
        }

        /// <summary>
        /// As MemberClone(source), then refills the values from the payload decrypted with
        /// cryptoDelegate(payload, vaultUUID).
        /// </summary>
        public void MemberClone(RecordType source, Func<string, string, string> cryptoDelegate)
        {
            MemberClone(source);

            if (cryptoDelegate != null && !string.IsNullOrEmpty(Payload))
            {
                FillValuesFromJObject(JObject.Parse(cryptoDelegate(Payload, RpcRecord.VaultUUID)));
            }
        }

        void CustomDeepClonable.MemberClone(CustomDeepClonable clonable)
        {
            MemberClone(clonable as RecordType);
        }

        void CustomDeepClonable.MemberClone(CustomDeepClonable clonable, Func<string, string, string> cryptoDelegate)
        {
            MemberClone(clonable as RecordType, cryptoDelegate);
        }

        string GetComponentValue(string field)
        {
            return RecordComponents?.FirstOrDefault(c => c?.Field == field)?.Value?.ToString();
        }
    }
}
