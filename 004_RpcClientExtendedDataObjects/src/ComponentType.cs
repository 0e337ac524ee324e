using System;

namespace RpcClientExtended.DataObjects
{
    /// <summary>
    /// Kind of a form field. The numbers are part of the serialized data, so existing values must
    /// not be renumbered.
    /// </summary>
    [Serializable]
    public enum ComponentType
    {
        /// <summary>
        /// Zero, the default value of the enum, when no kind is set.
        /// </summary>
        UNKNOWN = 0,
        TEXT = 1,
        PASSWORD = 2,
        URL = 3,
        DROP_DOWN = 4,
        TEXT_EDIT = 5,
        NUMBER = 6,
        DATE_PICK = 7,
        PHONE = 8,
        EMAIL = 9,
        BANK_CARD = 10,
        TAGS = 11,

        /// <summary>
        /// Names the app uses for the kinds above; each alias keeps the number of the member it
        /// names.
        /// </summary>
        SELECT = DROP_DOWN,
        Dropdown = DROP_DOWN,
        TEXT_AREA = TEXT_EDIT,
        DATE = DATE_PICK,
        Datepicker = DATE_PICK,

        /// <summary>
        /// Kinds with no older member. NUMBERS differs from NUMBER: the edit grid draws a hidden
        /// NUMBERS field as a password box.
        /// </summary>
        COLOR = 12,
        NUMBERS = 13,
        SETTINGS = 14,
        PADLOCK = 15,
    }
}
