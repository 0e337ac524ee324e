using CsvHelper.Configuration.Attributes;
using Passwarden.App.Helpers;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.LastPass
{
	public class LastPassRecord : ImportBase
	{
		[Name("url")]
		public string Url { get; set; }

		[Name("username")]
		public string Username { get; set; }

		[Name("password")]
		public string Password { get; set; }

		[Name("extra")]
		public string Extra { get; set; }

		[Name("name")]
		public string Name { get; set; }

		[Name("grouping")]
		public string Grouping { get; set; }

		public override RecordType Convert(RpcVault vault)
		{
			try
			{
				// The title is set only after a record exists; if filling leaves RecordType null,
				// that null is returned unchanged.
				FillRecordTypeByExtra(vault);

				if (RecordType != null)
				{
					SetTitle(Name);
				}

				return RecordType;
			}
			catch (System.Exception)
			{
				// Any exception during filling or titling makes this row return null instead of
				// propagating to the caller.
				return null;
			}
		}

		private void FillRecordTypeByExtra(RpcVault vault)
		{
			if (Extra != null && Extra.StartsWith("NoteType:"))
			{
				// Drops the nine-character NoteType: prefix, so NoteType:Credit Card followed by
				// its fields leaves Credit Card..., which the prefix tests below match.
				string extra = Extra.Substring(9);
				if (extra.StartsWith("Email Account"))
				{
					// Each helper gets the full extra text with the prefix still on, not the
					// trimmed string, and its field-length flag is copied back onto this record.
					var extraItem = new LastPassEmailAccountExtra(Extra);
					this.RecordType = extraItem.Convert(vault);
					IsFieldLengthExceeded = extraItem.IsFieldLengthExceeded;
				}
				else if (extra.StartsWith("Bank Account"))
				{
					var extraItem = new LastPassBankAccountExtra(Extra);
					this.RecordType = extraItem.Convert(vault);
					IsFieldLengthExceeded = extraItem.IsFieldLengthExceeded;
				}
				else if (extra.StartsWith("Credit Card"))
				{
					var extraItem = new LastPassCreditCardExtra(Extra);
					this.RecordType = extraItem.Convert(vault);
					IsFieldLengthExceeded = extraItem.IsFieldLengthExceeded;
				}
				else if (extra.StartsWith("Address"))
				{
					var extraItem = new LastPassAddressExtra(Extra);
					this.RecordType = extraItem.Convert(vault);
					IsFieldLengthExceeded = extraItem.IsFieldLengthExceeded;
				}
				else if (extra.StartsWith("Passport"))
				{
					var extraItem = new LastPassPassportExtra(Extra);
					this.RecordType = extraItem.Convert(vault);
					IsFieldLengthExceeded = extraItem.IsFieldLengthExceeded;
				}
				else if (extra.StartsWith("Social Security"))
				{
					var extraItem = new LastPassSocialSecurityExtra(Extra);
					this.RecordType = extraItem.Convert(vault);
					IsFieldLengthExceeded = extraItem.IsFieldLengthExceeded;
				}
				else if (extra.StartsWith("Driver's License"))
				{
					var extraItem = new LastPassDriversLicenseExtra(Extra);
					this.RecordType = extraItem.Convert(vault);
					IsFieldLengthExceeded = extraItem.IsFieldLengthExceeded;
				}
				else if (extra.StartsWith("Wi-Fi Password"))
				{
					var extraItem = new LastPassWiFiPasswordExtra(Extra);
					this.RecordType = extraItem.Convert(vault);
					IsFieldLengthExceeded = extraItem.IsFieldLengthExceeded;
				}
				else if (extra.StartsWith("Software License"))
				{
					var extraItem = new LastPassSoftwareLicenseExtra(Extra);
					this.RecordType = extraItem.Convert(vault);
					IsFieldLengthExceeded = extraItem.IsFieldLengthExceeded;
				}
				else
				{
					// Custom template
					var extraItem = new LastPassCustomExtra(Extra);
					// Any template name not matched above, including an empty one, falls through
					// to the custom parser.
					this.RecordType = extraItem.Convert(vault);
					IsFieldLengthExceeded = extraItem.IsFieldLengthExceeded;
				}

				return;
			}

			if (Url == "http://sn") // SECURE NOTE
			{
				this.RecordType = syncService.CreateNewLocalRecord(vault, RecordType.secureNote);
				// The secure note keeps only the extra text; the username, password and url
				// columns are not written.
				this.PutValue("notes", Extra);
			}
			else // LOGIN
			{
				this.RecordType = syncService.CreateNewLocalRecord(vault, RecordType.Login);
				this.PutValue("username", Username);
				this.PutValue("password", Password);
				this.PutValue("url", Url == "http://" ? "" : Url);
				this.PutValue("notes", Extra);
			}
		}
	}
}
