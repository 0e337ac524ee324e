/*
 * Maps one parsed entry from another password manager's export into a new local record. A
 * subclass's Convert creates the record through the shared sync service and stores it in
 * RecordType. Only after that can SetTitle, PutValue and PutNotes work, because they look up that
 * record's components by field name. The date helpers turn raw date text into the forms those
 * components store, and the static SetTitle lets code outside an importer title an existing
 * record.
 */
using Passwarden.App.AppServices;
using RpcClientExtended.DataObjects;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.Converters;
using RecordType = RpcClientExtended.DataObjects.RecordType;
using Passwarden.App.Helpers;
using System.Text;
using System;
using System.Linq;

namespace Passwarden.App.Models.Import
{
	public abstract class ImportBase
	{
		/// <summary>
		/// Resolved once from SimpleIoc in the static constructor on first use of any importer, so
		/// SyncService must already be registered by then.
		/// </summary>
		protected static SyncService syncService;

		protected bool isExceeded;

		public RecordType RecordType { get; protected set; }

		/// <summary>
		/// One flag instance per importer, starting false; every PutValue passes this same
		/// reference to Limit for all fields of the record.
		/// </summary>
		public Ref<bool> IsFieldLengthExceeded { get; protected set; }

		static ImportBase()
		{
			syncService = SimpleIoc.Default.GetInstance<SyncService>();
		}

		public ImportBase()
		{
			IsFieldLengthExceeded = new Ref<bool> { Field = false };
		}

		public abstract RecordType Convert(RpcVault vault);

		/// <summary>
		/// Returns Unix seconds as text, or "" when the input is blank or DateTime.TryParse
		/// (current culture) rejects it.
		/// </summary>
		protected string TryParseStringToDate(string dateTimeRaw)
		{
			if (string.IsNullOrWhiteSpace(dateTimeRaw))
			{
				return "";
			}

			if (System.DateTime.TryParse(dateTimeRaw, out System.DateTime result))
			{
				return UITypesSerializer.DateTimeToUnixTimeStampSecondsUniversal(result).ToString();
			}

			return "";
		}

		/// <summary>
		/// With a blank title, the converter's text for the record's inner type becomes the title,
		/// so RecordType must already be set.
		/// </summary>
		protected void SetTitle(string title = null)
		{
			if (!string.IsNullOrWhiteSpace(title))
			{
				PutValue("title", title);
			}
			else
			{
				RecordInnerTypeToTextIcon converter = new RecordInnerTypeToTextIcon();
                string defaultTitle = converter.Convert(RecordType.InnerType, typeof(RecordInnerType), null, null) as string;

				PutValue("title", defaultTitle);
			}
		}

		/// <summary>
		/// Field names with no matching component are skipped. Any exception during lookup or write
		/// is swallowed, leaving that field unchanged.
		/// </summary>
		protected virtual void PutValue(string recordComponentField, string value)
		{
			try
			{
				var recordComponent = GetComponent(recordComponentField);

				if (recordComponent != null)
				{
					recordComponent.Value = value.Limit(recordComponent.Length, IsFieldLengthExceeded);
				}
			}
			catch (Exception)
			{
				return;
			}
		}

		protected void PutNotes(params (string, string)[] pairs)
		{
			if (pairs == null || pairs.Length == 0)
			{
				return;
			}

			// When exactly one pair has a value and its label contains "Note" (case-sensitive),
			// the value is stored bare, without a "Label: " prefix.
			if (pairs.Count(cur => !string.IsNullOrWhiteSpace(cur.Item2)) == 1)
			{
				var pair = pairs.FirstOrDefault(cur => !string.IsNullOrWhiteSpace(cur.Item2));

				if (pair != default((string, string)))
				{
					if (pair.Item1.Contains("Note"))
					{
						if (!string.IsNullOrWhiteSpace(pair.Item2) && pair.Item2 != "\n" && pair.Item2 != "\r\n")
						{
							PutValue("notes", pair.Item2);
							return;
						}
					}
				}
			}

			// Otherwise each pair with a value becomes "Label: value\n" in the given order. For
			// example ("Email","a"),("Notes","") gives "Email: a\n", and all-blank pairs store "".
			StringBuilder sb = new StringBuilder();


			foreach ((string,string) p in pairs)
			{
				if (!string.IsNullOrWhiteSpace(p.Item2) && p.Item2 != "\n" && p.Item2 != "\r\n")
				{
					sb.Append(p.Item1 + ": " + p.Item2 + "\n");
				}
			}

			PutValue("notes", sb.ToString());
		}

