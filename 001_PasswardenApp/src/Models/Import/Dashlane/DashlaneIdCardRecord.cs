/*
 * Converts one Dashlane IDCARD entry into a local record of the ID-card inner type, with number,
 * full name, gender and the birth, issue and expiry dates as fields and a null title.
 */
using Newtonsoft.Json;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Dashlane
{
	public class DashlaneIdCardRecord : ImportBase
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

		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.ID_CARD);

			SetTitle(null);
			PutValue("id_card_number", Number);
			PutValue("full_name", Fullname);
			PutValue("gender", DefineGender(Sex));
			PutValue("date_of_birth", TryParseStringToDate(DateOfBirth));
			PutValue("date_of_issue", TryParseStringToDate(DeliveryDate));
			PutValue("expiration_date", TryParseStringToDate(ExpireDate));	
			// The personal note goes straight into the notes field with PutValue rather than
			// through PutNotes as in the driver-licence converter, so no caption is written with
			// it.
			PutValue("notes", PersonalNote);
			return RecordType;
		}
	}
}
