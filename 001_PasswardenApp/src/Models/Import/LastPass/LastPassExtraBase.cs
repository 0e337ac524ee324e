using System;
using System.Globalization;
using System.Linq;

namespace Passwarden.App.Models.Import.LastPass
{
	/// <summary>
	/// Base for the typed notes of a LastPass export: the "extra" column holds "NoteType:..." and
	/// then one "Key:Value" line a field, with the free-text Notes last.
	/// </summary>
	public abstract class LastPassExtraBase : ImportBase
	{
		protected readonly string[] lines;

		public LastPassExtraBase(string extra)
		{
			lines = (extra ?? "").Replace("\r\n", "\n").Split('\n');
		}

		/// <summary>
		/// Value of the line "key:..."; the Notes value runs to the end, as notes may span lines.
		/// Null when the note has no such line.
		/// </summary>
		protected string GetImportedValue(string key)
		{
			var index = Array.FindIndex(lines, cur => cur.StartsWith(key + ":"));

			if (index < 0)
			{
				return null;
			}

			var value = lines[index].Substring(key.Length + 1);
			return key == "Notes" ? string.Join("\n", lines.Skip(index + 1).Prepend(value)) : value;
		}

		/// <summary>
		/// The non-blank values of the keys, joined with ", "; e.g. the parts of an address.
		/// </summary>
		protected string JoinImportedValues(params string[] keys)
		{
			return string.Join(", ", keys.Select(GetImportedValue).Where(cur => !string.IsNullOrWhiteSpace(cur)));
		}

		/// <summary>
		/// LastPass writes dates as "Month,Day,Year" or "Month,Year", e.g. "March,5,2021"; gives the
		/// short date, "MM/yyyy" without a day, or "" when blank or not a date.
		/// </summary>
		protected string DefineDate(string rawDate)
		{
			var parts = (rawDate ?? "").Split(',');

			if (!DateTime.TryParseExact(parts[0], "MMMM", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime month))
			{
				return "";
			}

			return parts.Length == 3 ? ComposeDate(parts[1], month.Month.ToString(), parts[2]) : parts.Length == 2 ? ComposeDate(month.Month.ToString(), parts[1]) : "";
		}
	}
}
