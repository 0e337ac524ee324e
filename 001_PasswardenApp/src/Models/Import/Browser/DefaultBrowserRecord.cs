/*
 * Maps one CSV row of a browser password export, matched to columns by header name, onto a new
 * local Login record in the given vault, using the name as the title and copying username,
 * password and url into fields.
 */
using CsvHelper.Configuration.Attributes;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Browser
{
	public class DefaultBrowserRecord : ImportBase
	{
		[Name("name")]
		public string Name { get; set; }

		[Name("url")]
		public string Url { get; set; }

		[Name("username")]
		public string Username { get; set; }

		[Name("password")]
		public string Password { get; set; }

		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, RecordType.Login);

			SetTitle(Name);
			PutValue("username", Username);
			PutValue("password", Password);
			PutValue("url", Url);

			return RecordType;
		}
	}
}
