using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.LastPass
{
	public class LastPassEmailAccountExtra : LastPassExtraBase
	{
		public LastPassEmailAccountExtra(string extra) : base(extra)
		{
		}

		/// <summary>
		/// The IMAP/POP server goes to the incoming fields and the SMTP server to the outgoing ones;
		/// the server type goes into notes.
		/// </summary>
		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, RecordType.emailAccount);
			PutValue("username", GetImportedValue("Username"));
			PutValue("password", GetImportedValue("Password"));
			PutValue("incoming_mail_server", GetImportedValue("Server"));
			PutValue("incoming_mail_server_port", GetImportedValue("Port"));
			PutValue("outgoing_mail_server", GetImportedValue("SMTP Server"));
			PutValue("outgoing_mail_server_port", GetImportedValue("SMTP Port"));
			PutNotes(("Type", GetImportedValue("Type")),
					 ("Notes", GetImportedValue("Notes")));
			return RecordType;
		}
	}
}
