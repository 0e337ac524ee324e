/*
 * Converts one Dashlane PAYMENTMEAN_PAYPAL entry into a local record of the credit-card inner
 * type, storing the account name as the cardholder name and passing a null title.
 */
using System;
using Newtonsoft.Json;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Dashlane
{
	public class DashlanePaymentmeanPaypalRecord : ImportBase
	{
		[JsonProperty("AnonId")]
		public string AnonId { get; set; }

		[JsonProperty("CreationDatetime")]
		public string CreationDatetime { get; set; }

		[JsonProperty("LastBackupTime")]
		public string LastBackupTime { get; set; }

		[JsonProperty("Login")]
		public string Login { get; set; }

		[JsonProperty("Name")]
		public string Name { get; set; }

		[JsonProperty("Password")]
		public string Password { get; set; }

		[JsonProperty("PersonalNote")]
		public string PersonalNote { get; set; }

		[JsonProperty("SpaceId")]
		public string SpaceId { get; set; }

		[JsonProperty("UserModificationDatetime")]
		public string UserModificationDatetime { get; set; }

		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.CREDIT_CARD);

			SetTitle(null);
			PutValue("cardholder_name", Name);
			// Login, password, personal note and creation date are kept as captioned note lines,
			// and the creation date is first passed through TryParseStringToDate.
			PutNotes(("Creation date", TryParseStringToDate(CreationDatetime)),
					("Login", Login),
					("Password", Password),
					("Personal note", PersonalNote));

			return RecordType;
		}
	}
}
