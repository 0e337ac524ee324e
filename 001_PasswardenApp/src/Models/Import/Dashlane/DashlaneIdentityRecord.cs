/*
 * Converts one Dashlane IDENTITY entry into a local record of the ID-card inner type, filling full
 * name and the parsed birth date, with birth area, place of birth and pseudo kept as captioned
 * notes.
 */
using Newtonsoft.Json;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Dashlane
{
	public class DashlaneIdentityRecord : ImportBase
	{
		[JsonProperty("dateOfBirth")]
		public string DateOfBirth { get; set; }

		[JsonProperty("dateOfBirthArea")]
		public string DateOfBirthArea { get; set; }

		[JsonProperty("fullName")]
		public string FullName { get; set; }

		[JsonProperty("placeOfBirth")]
		public string PlaceOfBirth { get; set; }

		[JsonProperty("pseudo")]
		public string Pseudo { get; set; }

		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.ID_CARD);

			SetTitle(null);
			PutValue("full_name", FullName);
			PutValue("date_of_birth", TryParseStringToDate(DateOfBirth));
			PutNotes(("Birth area", DateOfBirthArea),
					("Place of birth", PlaceOfBirth),
					("Default login", Pseudo));

			return RecordType;
		}
	}
}
