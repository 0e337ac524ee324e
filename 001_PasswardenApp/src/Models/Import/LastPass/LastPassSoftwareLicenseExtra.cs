/*
 * Converts a LastPass Software License note template into a local software-license record:
 * publisher, licensee, version, key and website fill fields, and the remaining purchase details
 * become captioned notes.
 */
using System;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.LastPass
{
	public class LastPassSoftwareLicenseExtra : LastPassExtraBase
	{
		public LastPassSoftwareLicenseExtra(string extra) : base(extra)
		{
		}

		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.SOFTWARE_LICENSE);
			// The template's Publisher value is stored as the product name.
			PutValue("product_name", GetImportedValue("Publisher"));
			PutValue("licensed_to", GetImportedValue("Licensee"));
			PutValue("version", GetImportedValue("Version"));
			PutValue("license_key", GetImportedValue("License Key"));
			PutValue("url", GetImportedValue("Website"));
			// Only the purchase date is normalised, through DefineDate, while price, totals and
			// license count stay as raw text.
			PutNotes(("Support email", GetImportedValue("Support Email")),
					 ("Price", GetImportedValue("Price")),
					 ("Purchase date", DefineDate(GetImportedValue("Purchase Date"))),
					 ("Order number", GetImportedValue("Order Number")),
					 ("Number of licenses", GetImportedValue("Number of Licenses")),
					 ("Order Total", GetImportedValue("Order Total")),
					 ("Notes", GetImportedValue("Notes")));
			return RecordType;
		}
	}
}
