/*
 * Converts one Dashlane EMAIL entry into a local email-account record whose username field holds
 * the address, passing null as the title.
 */
using Newtonsoft.Json;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Dashlane
{
	public class DashlaneEmailRecord : ImportBase
	{
		[JsonProperty("email")]
		public string Email { get; set; }

		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, RecordType.emailAccount);
			SetTitle(null);
			PutValue("username", Email);
			return RecordType;
		}
	}
}
