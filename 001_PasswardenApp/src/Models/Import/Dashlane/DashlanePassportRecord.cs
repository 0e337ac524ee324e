/*
 * Converts one Dashlane PASSPORT entry into a local passport record, filling number, full name,
 * gender, place of issue and three parsed dates as fields, with the personal note as the
 * uncaptioned notes field.
 */
using Newtonsoft.Json;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Dashlane
{
	public class DashlanePassportRecord : ImportBase
	{
		[JsonProperty("DateOfBirth")]
		public string DateOfBirth { get; set; }

		[JsonProperty("DeliveryDate")]
		public string DeliveryDate { get; set; }

		[JsonProperty("DeliveryPlace")]
		public string DeliveryPlace { get; set; }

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
			RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.PASSPORT);

			// No title is taken from the export, so null is passed to SetTitle.
			SetTitle(null);
			PutValue("passport_number", Number);
			PutValue("full_name", Fullname);
			// Gender goes through DefineGender and the dates through TryParseStringToDate, while
			// the place of issue is copied as raw text.
			PutValue("gender", DefineGender(Sex));
			PutValue("date_of_birth", TryParseStringToDate(DateOfBirth));
			PutValue("place_of_issue", DeliveryPlace);
			PutValue("date_of_issue", TryParseStringToDate(DeliveryDate));
			PutValue("expiration_date", TryParseStringToDate(ExpireDate));
			PutValue("notes", PersonalNote);

			return RecordType;
		}
	}
}
