using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.LastPass
{
	public class LastPassAddressExtra : LastPassExtraBase
	{
		public LastPassAddressExtra(string extra) : base(extra)
		{
		}

		/// <summary>
		/// Imported as a contact: the address lines, town, state, postal code and country are
		/// joined into one address; the details without a field go into notes.
		/// </summary>
		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, RecordType.identity);
			PutValue("first_name", GetImportedValue("First Name"));
			PutValue("last_name", GetImportedValue("Last Name"));
			PutValue("gender", DefineGender(GetImportedValue("Gender")));
			PutValue("date_of_birth", TryParseStringToDate(DefineDate(GetImportedValue("Birthday"))));
			PutValue("company", GetImportedValue("Company"));
			PutValue("email", GetImportedValue("Email Address"));
			PutValue("phone_number", GetImportedValue("Phone"));
			PutValue("address", JoinImportedValues("Address 1", "Address 2", "Address 3", "City / Town", "County", "State", "Zip / Postal Code", "Country"));
			PutNotes(("Title", GetImportedValue("Title")),
					 ("Middle name", GetImportedValue("Middle Name")),
					 ("Username", GetImportedValue("Username")),
					 ("Evening phone", GetImportedValue("Evening Phone")),
					 ("Mobile phone", GetImportedValue("Mobile Phone")),
					 ("Fax", GetImportedValue("Fax")),
					 ("Timezone", GetImportedValue("Timezone")),
					 ("Notes", GetImportedValue("Notes")));
			return RecordType;
		}
	}
}
