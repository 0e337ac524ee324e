/*
 * Converts a LastPass Wi-Fi Password note template into a local Wi-Fi record, with SSID,
 * authentication and password as fields and the other connection settings kept as captioned note
 * lines.
 */
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.LastPass
{
	public class LastPassWiFiPasswordExtra : LastPassExtraBase
	{
		public string Extra { get; set; }

		public LastPassWiFiPasswordExtra(string extra) : base(extra)
		{
		}

		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.WIFI);
			PutValue("ssid", GetImportedValue("SSID"));
			// The template's Authentication value fills the wireless security type field, and
			// Encryption is kept only as a note line.
			PutValue("wireless_security_type", GetImportedValue("Authentication"));
			PutValue("wireless_network_password", GetImportedValue("Password"));
			PutNotes(("Connection mode", GetImportedValue("Connection Mode")),
					 ("Encryption", GetImportedValue("Encryption")),
					 ("Use 802.1X", GetImportedValue("Use 802.1X")),
					 ("FIPS mode", GetImportedValue("FIPS Mode")),
					 ("Key type", GetImportedValue("Key Type")),
					 ("Connection Type", GetImportedValue("Connection Type")),
					 ("Protected", GetImportedValue("Protected")),
					 ("Key index", GetImportedValue("Key Index")),
					 ("Notes", GetImportedValue("Notes")));
			return RecordType;
		}
	}
}
