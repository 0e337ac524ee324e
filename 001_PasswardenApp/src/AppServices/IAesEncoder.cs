/*
 * String encrypt and decrypt pair that takes its keys as one JSON string.
 */
namespace Passwarden.App.AppServices
{
    public interface IAesEncoder
    {
        string EncryptString(string inputString, string jsonKeys);

        string DecryptString(string inputString, string jsonKeys);
    }
}
