/*
 * Turns one Dashlane ADDRESS JSON entry into a local secure note titled by the address name, with
 * the remaining address parts written as captioned note lines through PutNotes.
 */
using Newtonsoft.Json;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Dashlane
{
	public class DashlaneAddressRecord : ImportBase
	{
		[JsonProperty("addressFull")]
		public string AddressFull { get; set; }

		[JsonProperty("addressName")]
		public string AddressName { get; set; }

		[JsonProperty("city")]
		public string City { get; set; }

		[JsonProperty("country")]
		public string Country { get; set; }

		[JsonProperty("receiver")]
		public string Receiver { get; set; }

		[JsonProperty("state")]
		public string State { get; set; }

		[JsonProperty("zipcode")]
		public string Zipcode { get; set; }

		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, RecordType.secureNote);

			SetTitle(AddressName);
			// Fixed English captions are paired with each value in this order, and the full
			// address string is captioned Address; how null or empty values are handled is left to
			// PutNotes.
			PutNotes(("Address", AddressFull),
					("City", City),
					("Country", Country),
					("Receiver", Receiver),
					("State", State),
					("Zipcode", Zipcode));

			return RecordType;
		}
	}
}
