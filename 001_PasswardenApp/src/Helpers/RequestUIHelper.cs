
/*
 * Holds user-facing error and status messages for requests and forms, each looked up by
 * localization key. As get-only static properties with initializers, they are resolved once when
 * the class is first used and keep that text for the rest of the process. A language change after
 * that point therefore does not update them. Callers read these properties instead of resolving
 * the keys themselves, so changing a key here changes the message everywhere it is shown.
 */
namespace Passwarden.App.Helpers
{
    public static class RequestUIHelper
    {
        public static string GeneralRpcError { get; } = StringExtensions.GetLocalizedString("CHECK_INTERNET_CONNECTION");

        public static string BaseError { get; } = StringExtensions.GetLocalizedString("BASE_ERROR");

        public static string MasterPassExistError { get; } = StringExtensions.GetLocalizedString("MASTER_PASS_EXIST_ERROR");

        public static string WrongMasterError { get; } = StringExtensions.GetLocalizedString("WRONG_MASTER_ERROR");

        public static string WrongRecoveryKey { get; } = StringExtensions.GetLocalizedString("WRONG_RECOVERY_KEY_ERROR");

        public static string MasterReachedLimitError { get; } = StringExtensions.GetLocalizedString("MASTER_REACHED_LIMIT_ATTEMPS_ERROR");

        public static string PanicSameAsMasterError { get; } = StringExtensions.GetLocalizedString("PANIC_PASSWORD_SAME_AS_MASTER");

        public static string ImportFailedError { get; } = StringExtensions.GetLocalizedString("IMPORT_FAILED");

        public static string InviteError { get; } = StringExtensions.GetLocalizedString("INVITE_SEND_ERROR");

        public static string InviteNotFound { get; } = StringExtensions.GetLocalizedString("INVITE_NOT_FOUND");

        public static string ResendInviteLimitReached { get; } = StringExtensions.GetLocalizedString("MAIL_ATTEMPTS_EXCEED_ERROR");

        public static string PurchaseError { get; } = StringExtensions.GetLocalizedString("PURCHASE_ERROR");

        public static string Syncing { get; } = StringExtensions.GetLocalizedString("SYNC_IN_PROGRESS");

        /// <summary>
        /// These two messages come from the UAM_WPF localization source, not from the app's own
        /// StringExtensions, so their keys belong to that source.
        /// </summary>
        public static string PassNotEqualError { get; } = UAM_WPF.Helpers.StringExtensions.GetUAMLocalizedString("S_EMA_PASSWORD_CONFIRM_MUST_BE_THE_SAME");

        public static string PassInvalidSymbError { get; } = UAM_WPF.Helpers.StringExtensions.GetUAMLocalizedString("S_EMA_PASS_INVALID_SYMBOLS");

        public static string InvalidInviteThisUsers { get; } = StringExtensions.GetLocalizedString("FAILED_INVITE_USERS");

        public static string AlreadyInvitedUsers { get; } = StringExtensions.GetLocalizedString("ALREADY_INVITED_USERS");
    }


}
