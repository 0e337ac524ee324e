/*
 * Four kinds of crypto data, with InitParams as the zero default value.
 */
namespace Passwarden.App.AppServices
{
    public enum CryptoType
    {
        InitParams,
        Keychain,
        ServiceKeyChain,
        AccountStatus
    }
}
