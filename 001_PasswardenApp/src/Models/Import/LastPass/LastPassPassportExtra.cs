using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.LastPass
{
	public class LastPassPassportExtra : LastPassExtraBase
	{
		public LastPassPassportExtra(string extra) : base(extra)
		{
		}

		/// <summary>
		/// The issuing authority is stored as the place of issue; the country goes into notes.
		/// </summary>
		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.PASSPORT);
			PutValue("passport_type", GetImportedValue("Type"));
			PutValue("full_name", GetImportedValue("Name"));
			PutValue("passport_number", GetImportedValue("Number"));
			PutValue("gender", DefineGender(GetImportedValue("Sex")));
			PutValue("nationality", GetImportedValue("Nationality"));
			PutValue("place_of_issue", GetImportedValue("Issuing Authority"));
			PutValue("date_of_birth", TryParseStringToDate(DefineDate(GetImportedValue("Date of Birth"))));
			PutValue("date_of_issue", TryParseStringToDate(DefineDate(GetImportedValue("Issued Date"))));
			PutValue("expiration_date", TryParseStringToDate(DefineDate(GetImportedValue("Expiration Date"))));
			PutNotes(("Country", GetImportedValue("Country")),
					 ("Notes", GetImportedValue("Notes")));
			return RecordType;
		}
	}
}
