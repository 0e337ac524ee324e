/*
 * Converts one Dashlane COMPANY entry into a local secure note titled by the company name, with
 * the job title as its only captioned note line.
 */
using Newtonsoft.Json;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Dashlane
{
	public class DashlaneCompanyRecord : ImportBase
	{
		[JsonProperty("jobTitle")]
		public string JobTitle { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("sirenNumber")]
		public string SirenNumber { get; set; }

		[JsonProperty("siretNumber")]
		public string SiretNumber { get; set; }

		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, RecordType.secureNote);

			SetTitle(Name);
			PutNotes(("Job title", JobTitle));

			return RecordType;
		}
	}
}
