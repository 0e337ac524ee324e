using CsvHelper.Configuration.Attributes;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Dashlane.NewDashlaneImport
{
    /// <summary>
    /// Deseriable class that's formed from csv file that Dashlane exported
    /// </summary>
    public class DashlaneCredentialsRecord : ImportBase
    {
        #region CSV PROPERTIES

        /// <summary>
        /// Matching the 'username' entry from Dashlane's export.
        /// </summary>      
        [Name("username")]
        public string Username { get; set; }

        /// <summary>
        /// Matching the 'username2' entry from Dashlane's export.
        /// </summary>      
        [Name("username2")]
        public string Username2 { get; set; }

        /// <summary>
        /// Matching the 'username3' entry from Dashlane's export.
        /// </summary>      
        [Name("username3")]
        public string Username3 { get; set; }

        /// <summary>
        /// Matching the 'title' entry from Dashlane's export.
        /// </summary>      
        [Name("title")]
        public string Title { get; set; }

        /// <summary>
        /// Matching the 'password' entry from Dashlane's export.
        /// </summary>
        [Name("password")]
        public string Password { get; set; }

        /// <summary>
        /// Matching the 'note' entry from Dashlane's export.
        /// </summary>
        [Name("note")]
        public string Note { get; set; }

        /// <summary>
        /// Matching the 'url' entry from Dashlane's export.
        /// </summary>
        [Name("url")]
        public string Url { get; set; }

        /// <summary>
        /// Matching the 'category' entry from Dashlane's export.
        /// </summary>
        [Name("category")]
        public string Category { get; set; }

        /// <summary>
        /// Matchign the 'otpSecret' entry from Dashlane's export.
        /// </summary>
        [Name("otpSecret")]
        public string OtpSecret { get; set; }
        #endregion CSV PROPERTIES

        /// <summary>
        /// Any exception while building the record returns null instead, so callers must skip null
        /// results rather than abort the whole import.
        /// </summary>
        public override RecordType Convert(RpcVault vault)
        {
            try
            {
                RecordType = syncService.CreateNewLocalRecord(vault, RecordType.Login);
                SetTitle(Title);
                // The 'username' column goes to the email slot and 'username2' to the username
                // slot; a third username has no slot and goes to the notes.
                PutValue("email", Username);
                PutValue("username", Username2);
                PutValue("password", Password);
                PutValue("url", Url);
                PutNotes(("Username3", Username3), ("Category", Category), ("OtpSecret", OtpSecret), ("Note", Note));
                return RecordType;
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
