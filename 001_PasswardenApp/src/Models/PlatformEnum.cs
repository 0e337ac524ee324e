/*
 * Client platforms and browsers; Chrome is the zero default.
 */
namespace Passwarden.App.Models
{
    public enum PlatformEnum
    {
        Chrome,
        Firefox,
        Edge,
        iOS,
        Android,
        WebApp,
        macOS
    }
}
