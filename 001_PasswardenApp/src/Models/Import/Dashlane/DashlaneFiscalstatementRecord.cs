/*
 * Converts one Dashlane FISCALSTATEMENT entry into a local secure note with a null title, writing
 * the fiscal number, teledeclarant number and personal note as captioned note lines in that order.
 */
using Newtonsoft.Json;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Dashlane
{
	public class DashlaneFiscalstatementRecord : ImportBase
	{
		[JsonProperty("FiscalNumber")]
		public string FiscalNumber { get; set; }

		[JsonProperty("PersonalNote")]
		public string PersonalNote { get; set; }

		[JsonProperty("TeledeclarantNumber")]
		public string TeledeclarantNumber { get; set; }

		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, RecordType.secureNote);

			SetTitle(null);
			PutNotes(("Fiscal number", FiscalNumber),
					("Teledeclarant number", TeledeclarantNumber),
					("Personal note", PersonalNote));

			return RecordType;
		}
	}
}
