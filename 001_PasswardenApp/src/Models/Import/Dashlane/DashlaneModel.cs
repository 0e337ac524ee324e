/*
 * Holds a whole Dashlane JSON export deserialized by Newtonsoft: each top-level category key maps
 * to an array of typed records. AllRecords flattens those arrays into one ImportBase list, so
 * callers can run the shared Convert method on every entry without knowing its category. The list
 * is built on first access and cached in a private field, so changes made to the arrays after that
 * first read do not show up in it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Passwarden.App.Helpers;

namespace Passwarden.App.Models.Import.Dashlane
{
	public class DashlaneModel
	{
		/// <summary>
		/// Cache behind AllRecords; it is null until the getter first runs.
		/// </summary>
		private List<ImportBase> allRecords;

		/// <summary>
		/// A category key absent from the JSON leaves its array property null, so any of these
		/// arrays may be null when AllRecords is built.
		/// </summary>
		[JsonProperty("ADDRESS")]
		public DashlaneAddressRecord[] AddressRecords { get; set; }

		[JsonProperty("AUTHENTIFIANT")]
		public DashlaneAuthentifiantRecord[] AuthentifiantRecords { get; set; }

		[JsonProperty("BANKSTATEMENT")]
		public DashlaneBankstatementRecord[] BankstatementRecords { get; set; }

		[JsonProperty("COMPANY")]
		public DashlaneCompanyRecord[] CompanyRecords { get; set; }

		[JsonProperty("DRIVERLICENCE")]
		public DashlaneDriverLicenceRecord[] DriverLicenceRecords { get; set; }

		[JsonProperty("EMAIL")]
		public DashlaneEmailRecord[] EmailRecords { get; set; }

		[JsonProperty("FISCALSTATEMENT")]
		public DashlaneFiscalstatementRecord[] FiscalstatementRecords { get; set; }

		[JsonProperty("IDCARD")]
		public DashlaneIdCardRecord[] IdCardRecords { get; set; }

		[JsonProperty("IDENTITY")]
		public DashlaneIdentityRecord[] IdentityRecords { get; set; }

		[JsonProperty("PASSPORT")]
		public DashlanePassportRecord[] PassportRecords { get; set; }

		[JsonProperty("PAYMENTMEANS_CREDITCARD")]
		public DashlanePaymentmeansCreditcardRecord[] PaymentmeansCreditcardRecords { get; set; }

		[JsonProperty("PAYMENTMEAN_PAYPAL")]
		public DashlanePaymentmeanPaypalRecord[] PaymentmeanPaypalRecords { get; set; }

		[JsonProperty("PERSONALWEBSITE")]
		public DashlanePersonalWebsiteRecord[] PersonalWebsiteRecords { get; set; }

		[JsonProperty("PHONE")]
		public DashlanePhoneRecord[] PhoneRecords { get; set; }

		[JsonProperty("SOCIALSECURITYSTATEMENT")]
		public DashlaneSocialSecurityStatementRecord[] SocialSecurityStatementRecords { get; set; }

		/// <summary>
		/// JsonIgnore keeps the serializer from reading or writing this computed list.
		/// </summary>
		[JsonIgnore]
		public List<ImportBase> AllRecords
		{
			get
			{
				if (allRecords == null)
				{
					// Categories are appended in the fixed order below, so records come out
					// grouped by category, addresses first and social security statements last;
					// every later call returns this same list instance.
					allRecords = new List<ImportBase>();
					allRecords.AddRangeIfExist(AddressRecords);
					allRecords.AddRangeIfExist(AuthentifiantRecords);
					allRecords.AddRangeIfExist(BankstatementRecords);
					allRecords.AddRangeIfExist(CompanyRecords);
					allRecords.AddRangeIfExist(DriverLicenceRecords);
					allRecords.AddRangeIfExist(EmailRecords);
					allRecords.AddRangeIfExist(FiscalstatementRecords);
					allRecords.AddRangeIfExist(IdCardRecords);
					allRecords.AddRangeIfExist(IdentityRecords);
					allRecords.AddRangeIfExist(PassportRecords);
					allRecords.AddRangeIfExist(PaymentmeansCreditcardRecords);
					allRecords.AddRangeIfExist(PaymentmeanPaypalRecords);
					allRecords.AddRangeIfExist(PersonalWebsiteRecords);
					allRecords.AddRangeIfExist(PhoneRecords);
					allRecords.AddRangeIfExist(SocialSecurityStatementRecords);
				}
				return allRecords;
			}
		}
	}
}
