/*
 * Maps one row of a Safari password CSV, with columns bound by CsvHelper Name attributes, into a
 * Login record with title, URL, credentials and notes.
 */
using CsvHelper.Configuration.Attributes;
using Passwarden.App.Helpers;
using RpcClientExtended.DataObjects;
using RecordType = RpcClientExtended.DataObjects.RecordType;


namespace Passwarden.App.Models.Import.Safari
{
    public class ImportFromSafariCSV : ImportBase
    {
		[Name("name")]
		public string Name { get; set; }


		[Name("Title")]
		public string Title { get; set; }


		[Name("URL")]
		public string URL { get; set; }


		[Name("Username")]
		public string Username { get; set; }


		[Name("Password")]
		public string Password { get; set; }


		[Name("Notes")]
		public string Notes { get; set; }


		[Name("OTPAuth")]
		public string OTPAuth { get; set; }

		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, RecordType.Login);

			SetTitle(Title);
			PutValue("url", URL);
			PutValue("username", Username);
			PutValue("password", Password);
			// When an OTPAuth value exists it is appended on a new line after the notes. A null
			// Notes concatenates as empty, giving "\r\nOTPAuth : value".
			if (string.IsNullOrEmpty(OTPAuth))
			{
				PutValue("notes", Notes);
			}
			else
			{
				PutValue("notes", Notes + "\r\nOTPAuth : " + OTPAuth);
			}

			return RecordType;
		}
	}
    
}
