using System;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Kind of record. The numbers are stored and sent over the wire, so existing values must keep
    /// their numbers.
    /// </summary>
    [Serializable]
    public enum RecordInnerType
    {
        /// <summary>
        /// Negative values are not real record kinds. ALL_TYPES is the "any kind" choice and UKNOWN
        /// means the kind could not be told.
        /// </summary>
        ALL_TYPES = -2,
        UKNOWN = -1,
        ID_CARD = 0,
        PASSPORT = 1,
        DRIVERS_LICENSE = 2,
        CONTACTS = 3,
        SOCIAL_SECURITY_NUMBER = 4,
        CREDIT_CARD = 5,
        BANK_ACCOUNT = 6,
        RECORD_TYPE_LOGIN = 7,
        SOFTWARE_LICENSE = 8,
        EMAIL_ACCOUNT = 9,
        /// <summary>
        /// There is no value 10. The numbers run 9, then 11, so this enum cannot be treated as one
        /// unbroken range.
        /// </summary>
        WIFI = 11,
        SECURE_NOTES = 12,
        VAULT = 13,
        IMPORT = 14,
    }
}
