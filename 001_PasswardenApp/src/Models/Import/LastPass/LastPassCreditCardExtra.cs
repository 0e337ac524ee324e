using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.LastPass
{
	public class LastPassCreditCardExtra : LastPassExtraBase
	{
		public LastPassCreditCardExtra(string extra) : base(extra)
		{
		}

		/// <summary>
		/// The expiry ("Month,Year") is stored as a date; the start date has no field and goes
		/// into notes.
		/// </summary>
		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.CREDIT_CARD);
			PutValue("cardholder_name", GetImportedValue("Name on Card"));
			PutValue("type", GetImportedValue("Type"));
			PutValue("card_number", GetImportedValue("Number"));
			PutValue("security_code", GetImportedValue("Security Code"));
			PutValue("expiration_date", TryParseStringToDate(DefineDate(GetImportedValue("Expiration Date"))));
			PutNotes(("Start date", DefineDate(GetImportedValue("Start Date"))),
					 ("Notes", GetImportedValue("Notes")));
			return RecordType;
		}
	}
}
