using CsvHelper.Configuration.Attributes;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Dashlane.NewDashlaneImport
{
    /// <summary>
    /// Deseriable class that's formed from csv file that Dashlane exported
    /// </summary>
    public class DashlaneSecureNotesRecord : ImportBase
    {
        #region CSV Properties

        /// <summary>
        /// Matching the 'title' entry from Dashlane's export.
        /// </summary>      
        [Name("title")]
        public string Title { get; set; }

        /// <summary>
        /// Matching the 'note' entry from Dashlane's export.
        /// </summary>      
        [Name("note")]
        public string Note { get; set; }

        #endregion CSV Properties

        public override RecordType Convert(RpcVault vault)
        {
            // The note body goes through PutNotes under a "Note" label rather than straight into
            // the notes field.
            RecordType = syncService.CreateNewLocalRecord(vault, RecordType.secureNote);
            SetTitle(Title);
            PutNotes(("Note", Note));
            return RecordType;
        }
    }
}
