/*
 * Picks the import record type that fits a CSV header row. It checks, in a fixed order, whether
 * every name in one of six expected header sets appears among the given headers. The first set
 * that is fully present decides the result, and null means no set matched.
 */
using Passwarden.App.Models.Import;
using Passwarden.App.Models.Import.Dashlane.NewDashlaneImport;
using System.Linq;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Button;

namespace Passwarden.App.Helpers
{
	public class DashlaneRecordHelper
	{
		/// <summary>
		/// Headers are matched exactly and case-sensitively, so these title-case names never match
		/// the lower-case names in the sets below.
		/// </summary>
		static string[] stangeHeadersType  = new string[] { "Title", "URL", "Username", "Password", "Notes", "OTPAuth" };
		static string[] credentialsType = new string[] { "username", "username2", "username3", "title", "password", "note", "url", "category", "otpSecret" };
		static string[] idsType = new string[] { "type","number","name","issue_date", "expiration_date", "place_of_issue","state" };
		static string[] paymentsType = new string[] { "type","account_name","account_holder","cc_number","code","expiration_month","expiration_year","routing_number","account_number","country","issuing_bank" };
		static string[] secureNotesType = new string[] { "title","note" };
		static string[] pesonalInfoType = new string[] { "type","title","first_name","middle_name","last_name","date_of_birth","place_of_birth","email","email_type","item_name","phone_number","address","country","state","city","zip","address_recipient","address_building","address_apartment","address_floor","address_door_code","job_title","url" };

		/// <summary>
		/// Extra headers are allowed, since only the expected set must be covered. For example, a
		/// row of title, note and url matches the secure notes set. Because credentialsType also
		/// contains title and note and is tested first, a full credentials row returns
		/// DashlaneCredentialsRecord, never the notes record.
		/// </summary>
		public static ImportBase GetImportType(string[] headers)
		{
			// Intersect yields distinct names, so a header repeated in the row counts once. The
			// count therefore equals the set length only when every expected name is present.
			if (stangeHeadersType.Intersect(headers).ToList().Count() == stangeHeadersType.Length)
			{
				return new DashlaneImportCSV();
			}

			if (credentialsType.Intersect(headers).ToList().Count() == credentialsType.Length)
			{
				return new DashlaneCredentialsRecord();
			}
		
			if (idsType.Intersect(headers).ToList().Count() == idsType.Length)
			{
				return new DashlaneIDsRecord();
			}

			if (paymentsType.Intersect(headers).ToList().Count() == paymentsType.Length)
			{
				return new DashlanePaymentsRecord();
			}

			if (secureNotesType.Intersect(headers).ToList().Count() == secureNotesType.Length)
			{
				return new DashlaneSecureNotesRecord();
			}

			if (pesonalInfoType.Intersect(headers).ToList().Count() == pesonalInfoType.Length)
			{
				return new DashlanePersonalInfoRecord();
			}

			return null;
		}
	}
}
