/*
 * Subscription tiers with fixed values 0 to 4, with FreeUser at zero.
 */
namespace Passwarden.App.AppServices
{
    public enum SubscriptionType
    {
        FreeUser = 0,
        Personal = 1,
        PersonalPlus = 2,
        Family = 3,
        Business = 4
    }
}
