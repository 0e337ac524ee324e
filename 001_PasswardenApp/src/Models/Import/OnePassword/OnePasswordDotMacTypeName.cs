/*
 * Converts a mail-account item with membership, storage and renewal fields into a secure-note
 * record, writing every field as a labelled entry through PutNotes.
 */
using RpcClientExtended.DataObjects;
using Newtonsoft.Json;
namespace Passwarden.App.Models.Import.OnePassword
{
    public class OnePasswordDotMacTypeName : ImportBase
    {
        [JsonProperty("notesPlain")]
        public string NotesPlain { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("member_name")]
        public string MemberName { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
        [JsonProperty("idisk_storage")]
        public string IdiskStorage { get; set; }
        /// <summary>
        /// The renewal date arrives split into separate day, month and year keys.
        /// </summary>
        [JsonProperty("renewal_date_dd")]
        public string RenewalDateDD { get; set; }
        [JsonProperty("renewal_date_mm")]
        public string RenewalDateMM { get; set; }
        [JsonProperty("renewal_date_yy")]
        public string RenewalDateYY { get; set; }
        [JsonProperty("renewal_date")]
        public string RenewalDate { get; set; }
        [JsonProperty("activation_key")]
        public string ActivationKey { get; set; }
        public override RecordType Convert(RpcVault vault)
        {

            RecordType = syncService.CreateNewLocalRecord(vault,RecordType.secureNote);
  
            // ComposeDate receives the parts in day, month, year order, and its result is stored
            // under the "Renewal date" label. Notes stays last.
            PutNotes(("Email", Email), ("Member name", MemberName), ("Password", Password), ("Idisk storage", IdiskStorage),("Renewal date",ComposeDate(RenewalDateDD,RenewalDateMM,RenewalDateYY)), ("Activation Key", ActivationKey), ("Notes", NotesPlain));
            return RecordType;
        }
           
        
    }
}
