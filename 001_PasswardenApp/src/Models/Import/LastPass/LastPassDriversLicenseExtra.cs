using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.LastPass
{
	public class LastPassDriversLicenseExtra : LastPassExtraBase
	{
		public LastPassDriversLicenseExtra(string extra) : base(extra)
		{
		}

		/// <summary>
		/// Street, town, state and postal code are joined into the address; the height goes into
		/// notes.
		/// </summary>
		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, RecordType.driver);
			PutValue("drivers_license_number", GetImportedValue("Number"));
			PutValue("license_class", GetImportedValue("License Class"));
			PutValue("full_name", GetImportedValue("Name"));
			PutValue("address", JoinImportedValues("Address", "City / Town", "State", "ZIP / Postal Code"));
			PutValue("country", GetImportedValue("Country"));
			PutValue("gender", DefineGender(GetImportedValue("Sex")));
			PutValue("date_of_birth", TryParseStringToDate(DefineDate(GetImportedValue("Date of Birth"))));
			PutValue("expiration_date", TryParseStringToDate(DefineDate(GetImportedValue("Expiration Date"))));
			PutNotes(("Height", GetImportedValue("Height")),
					 ("Notes", GetImportedValue("Notes")));
			return RecordType;
		}
	}
}
