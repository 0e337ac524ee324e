using Newtonsoft.Json;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Dashlane
{
    /// <summary>
    /// Desrializable class that's formed from json file that Dashlane exported.
    /// </summary>
    public class DashlanePaymentmeansCreditcardRecord : ImportBase
    {
        #region Properties
        /// <summary>
        /// Matching the 'bank' entry from Dashlane's export.
        /// </summary>
        [JsonProperty("bank")]
        public string Bank { get; set; }

        /// <summary>
        /// Matching the 'cardNumber' entry from Dashlane's export.
        /// </summary>
        [JsonProperty("cardNumber")]
        public string CardNumber { get; set; }

        /// <summary>
        /// Matching the 'owner' entry from Dashlane's export. 
        /// </summary>
        [JsonProperty("owner")]
        public string Owner { get; set; }
        #endregion
        /// <summary>
        /// Converts Dashlane's entries to Passwarden's equivalent
        /// </summary>
        /// <param name="vault">The vault</param>
        /// <returns>A Passwarden.App.Record object</returns>
        public override RecordType Convert(RpcVault vault)
        {
            //Creating the new credit card record
            RecordType = syncService.CreateNewLocalRecord(vault,(int)RecordInnerType.CREDIT_CARD);

            //Setting title 
            SetTitle();

            //Putting the bank into the new records
            PutValue("bank_name",Bank);

            //Putting the owner
            PutValue("cardholder_name",Owner);
            
            //Putting the card number
            PutValue("card_number", CardNumber);
            
            // The returned record is the same object held in RecordType, so callers and the base
            // helpers see the one instance filled in above.
            return RecordType;
        }
    }
}
