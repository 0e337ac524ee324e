using Newtonsoft.Json;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Dashlane
{
    /// <summary>
    /// Desrializable class that's formed from json file that Dashlane exported.
    /// </summary>
    public class DashlanePhoneRecord : ImportBase
    {
        #region Properties
        /// <summary>
        /// Matching the 'name' entry from Dashlane's export.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Matching the 'name 1' entry from Dashlane's export.
        /// </summary>
        [JsonProperty("name 1")]
        public string Name1 { get; set; }

        /// <summary>
        /// Matching the 'name 2' entry from Dashlane's export.
        /// </summary>
        [JsonProperty("name 2")]
        public string Name2 { get; set; }

        /// <summary>
        /// Matching the 'number' entry from Dashlane's export.
        /// </summary>
        [JsonProperty("number")]
        public string Number { get; set; }

        /// <summary>
        /// Matching the 'type' entry from Dashlane's export.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }
        #endregion
        /// <summary>
        /// Converts Dashlane's entries to Passwarden's equivalent
        /// </summary>
        /// <param name="vault">The vault</param>
        /// <returns>A Passwarden.App.Record object</returns>
        public override RecordType Convert(RpcVault vault)
        {
            // A phone entry has no record type of its own, so it is stored as personal info with
            // the number and its type kept in the notes.
            RecordType = syncService.CreateNewLocalRecord(vault,RecordType.identity);
            // Title falls back from name, to both name parts joined by a space, to one part, to
            // the default title. For example "Ann" and "Lee" give "Ann Lee".
            if (Name != null)
            {
                SetTitle(Name);
            }
            else
            {
                if (Name1 != null || Name2 != null)
                {
                    if (Name1 != null && Name2 != null)
                    {
                        SetTitle(Name1 + " " + Name2);
                    }
                    else if (Name1 != null)
                    {
                        SetTitle(Name1);
                    }
                    else if (Name2 != null)
                    {
                        SetTitle(Name2);
                    }
                }
                else
                {
                    SetTitle();
                }
            }
            // Name parts are written even when the title came from Name, so first and last name
            // are kept separately whichever title was chosen.
            PutValue("first_name",Name1);
            PutValue("last_name",Name2);
            PutNotes(("Number", Number), ("Type", Type));
            return RecordType;
        }
    }
}
