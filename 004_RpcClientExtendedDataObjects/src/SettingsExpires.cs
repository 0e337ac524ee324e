/*
 * Holds password-expiry settings exchanged as JSON: frequency, every, and the password change date
 * as a nullable unsigned number. The expiration date has no JSON key, so it stays null after
 * deserialization until other code assigns it. Every setter goes through Set so bound views hear
 * of changes.
 */
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using System;

namespace RpcClientExtended.DataObjects
{
    
    
    [JsonObject(MemberSerialization.OptIn)]
    public class SettingsExpires : ViewModelBase
    {
        int? frequency;
        int? every;
        ulong? password_change_date_unix;
        DateTime? password_expiration_date;


        [JsonProperty("frequency")]
        public int? Frequency
        {
            get => frequency;
            set => Set(ref frequency, value);
        }
        [JsonProperty("every")]
        public int? Every
        {
            get => every;
            set => Set(ref every, value);
        }
        /// <summary>
        /// The JSON key lacks the _unix suffix of the property name, so renaming the property does
        /// not change the serialized key.
        /// </summary>
        [JsonProperty("password_change_date")]
        public ulong? Password_change_date_unix
        {
            get => password_change_date_unix;
            set => Set(ref password_change_date_unix, value);
        }

        [JsonIgnore]
        public DateTime? Password_expiration_date
        {
            get => password_expiration_date;
            set => Set(ref password_expiration_date, value);
        }

        [JsonIgnore]
        public bool IsInDesignMode { get; }
    }



}
