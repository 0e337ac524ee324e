/*
 * Reads a LastPass Social Security note template and creates a local social-security-number
 * record, copying the Number, Name and Notes values that GetImportedValue looks up in the template
 * text.
 */
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.LastPass
{
	public class LastPassSocialSecurityExtra : LastPassExtraBase
	{
		public string Extra { get; set; }

		public LastPassSocialSecurityExtra(string extra) : base(extra)
		{
		}

		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, (int)RecordInnerType.SOCIAL_SECURITY_NUMBER);
			PutValue("social_security_number", GetImportedValue("Number"));
			PutValue("full_name", GetImportedValue("Name"));
			PutValue("notes", GetImportedValue("Notes"));
			return RecordType;
		}
	}
}
