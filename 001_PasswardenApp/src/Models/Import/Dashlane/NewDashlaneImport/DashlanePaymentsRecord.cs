using CsvHelper.Configuration.Attributes;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Dashlane.NewDashlaneImport
{
    /// <summary>
    /// Deseriable class that's formed from csv file that Dashlane exported
    /// </summary>
    public class DashlanePaymentsRecord : ImportBase
    {
        #region CSV Properties

        /// <summary>
        /// Matching the 'type' entry from Dashlane's export.
        /// </summary>      
        [Name("type")]
        public string Type { get; set; }

        /// <summary>
        /// Matching the 'account_name' entry from Dashlane's export.
        /// </summary>      
        [Name("account_name")]
        public string AccountName { get; set; }

        /// <summary>
        /// Matching the 'account_holder' entry from Dashlane's export.
        /// </summary>      
        [Name("account_holder")]
        public string AccountHolder { get; set; }

        /// <summary>
        /// Matching the 'cc_number' entry from Dashlane's export.
        /// </summary>      
        [Name("cc_number")]
        public string CCNumber { get; set; }

        /// <summary>
        /// Matching the 'code' entry from Dashlane's export.
        /// </summary>      
        [Name("code")]
        public string Code { get; set; }

        /// <summary>
        /// Matching the 'expiration_month' entry from Dashlane's export.
        /// </summary>      
        [Name("expiration_month")]
        public string ExpirationMonth { get; set; }
        /// <summary>
        /// Matching the 'expiration_year' entry from Dashlane's export.
        /// </summary>      
        [Name("expiration_year")]
        public string ExpirationYear { get; set; }

        /// <summary>
        /// Matching the 'routing_number' entry from Dashlane's export.
        /// </summary>      
        [Name("routing_number")]
        public string RoutingNumber { get; set; }

        /// <summary>
        /// Matching the 'account_number' entry from Dashlane's export.
        /// </summary>      
        [Name("account_number")]
        public string AccountNumber { get; set; }

        /// <summary>
        /// Matching the 'country' entry from Dashlane's export.
        /// </summary>      
        [Name("country")]
        public string Country { get; set; }
        /// <summary>
        /// Matching the 'issuing_bank' entry from Dashlane's export.
        /// </summary>      
        [Name("issuing_bank")]
        public string IssuingBank { get; set; }
        #endregion CSV Properties

        public override RecordType Convert(RpcVault vault)
        {
            try
            {
                // Only "bank" and "credit_card" create records; any other type returns RecordType
                // unchanged, null on a fresh instance.
                switch (Type)
                {
                    case "bank":
                        RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.BANK_ACCOUNT);
                        SetTitle(AccountName);
                        PutValue("name_on_account", AccountHolder);
                        PutValue("routing_number", RoutingNumber);
                        PutValue("account_number", AccountNumber);
                        PutValue("bank_name", IssuingBank);
                        // Card fields have no slot on a bank account, so they are kept in the
                        // notes.
                        PutNotes(("CCNumber: ", CCNumber), ("Code: ", Code), ("ExpirationMonth", ExpirationMonth), ("ExpirationYear", ExpirationYear),
                            ("country", Country));
                        break;
                    case "credit_card":
                        RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.CREDIT_CARD);
                        SetTitle(AccountName);
                        PutValue("cardholder_name", AccountHolder);
                        PutValue("card_number", CCNumber);
                        PutValue("security_code", Code);
                        // An expiration date is composed only when both month and year are
                        // present; otherwise both stay in the notes as text.
                        if (ExpirationMonth != null && ExpirationYear != null)
                        {
                            // A parse failure is swallowed here so a bad date leaves the card
                            // without an expiry but still imports the rest.
                            try { PutValue("expiration_date", TryParseStringToDate(ComposeDate(ExpirationMonth, ExpirationYear))); }
                            catch (System.Exception) { }
                            PutNotes(("routing_number", RoutingNumber), ("account_number", AccountNumber),
                            ("country", Country), ("issuing_bank", IssuingBank));
                        }
                        else
                        {
                            PutNotes(("ExpirationMonth: ", ExpirationMonth), ("ExpirationYear", ExpirationYear), ("routing_number", RoutingNumber), ("account_number", AccountNumber),
                            ("country", Country), ("issuing_bank", IssuingBank));
                        }
                        break;
                }
                return RecordType;
            }
            catch (System.Exception)
            {
                return null;
            }

        }
    }
}
