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
    }
}
