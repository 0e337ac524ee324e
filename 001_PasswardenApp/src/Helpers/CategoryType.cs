/*
 * Record categories 0 to 3, with AllItems set apart at 10.
 */
namespace Passwarden.App.Helpers
{
    public enum CategoryType
    {
        PersonalInfo,
        Payments,
        Accounts,
        SecureNotes,
        AllItems = 10
    }
}
