/*
 * Converts one Dashlane DRIVERLICENCE entry into a local driver record, mapping number, full name,
 * gender and three dates into fields and keeping state and personal note as captioned notes.
 */
using Newtonsoft.Json;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Dashlane
{
	public class DashlaneDriverLicenceRecord : ImportBase
	{
		[JsonProperty("DateOfBirth")]
		public string DateOfBirth { get; set; }

		[JsonProperty("DeliveryDate")]
		public string DeliveryDate { get; set; }

		[JsonProperty("ExpireDate")]
		public string ExpireDate { get; set; }

		[JsonProperty("Fullname")]
		public string Fullname { get; set; }

		[JsonProperty("LinkedIdentity")]
		public string LinkedIdentity { get; set; }

		[JsonProperty("Number")]
		public string Number { get; set; }

		[JsonProperty("PersonalNote")]
		public string PersonalNote { get; set; }

		[JsonProperty("Sex")]
		public string Sex { get; set; }

		[JsonProperty("State")]
		public string State { get; set; }

		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, RecordType.driver);

			// No export field supplies a title, so null is passed and the title is left to
			// SetTitle in ImportBase.
			SetTitle(null);
			PutValue("drivers_license_number", Number);
			PutValue("full_name", Fullname);
			// Sex goes through DefineGender and each date string through TryParseStringToDate
			// before storage, so the stored values are those helpers' results rather than the raw
			// export text.
			PutValue("gender", DefineGender(Sex));
			PutValue("date_of_birth", TryParseStringToDate(DateOfBirth));
			PutValue("date_of_issue", TryParseStringToDate(DeliveryDate));
			PutValue("expiration_date", TryParseStringToDate(ExpireDate));
			PutNotes(("State", State),
					("Personal note", PersonalNote));

			return RecordType;
		}
	}
}
