using CsvHelper.Configuration.Attributes;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Dashlane.NewDashlaneImport
{
    /// <summary>
    /// Deseriable class that's formed from csv file that Dashlane exported
    /// </summary>
    public class DashlaneImportCSV : ImportBase
    {
        #region CSV Properties
        /// <summary>
        /// Matching the 'name' entry from Dashlane's export.
        /// </summary> 
        [Name("name")]
        public string Name { get; set; }

        /// <summary>
        /// Matching the 'Title' entry from Dashlane's export.
        /// </summary>      
        [Name("Title")]
        public string Title { get; set; }

        /// <summary>
        /// Matching the 'URL' entry from Dashlane's export.
        /// </summary>
        [Name("URL")]
        public string URL { get; set; }

        /// <summary>
        /// Matching the 'Username' entry from Dashlane's export.
        /// </summary>
        [Name("Username")]
        public string Username { get; set; }

        /// <summary>
        /// Matching the 'Password' entry from Dashlane's export.
        /// </summary>
        [Name("Password")]
        public string Password { get; set; }

        /// <summary>
        /// Matching the 'Notes' entry from Dashlane's export.
        /// </summary>
        [Name("Notes")]
        public string Notes { get; set; }

        /// <summary>
        /// Matching the 'OTPAuth' entry from Dashlane's export.
        /// </summary>
        [Name("OTPAuth")]
        public string OTPAuth { get; set; }
        #endregion

        /// <summary>
        /// Converts Dashlane's entries to Passwarden's equivalent
        /// </summary>
        /// <param name="vault">The vault</param>
        /// <returns>A Passwarden.App.Record object</returns>
        public override RecordType Convert(RpcVault vault)
        {
            // Each CSV row becomes one login record; the 'name' column is read but not placed
            // anywhere.
            RecordType = syncService.CreateNewLocalRecord(vault,RecordType.Login);
            
            SetTitle(Title);
            PutValue("url",URL);
            PutValue("username",Username);
            PutValue("password", Password);
            // When an OTP value is present it is appended on a new line after the notes. With
            // Notes null the result begins with the line break, for example "\r\nOTPAuth : abc".
            if (OTPAuth == null)
                PutValue("notes", Notes);
            else
                PutValue("notes", Notes + "\r\nOTPAuth : " + OTPAuth);
            
            return RecordType;
        }
    }
    /// <summary>
    /// Same columns and mapping as DashlaneImportCSV, kept as a separate type so each can be bound
    /// to its own CSV file.
    /// </summary>
    public class DashlaneImportCSVCredentials : ImportBase
    {
        #region CSV Properties
        /// <summary>
        /// Matching the 'name' entry from Dashlane's export.
        /// </summary> 
        [Name("name")]
        public string Name { get; set; }

        /// <summary>
        /// Matching the 'Title' entry from Dashlane's export.
        /// </summary>      
        [Name("Title")]
        public string Title { get; set; }

        /// <summary>
        /// Matching the 'URL' entry from Dashlane's export.
        /// </summary>
        [Name("URL")]
        public string URL { get; set; }

        /// <summary>
        /// Matching the 'Username' entry from Dashlane's export.
        /// </summary>
        [Name("Username")]
        public string Username { get; set; }

        /// <summary>
        /// Matching the 'Password' entry from Dashlane's export.
        /// </summary>
        [Name("Password")]
        public string Password { get; set; }

        /// <summary>
        /// Matching the 'Notes' entry from Dashlane's export.
        /// </summary>
        [Name("Notes")]
        public string Notes { get; set; }

        /// <summary>
        /// Matching the 'OTPAuth' entry from Dashlane's export.
        /// </summary>
        [Name("OTPAuth")]
        public string OTPAuth { get; set; }
        #endregion

        /// <summary>
        /// Converts Dashlane's entries to Passwarden's equivalent
        /// </summary>
        /// <param name="vault">The vault</param>
        /// <returns>A Passwarden.App.Record object</returns>
        public override RecordType Convert(RpcVault vault)
        {
            RecordType = syncService.CreateNewLocalRecord(vault, RecordType.Login);

            SetTitle(Title);
            PutValue("url", URL);
            PutValue("username", Username);
            PutValue("password", Password);
            // Same OTP handling as above: the notes are kept and "OTPAuth : value" is added on its
            // own line.
            if (OTPAuth == null)
                PutValue("notes", Notes);
            else
                PutValue("notes", Notes + "\r\nOTPAuth : " + OTPAuth);

            return RecordType;
        }
    }
    
}
