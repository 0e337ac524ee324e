/*
 * Deserializes 1Password JSON entries of three kinds through Newtonsoft property names and
 * converts each into a local record. Values with a matching component in the record template go
 * through PutValue. The rest are joined into labeled lines in the notes field by PutNotes.
 */
using Passwarden.App.Helpers;
using RpcClientExtended.DataObjects;
using Newtonsoft.Json;
using RecordType = RpcClientExtended.DataObjects.RecordType;

namespace Passwarden.App.Models.Import.OnePassword
{
	/// <summary>
	/// Amazon S3 entries have no dedicated record type, so every value, the password included, ends
	/// up as a labeled line in a secure note.
	/// </summary>
	public class OnePasswordAmazonS3TypeName : ImportBase
	{
		[JsonProperty("notesPlain")]
		public string NotesPlain { get; set; }

		[JsonProperty("path")]
		public string Path { get; set; }

		[JsonProperty("email")]
		public string Email { get; set; }

		[JsonProperty("password")]
		public string Password { get; set; }

		[JsonProperty("access_key_id")]
		public string AccessKeyId { get; set; }

		[JsonProperty("access_key")]
		public string AccessKey { get; set; }

		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, RecordType.secureNote);

			// The order of these pairs fixes the order of the lines in the note.
			PutNotes(("Email", Email), ("Password", Password), ("Path", Path), ("Access Key Id", AccessKeyId), ("AccessKey", AccessKey), ("Notes", NotesPlain));

			return RecordType;

		}
	}

	public class OnePasswordBankAccountUSTypeName : ImportBase
	{
		[JsonProperty("notesPlain")]
		public string NotesPlain { get; set; }

		[JsonProperty("bankName")]
		public string BankName { get; set; }

		[JsonProperty("owner")]
		public string Owner { get; set; }

		[JsonProperty("accountType")]
		public string AccountType { get; set; }

		[JsonProperty("routingNo")]
		public string RoutingNo { get; set; }

		[JsonProperty("AccountNo")]
		public string AccountNo { get; set; }

		[JsonProperty("swift")]
		public string Swift { get; set; }

		[JsonProperty("iban")]
		public string Iban { get; set; }

		[JsonProperty("telephonePin")]
		public string TelephonePin { get; set; }

		[JsonProperty("branchPhone")]
		public string BranchPhone { get; set; }

		[JsonProperty("branchAddress")]
		public string BranchAddress { get; set; }

		public override RecordType Convert(RpcVault vault)
		{
			// Component names passed to PutValue must match the bank account template's fields. A
			// mismatched name is skipped silently.
			RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.BankAccount);

			PutValue("bank_name", BankName);
			PutValue("name_on_account", Owner);
			PutValue("type", AccountType);
			PutValue("routing_number", RoutingNo);
			PutValue("account_number", AccountNo);
			PutValue("swift", Swift);
			PutValue("iban", Iban);
			PutValue("pin", TelephonePin);

			// The branch phone and address have no component in the template, so they are kept as
			// note lines.
			PutNotes(("Branch phone", BranchPhone), ("branch address", BranchAddress), ("Notes", NotesPlain));

			return RecordType;
		}
	}

	public class OnePasswordCreditCardTypeName : ImportBase
	{
		[JsonProperty("notesPlain")]
		public string NotesPlain { get; set; }

		[JsonProperty("creditLimit")]
		public string CreditLimit { get; set; }

		[JsonProperty("cardholder")]
		public string Cardholder { get; set; }

		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("ccnum")]
		public string CCNUM { get; set; }

		[JsonProperty("pin")]
		public string Pin { get; set; }

		[JsonProperty("cvv")]
		public string CVV { get; set; }

		[JsonProperty("website")]
		public string Website { get; set; }

		[JsonProperty("interest")]
		public string Interest { get; set; }

		[JsonProperty("cashLimit")]
		public string CashLimit { get; set; }

		[JsonProperty("expiry_mm")]
		public string ExpiryMM { get; set; }

		[JsonProperty("expiry_yy")]
		public string ExpiryYY { get; set; }

		[JsonProperty("expiry")]
		public string Expiry { get; set; }

		[JsonProperty("validFrom_mm")]
		public string ValidFromMM { get; set; }

		[JsonProperty("validFrom_yy")]
		public string ValidFromYY { get; set; }

		[JsonProperty("validFrom")]
		public string ValidFrom { get; set; }

		[JsonProperty("phoneTollFree")]
		public string PhoneTollFree { get; set; }

		[JsonProperty("phoneIntl")]
		public string PhoneIntl { get; set; }

		[JsonProperty("phoneLocal")]
		public string PhoneLocal { get; set; }

		[JsonProperty("bank")]
		public string Bank { get; set; }

		[JsonProperty("issuenumber")]
		public string IssueNumber { get; set; }

		public override RecordType Convert(RpcVault vault)
		{
			// Bank, holder, number, type, CVV, PIN, expiry, local phone and website go into
			// components. The remaining values are kept in notes.
			RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.Card);

			PutValue("bank_name", Bank);
			PutValue("cardholder_name", Cardholder);
			PutValue("card_number", CCNUM);
			PutValue("type", Type);
			PutValue("security_code", CVV);
			PutValue("pin", Pin);
			// The month/year pair becomes "MM/yyyy" text, which is then re-parsed into Unix
			// seconds. For example "07" and "2026" give "07/2026", which is stored as the seconds
			// for that month if the culture parses it, and "" otherwise.
			PutValue("expiration_date", TryParseStringToDate(ComposeDate(ExpiryMM, ExpiryYY)));
			PutValue("phone_number", PhoneLocal);
			PutValue("url", Website);
			// Unlike expiry, valid-from stays readable "MM/yyyy" text inside the notes.
			PutNotes(("Valid From", ComposeDate(ValidFromMM, ValidFromYY)), ("Credit Limit", CreditLimit), ("Cash Limit", CashLimit), ("Interest", Interest), ("Phone toll free", PhoneTollFree), ("Phone intl", PhoneIntl), ("Issue number", IssueNumber), ("Notes", NotesPlain));

			return RecordType;
		}
	}
}
