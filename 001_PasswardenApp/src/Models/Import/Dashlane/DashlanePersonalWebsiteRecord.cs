using Newtonsoft.Json;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Dashlane
{
    /// <summary>
    /// Desrializable class that's formed from json file that Dashlane exported.
    /// </summary>
    public class DashlanePersonalWebsiteRecord : ImportBase
    {
        #region  Properties
        /// <summary>
        /// Matching the 'Name' entry from Dashlane's export.
        /// </summary>
        [JsonProperty("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Matching the 'PersonalNote' entry from Dashlane's export.
        /// </summary>
        [JsonProperty("PersonalNote")]
        public string PersonalNote { get; set; }

        /// <summary>
        /// Matching the 'Website' entry from Dashlane's export.
        /// </summary>
        [JsonProperty("Website")]
        public string Website { get; set; }
        #endregion
        /// <summary>
        /// Converts Dashlane's entries to Passwarden's equivalent
        /// </summary>
        /// <param name="vault">The vault</param>
        /// <returns>A Passwarden.App.Record object</returns>
        public override RecordType Convert(RpcVault vault)
        {
            //Creating the new secure note record
            RecordType = syncService.CreateNewLocalRecord(vault, RecordType.secureNote);

            //Setting title
            SetTitle(Name);

            //Putting notes for: PersonalNote,Website
            PutNotes(("Website", Website), ("Personal Note", PersonalNote));
            
            // Website and personal note have no dedicated slot on a secure note, so both are
            // written into the notes under their labels.
            return RecordType;
        }
    }
}
