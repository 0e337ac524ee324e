/*
 * Dialogs the app can show; None is listed last, so the zero default is Onboarding, not None.
 */
namespace Passwarden.App.AppServices
{
    public enum DialogType
    {
        Onboarding,
        TrialPage,
        DevicesOverflow,
        NotificationToFamily,
        SubscriptionEnded,
        SubscriptionEndedWithoutNotification,
        SubscriptionUpdated,
        PurchaseBenefitDialog,
        FastAddUser,
        ImportWizardFromOnbording,
        None
    }
}
