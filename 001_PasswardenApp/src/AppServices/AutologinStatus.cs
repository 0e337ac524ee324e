/*
 * Outcomes of an automatic login attempt; Success is the zero default value.
 */
namespace Passwarden.App.AppServices
{
    public enum AutologinStatus
    {
        Success,
        RpcError,
        InternetError,
        OfflineMode,
        UnconfirmedUser
    }
}
