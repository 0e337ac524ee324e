using System.Linq;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.LastPass
{
	public class LastPassCustomExtra : LastPassExtraBase
	{
		public LastPassCustomExtra(string extra) : base(extra)
		{
		}

		/// <summary>
		/// A note of a template with no counterpart becomes a secure note: each "Key:Value" line
		/// after the NoteType line becomes a "Key: Value" line, the Notes last.
		/// </summary>
		public override RecordType Convert(RpcVault vault)
		{
			RecordType = syncService.CreateNewLocalRecord(vault, RecordType.secureNote);
			var pairs = lines.Skip(1).TakeWhile(cur => !cur.StartsWith("Notes:")).Where(cur => cur.Contains(':') && !cur.StartsWith("Language:"))
				.Select(cur => (cur.Substring(0, cur.IndexOf(':')), cur.Substring(cur.IndexOf(':') + 1)));
			PutNotes(pairs.Append(("Notes", GetImportedValue("Notes"))).ToArray());
			return RecordType;
		}
	}
}
