/*
 * Converts one Dashlane BANKSTATEMENT entry into a local record of the bank-account inner type,
 * titled by the account name, with bank, owner and IBAN as fields.
 */
using Newtonsoft.Json;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Dashlane
{
	public class DashlaneBankstatementRecord : ImportBase
	{
		[JsonProperty("BankAccountBIC")]
		public string BankAccountBIC { get; set; }

		[JsonProperty("BankAccountBank")]
		public string BankAccountBank { get; set; }

		[JsonProperty("BankAccountIBAN")]
		public string BankAccountIBAN { get; set; }

		[JsonProperty("BankAccountName")]
		public string BankAccountName { get; set; }

		[JsonProperty("BankAccountOwner")]
		public string BankAccountOwner { get; set; }

		[JsonProperty("PersonalNote")]
		public string PersonalNote { get; set; }

		public override RecordType Convert(RpcVault vault)
		{
			// The bank-account kind is a RecordInnerType value cast to int, unlike the RecordType
			// members used for logins and secure notes.
			RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.BANK_ACCOUNT);

			SetTitle(BankAccountName);
			PutValue("bank_name", BankAccountBank);
			PutValue("name_on_account", BankAccountOwner);
			PutValue("iban", BankAccountIBAN);
			// The BIC has no field of its own here, so it goes into the notes alongside the
			// personal note.
			PutNotes(("BIC", BankAccountBIC),
					("Personal note", PersonalNote));

			return RecordType;
		}
	}
}
