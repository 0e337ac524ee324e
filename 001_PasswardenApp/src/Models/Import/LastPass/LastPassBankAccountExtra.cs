using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.LastPass
{
	public class LastPassBankAccountExtra : LastPassExtraBase
	{
		public LastPassBankAccountExtra(string extra) : base(extra)
		{
		}

		/// <summary>
		/// The branch address and phone become the account's address and phone number.
		/// </summary>
		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.BANK_ACCOUNT);
			PutValue("bank_name", GetImportedValue("Bank Name"));
			PutValue("type", GetImportedValue("Account Type"));
			PutValue("routing_number", GetImportedValue("Routing Number"));
			PutValue("account_number", GetImportedValue("Account Number"));
			PutValue("swift", GetImportedValue("SWIFT Code"));
			PutValue("iban", GetImportedValue("IBAN Number"));
			PutValue("pin", GetImportedValue("Pin"));
			PutValue("address", GetImportedValue("Branch Address"));
			PutValue("phone_number", GetImportedValue("Branch Phone"));
			PutValue("notes", GetImportedValue("Notes"));
			return RecordType;
		}
	}
}