		/// <summary>
		/// Starts at 0001-01-01 and adds day-1, month-1 and year-1 in that order. For example
		/// "15","3","2024" gives 15 Jan, then 15 Mar 0001, then 15 Mar 2024. Any parse or range
		/// failure returns "", and the result is the current culture's short date.
		/// </summary>
		protected string ComposeDate(string dateDD, string dateMM, string dateYY)
		{
			if (!string.IsNullOrEmpty(dateDD) && !string.IsNullOrEmpty(dateMM) && !string.IsNullOrEmpty(dateYY) && int.TryParse(dateYY, out int year) && year < 10000 && year > 0)
			{
				dateYY = dateYY.PadLeft(4, '0');

				DateTime date = new DateTime(0);

				try
				{
					date = date.AddDays(int.Parse(dateDD) - 1);
					date = date.AddMonths(int.Parse(dateMM) - 1);
					date = date.AddYears(int.Parse(dateYY) - 1);

					var utcDate = UITypesSerializer.UnixTimeStampToDateTime(UITypesSerializer.DateTimeToUnixTimeStampSecondsUniversal(date));

					return utcDate.ToString("d");
				}
				catch { }

				return "";
			}

			return "";
		}

		/// <summary>
		/// Parses "MM.YY" text with the current culture, so "03" and "2025" give "03/2025". An
		/// unparsable combination returns "".
		/// </summary>
		protected string ComposeDate(string dateMM, string dateYY)
		{
			if (!string.IsNullOrEmpty(dateMM) && !string.IsNullOrEmpty(dateYY) && int.TryParse(dateYY, out int year) && year < 10000 && year > 0)
			{
				if (DateTime.TryParse(dateMM + "." + dateYY, out DateTime date))
				{
					var utcDate = UITypesSerializer.UnixTimeStampToDateTime(UITypesSerializer.DateTimeToUnixTimeStampSecondsUniversal(date));

					return utcDate.ToString("MM/yyyy");
				}

				return "";
			}

			return "";
		}

		/// <summary>
		/// Matching is case-sensitive. Unlisted spellings, including null, are returned unchanged.
		/// </summary>
		protected string DefineGender(string rawGender)
		{
			switch (rawGender)
			{
				case "m":
				case "MALE":
				case "Male":
				case "MR":
					return "male";
				case "f":
				case "FEMALE":
				case "Female":
				case "MRS":
				case "Miss":
				case "MISS":
				case "MS":
					return "female";
				case "NO_TYPE":
				case "None of these":
				case "NONE OF THESE":
				case "MX":
				case "Mx.":
					return "";
				case "o":
					return "Other";
				default:
					return rawGender;
			}
		}

		protected RecordComponent GetComponent(string field)
		{
			return RecordType.RecordComponents.FirstOrDefault(cur => cur.Field == field);
		}

		/// <summary>
		/// Works on any RecordType without an importer instance, but through the non-catching
		/// PutValue below.
		/// </summary>
		public static void SetTitle(RecordType recordType, string title)
		{
			if (!string.IsNullOrWhiteSpace(title))
			{
				PutValue(recordType, "title", title);
			}
			else
			{
				RecordInnerTypeToTextIcon converter = new RecordInnerTypeToTextIcon();
				string defaultTitle = converter.Convert(recordType.InnerType, typeof(RecordInnerType), null, null) as string;

				PutValue(recordType, "title", defaultTitle);
			}
		}

		/// <summary>
		/// Throws if the record has no component for the field. The length-exceeded flag is a
		/// throwaway instance.
		/// </summary>
		private static void PutValue(RecordType recordType, string recordComponentField, string value)
		{
			GetComponent(recordType, recordComponentField).Value = value.Limit(GetComponent(recordType, recordComponentField).Length, new Ref<bool>());
		}

		private static RecordComponent GetComponent(RecordType recordType, string field)
		{
			return recordType.RecordComponents.FirstOrDefault(cur => cur.Field == field);
		}
	}
}
