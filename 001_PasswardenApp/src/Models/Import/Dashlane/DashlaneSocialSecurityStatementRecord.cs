using Newtonsoft.Json;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Dashlane
{
    /// <summary>
    /// Desrializable class that's formed from json file that Dashlane exported.
    /// </summary>
    public class DashlaneSocialSecurityStatementRecord : ImportBase
    {
        #region Properties
        /// <summary>
        /// Matching the 'DateOfBirth' entry from Dashlane's export.
        /// </summary>
        [JsonProperty("DateOfBirth")]
        public string DateOfBirth { get; set; }

        /// <summary>
        /// Matching the 'LinkedIdentity' entry from Dashlane's export.
        /// </summary>
        [JsonProperty("LinkedIdentity")]
        public string LinkedIdentity { get; set; }

        /// <summary>
        /// Matching the 'PersonalNote' entry from Dashlane's export.
        /// </summary>
        [JsonProperty("PersonalNote")]
        public string PersonalNote { get; set; }

        /// <summary>
        /// Matching the 'Sex' entry from Dashlane's export.
        /// </summary>
        [JsonProperty("Sex")]
        public string Sex { get; set; }

        /// <summary>
        /// Matching the 'SocialSecurityFullname' entry from Dashlane's export.
        /// </summary>
        [JsonProperty("SocialSecurityFullname")]
        public string SocialSecurityFullname { get; set; }

        /// <summary>
        /// Matching the 'SocialSecurityNumber' entry from Dashlane's export.
        /// </summary>
        [JsonProperty("SocialSecurityNumber")]
        public string SocialSecurityNumber { get; set; }
        #endregion
        /// <summary>
        /// Converts Dashlane's entries to Passwarden's equivalent
        /// </summary>
        /// <param name="vault">The vault</param>
        /// <returns>A Passwarden.App.Record object</returns>
        public override RecordType Convert(RpcVault vault)
        {
            //Creating the new social security record
            RecordType = syncService.CreateNewLocalRecord(vault,(int)RecordInnerType.SOCIAL_SECURITY_NUMBER);

            //Setting the title
            SetTitle();

            //Putting required values
            PutValue("social_security_number", SocialSecurityNumber);
            // Sex goes through DefineGender and the date of birth through TryParseStringToDate
            // before storing, so the raw export text is not written into those fields as is.
            PutValue("full_name", SocialSecurityFullname);
            PutValue("gender",DefineGender(Sex));
            PutValue("date_of_birth", TryParseStringToDate(DateOfBirth));
            // The personal note goes into the notes field directly here rather than through
            // PutNotes.
            PutValue("notes",PersonalNote);
            return RecordType;
        }
    }
}
