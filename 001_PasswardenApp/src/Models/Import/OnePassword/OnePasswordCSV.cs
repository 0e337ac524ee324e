/*
 * Turns one CSV row, bound column by column through CsvHelper's Name attributes, into a new vault
 * record inside Convert. The Title column chooses the record kind. The exact values "Login" and
 * "Password" both yield a Login record with url, username and password filled in. Any other title
 * yields a secure note. Columns with no dedicated slot are flattened into one notes string, and
 * the created record is stored in the inherited RecordType member before the setter calls and is
 * then returned.
 */
using RpcClientExtended.DataObjects;
using CsvHelper.Configuration.Attributes;
namespace Passwarden.App.Models.Import.OnePassword
{
    public class OnePasswordCSV : ImportBase
    {
       [Name("name")]
        public string Name { get; set; }
        [Name("Title")]
        public string Title { get; set; }
        [Name("Url")]
        public string URL { get; set; }
        [Name("Username")]
        public string Username { get; set; }
        [Name("Password")]
        public string Password { get; set; }
        [Name("OTPAuth")]
        public string OTPAuth { get; set; }
        [Name("Favorite")]
        public string Favorite { get; set; }
        [Name("Archived")]
        public string Archived { get; set; }
        [Name("Tags")]
        public string Tags { get; set; }
        [Name("Notes")]
        public string Notes { get; set; }
        public override RecordType Convert(RpcVault vault)
        {
        
            // The comparison is ordinal and case-sensitive, so "login" or " Login" falls through
            // to the secure-note branch.
            if (Title == "Login")
            {
                RecordType = syncService.CreateNewLocalRecord(vault,RecordType.Login);

                SetTitle(Title);
                PutValue("url", URL);
                PutValue("username", Username);
                PutValue("password", Password);
                // Each non-empty column adds its label, the value and CRLF, and Notes comes last
                // with no line break. C# concatenation treats the null parts as empty, so with
                // every column empty the result is "" and not null. Example: Favorite "1", Tags
                // "work" and Notes "hi" give "Favorite :1\r\nTags :work\r\nNotes :hi".
                PutValue("notes", 
                    (string.IsNullOrEmpty(OTPAuth) ? null : "OTPAuth : " + OTPAuth + "\r\n") +
                    (string.IsNullOrEmpty(Favorite) ? null : "Favorite :" + Favorite + "\r\n") +
                    (string.IsNullOrEmpty(Archived) ? null : "Archived :" + Archived + "\r\n") +
                    (string.IsNullOrEmpty(Tags) ? null : "Tags :" + Tags + "\r\n") +
                    (string.IsNullOrEmpty(Notes) ? null : "Notes :" + Notes));
                return RecordType;
            }
            else if (Title == "Password")
            {
                RecordType = syncService.CreateNewLocalRecord(vault,RecordType.Login);

                SetTitle(Title);
                PutValue("url", URL);
                PutValue("username", Username);
                PutValue("password", Password);
                PutValue("notes", 
                    (string.IsNullOrEmpty(OTPAuth) ? null : "OTPAuth : " + OTPAuth + "\r\n") +
                    (string.IsNullOrEmpty(Favorite) ? null : "Favorite :" + Favorite + "\r\n") +
                    (string.IsNullOrEmpty(Archived) ? null : "Archived :" + Archived + "\r\n") +
                    (string.IsNullOrEmpty(Tags) ? null : "Tags :" + Tags + "\r\n")+
                    (string.IsNullOrEmpty(Notes) ? null : "Notes :" + Notes));
                return RecordType;
            }
            else
            {
                // A secure note has no login slots, so URL, Username and Password are moved into
                // the notes text here and the credentials survive only as note lines.
                RecordType = syncService.CreateNewLocalRecord(vault,RecordType.secureNote);

                SetTitle(Title);
                PutValue("notes", 
                    (string.IsNullOrEmpty(OTPAuth) ? null : "OTPAuth : " + OTPAuth + "\r\n") +
                    (string.IsNullOrEmpty(URL) ? null : "URL : " + URL + "\r\n") +
                    (string.IsNullOrEmpty(Username) ? null : "Username :" + Username + "\r\n") +
                    (string.IsNullOrEmpty(Password) ? null : "Password :" + Password + "\r\n") +
                    (string.IsNullOrEmpty(Favorite) ? null : "Favorite :" + Favorite + "\r\n") +
                    (string.IsNullOrEmpty(Archived) ? null : "Archived :" + Archived + "\r\n") +
                    (string.IsNullOrEmpty(Tags) ? null : "Tags :" + Tags + "\r\n") +
                    (string.IsNullOrEmpty(Notes) ? null : "Notes :" + Notes));
                return RecordType;
            }
             

        }
 
    }
}
