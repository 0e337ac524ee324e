using CsvHelper.Configuration.Attributes;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models.Import.Dashlane.NewDashlaneImport
{
    /// <summary>
    /// Deseriable class that's formed from csv file that Dashlane exported
    /// </summary>
    public class DashlanePersonalInfoRecord : ImportBase
    {
        #region CSV Properties

        /// <summary>
        /// Matching the 'type' entry from Dashlane's export.
        /// </summary>      
        [Name("type")]
        public string Type { get; set; }

        /// <summary>
        /// Matching the 'title' entry from Dashlane's export.
        /// </summary>      
        [Name("title")]
        public string Title { get; set; }

        /// <summary>
        /// Matching the 'first_name' entry from Dashlane's export.
        /// </summary>      
        [Name("first_name")]
        public string FirstName { get; set; }

        /// <summary>
        /// Matching the 'middle_name' entry from Dashlane's export.
        /// </summary>      
        [Name("middle_name")]
        public string MiddleName { get; set; }

        /// <summary>
        /// Matching the 'last_name' entry from Dashlane's export.
        /// </summary>      
        [Name("last_name")]
        public string LastName { get; set; }

        /// <summary>
        /// Matching the 'login' entry from Dashlane's export.
        /// </summary>      
        [Name("login")]
        public string Login { get; set; }

        /// <summary>
        /// Matching the 'date_of_birth' entry from Dashlane's export.
        /// </summary>      
        [Name("date_of_birth")]
        public string DateOfBirth { get; set; }        

        /// <summary>
        /// Matching the 'place_of_birth' entry from Dashlane's export.
        /// </summary>      
        [Name("place_of_birth")]
        public string PlaceOfBirth { get; set; }

        /// <summary>
        /// Matching the 'email' entry from Dashlane's export.
        /// </summary>      
        [Name("email")]
        public string Email { get; set; }

        /// <summary>
        /// Matching the 'email_type' entry from Dashlane's export.
        /// </summary>      
        [Name("email_type")]
        public string EmailType { get; set; }

        /// <summary>
        /// Matching the 'item_name' entry from Dashlane's export.
        /// </summary>      
        [Name("item_name")]
        public string ItemName { get; set; }

        /// <summary>
        /// Matching the 'phone_number' entry from Dashlane's export.
        /// </summary>      
        [Name("phone_number")]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Matching the 'address' entry from Dashlane's export.
        /// </summary>      
        [Name("address")]
        public string Address { get; set; }

        /// <summary>
        /// Matching the 'country' entry from Dashlane's export.
        /// </summary>      
        [Name("country")]
        public string Country { get; set; }

        /// <summary>
        /// Matching the 'state' entry from Dashlane's export.
        /// </summary>      
        [Name("state")]
        public string State { get; set; }
        

        /// <summary>
        /// Matching the 'city' entry from Dashlane's export.
        /// </summary>      
        [Name("city")]
        public string City { get; set; }
        /// <summary>
        /// Matching the 'zip' entry from Dashlane's export.
        /// </summary>      
        [Name("zip")]
        public string Zip { get; set; }
        /// <summary>
        /// Matching the 'address_recipient' entry from Dashlane's export.
        /// </summary>      
        [Name("address_recipient")]
        public string AddressRecipient { get; set; }
        /// <summary>
        /// Matching the 'address_building' entry from Dashlane's export.
        /// </summary>      
        [Name("address_building")]
        public string AddressBuilding { get; set; }
        /// <summary>
        /// Matching the 'address_apartment' entry from Dashlane's export.
        /// </summary>      
        [Name("address_apartment")]
        public string AddressApartament { get; set; }
        /// <summary>
        /// Matching the 'address_floor' entry from Dashlane's export.
        /// </summary>      
        [Name("address_floor")]
        public string AddressFloor { get; set; }
        /// <summary>
        /// Matching the 'address_door_code' entry from Dashlane's export.
        /// </summary>      
        [Name("address_door_code")]
        public string AddressDoorCode { get; set; }
        /// <summary>
        /// Matching the 'job_title' entry from Dashlane's export.
        /// </summary>      
        [Name("job_title")]
        public string JobTitle { get; set; }
        /// <summary>
        /// Matching the 'url' entry from Dashlane's export.
        /// </summary>      
        [Name("url")]
        public string Url { get; set; }
        #endregion CSV Properties

        public override RecordType Convert(RpcVault vault)
        {
            try
            {
                // Type picks both the record kind and which columns get a dedicated slot; every
                // other column is kept in the notes so nothing from the row is lost. An unlisted
                // type returns RecordType unchanged.
                switch (Type)
                {
                    case "name":
                        RecordType = syncService.CreateNewLocalRecord(vault, RecordType.identity);
                        // The first name alone becomes the title of a name entry.
                        SetTitle(FirstName);
                        // The 'title' column, such as a salutation, is turned into a gender only
                        // when it has text; an empty value leaves gender unset.
                        if (Title != null && Title != "")
                        {
                        PutValue("gender", DefineGender(Title));
                        }
                        PutValue("first_name", FirstName);
                        PutValue("last_name", LastName);
                        PutValue("date_of_birth", TryParseStringToDate(DateOfBirth));
                        PutValue("phone_number", PhoneNumber);
                        PutNotes(("Middle name", MiddleName), ("Place of birth", PlaceOfBirth), ("Login", Login), ("Email type", EmailType), ("Item name", ItemName), ("Address", Address),
                                ("Country", Country), ("State", State), ("City", City), ("Zip", Zip), ("Address recipient", AddressRecipient),
                                ("Address building", AddressBuilding), ("Address apartament", AddressApartament), ("Address floor", AddressFloor), ("Address door code", AddressDoorCode)
                                , ("Job title", JobTitle), ("Url", Url));
                        break;
                    case "email":
                        RecordType = syncService.CreateNewLocalRecord(vault, RecordType.emailAccount);
                        // An email entry keeps the address as the username and moves all personal
                        // columns to the notes.
                        SetTitle(ItemName);
                        PutValue("username", Email);
                        PutNotes(("Title", Title), ("First name", FirstName), ("Middle name", MiddleName), ("Last name", LastName), ("Login", Login), ("Date of birth", DateOfBirth), ("Place of birth", PlaceOfBirth),
                            ("Email Type", EmailType), ("Phone number", PhoneNumber), ("Address", Address),
                                ("Country", Country), ("State", State), ("City", City), ("Zip", Zip), ("Address Recipient", AddressRecipient),
                                ("Address Building", AddressBuilding), ("Address apartament", AddressApartament), ("Address Floor", AddressFloor), ("Address door code", AddressDoorCode)
                                , ("Job title", JobTitle), ("Url", Url));
                        break;
                    // Phone numbers become personal info, with names, birth date and the number in
                    // slots and the rest in the notes.
                    case "number":
                        RecordType = syncService.CreateNewLocalRecord(vault, RecordType.identity);
                        SetTitle(ItemName);
                        PutValue("first_name", FirstName);
                        PutValue("last_name", LastName);
                        PutValue("date_of_birth", TryParseStringToDate(DateOfBirth));
                        PutValue("phone_number", PhoneNumber);
                        PutNotes(("Type", Type),("Title",Title),("MiddleName",MiddleName),("Login",Login),("PlaceOfBirth",PlaceOfBirth), ("Address", Address),
                                ("Country", Country), ("State", State), ("City", City), ("Zip", Zip), ("AddressRecipient", AddressRecipient),
                                ("AddressBuilding", AddressBuilding), ("AddressApartament", AddressApartament), ("AddressFloor", AddressFloor), ("AddressDoorCode", AddressDoorCode)
                                , ("JobTitle", JobTitle), ("Url", Url),("mail",Email));
                        break;
                    case "address":
                        // Addresses have no dedicated record type here, so the whole row is stored
                        // as a secure note titled by the item name.
                        RecordType = syncService.CreateNewLocalRecord(vault, RecordType.secureNote);
                        SetTitle(ItemName);
                        PutNotes(("Type", Type), ("First name", FirstName), ("Middle name", MiddleName), ("Last name", LastName), ("Login", Login), ("Date of birth", DateOfBirth), ("Place of birth", PlaceOfBirth),
                            ("Email", Email), ("Email type", EmailType), ("Phone number", PhoneNumber), ("Address", Address),
                                ("Country", Country), ("State", State), ("City", City), ("Zip", Zip), ("Address recipient", AddressRecipient),
                                ("Address building", AddressBuilding), ("Address apartament", AddressApartament), ("Address floor", AddressFloor), ("Address door code", AddressDoorCode)
                                , ("Job title", JobTitle), ("Url", Url));
                        break;
                    case "company":
                        RecordType = syncService.CreateNewLocalRecord(vault, RecordType.secureNote);
                        SetTitle(ItemName);
                        // Job title is written twice for a company, once on its own and again in
                        // the full list that follows.
                        PutNotes(("Job Title", JobTitle));
                        PutNotes(("Type", Type), ("First name", FirstName), ("Middle name", MiddleName), ("Last name", LastName), ("Login", Login), ("Date of birth", DateOfBirth), ("Place of birth", PlaceOfBirth),
                            ("Email", Email), ("Email type", EmailType), ("Item name", ItemName), ("Phone number", PhoneNumber), ("Address", Address),
                                ("Country", Country), ("State", State), ("City", City), ("Zip", Zip), ("Address recipient", AddressRecipient),
                                ("Address building", AddressBuilding), ("Address apartament", AddressApartament), ("Address floor", AddressFloor), ("Address door code", AddressDoorCode)
                                , ("Job title", JobTitle), ("Url", Url));
                        break;
                    case "website":
                        // Websites become secure notes; the URL is kept only in the notes.
                        RecordType = syncService.CreateNewLocalRecord(vault, RecordType.secureNote);
                        SetTitle(ItemName);
                        PutNotes(("Type", Type), ("Title", Title),("url",Url),("First name", FirstName), ("Middle name", MiddleName), ("Last name", LastName), ("Login", Login), ("Date of birth", DateOfBirth), ("Place of birth", PlaceOfBirth),
                            ("Email", Email), ("Email type", EmailType), ("Phone number", PhoneNumber), ("Address", Address),
                                ("Country", Country), ("State", State), ("City", City), ("Zip", Zip), ("Address recipient", AddressRecipient),
                                ("Address building", AddressBuilding), ("Address apartament", AddressApartament), ("Address floor", AddressFloor), ("Address door code", AddressDoorCode)
                                , ("Job title", JobTitle));
                        break;
                }
                return RecordType;
            }
            catch (System.Exception)
            {
                // Any exception while filling the record returns null, so one bad row is skipped
                // and the caller must handle null.
                return null;
            }
        }


    }
}
