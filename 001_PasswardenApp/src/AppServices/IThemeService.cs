/*
 * Gets or sets the app theme, either Light or Dark.
 */
namespace Passwarden.App.AppServices
{
    public interface IThemeService
    {
        Theme Theme { get; set; }
    }
}
