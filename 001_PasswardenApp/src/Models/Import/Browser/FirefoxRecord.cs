/*
 * Maps one CSV row of a Firefox-style password export, matched by header name, onto a new local
 * Login record in the given vault.
 */
using CsvHelper.Configuration.Attributes;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Browser
{
	public class FirefoxRecord : ImportBase
	{
		[Name("hostname")]
		public string HostName { get; set; }

		[Name("url")]
		public string Url { get; set; }

		[Name("username")]
		public string Username { get; set; }

		[Name("password")]
		public string Password { get; set; }

		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, RecordType.Login);

			// The hostname column is used for both the title and the url field, and url is used
			// only when hostname is null, not when it is empty.
			SetTitle(HostName ?? Url);
			PutValue("username", Username);
			PutValue("password", Password);
			PutValue("url", HostName ?? Url);

			return RecordType;
		}
	}
}
