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

        /// <summary>
        /// Names the app uses for the kinds above. Each alias keeps the number of the member it
        /// names, so a kind's number is also the id of its record template.
        /// </summary>
        All = ALL_TYPES,
        Other = ALL_TYPES,
        InnerUnknown = UKNOWN,
        Identity = ID_CARD,
        IdentityCard = ID_CARD,
        Passport = PASSPORT,
        Driver_License = DRIVERS_LICENSE,
        DriverLicence = DRIVERS_LICENSE,
        Contact = CONTACTS,
        Social_Security = SOCIAL_SECURITY_NUMBER,
        SocialSecurityCard = SOCIAL_SECURITY_NUMBER,
        Card = CREDIT_CARD,
        Bank_Account = BANK_ACCOUNT,
        BankAccount = BANK_ACCOUNT,
        Login = RECORD_TYPE_LOGIN,
        License = SOFTWARE_LICENSE,
        SoftwareLicence = SOFTWARE_LICENSE,
        Email = EMAIL_ACCOUNT,
        Wifi = WIFI,
        Note = SECURE_NOTES,
        SecureNote = SECURE_NOTES,
        Vault = VAULT,
        Import = IMPORT,
        ImportMaster = IMPORT,

        /// <summary>
        /// Kinds with no older member. Credit_Card gets its own number because the add-icon
        /// converters switch on Card and Credit_Card side by side; Card is the credit card kind.
        /// </summary>
        Credit_Card = 15,
        Aircraft = 16,
        Database = 17,
        SSHKey = 18,
        CheckList = 19,
        Document = 20,
        Organization = 22,
        InvalidData = 23,
    }
}
