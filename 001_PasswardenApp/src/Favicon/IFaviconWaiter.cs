/*
 * Callback for an object awaiting a favicon; it receives the ready BitmapImage.
 */
using System.Windows.Media.Imaging;

namespace Passwarden.App.Favicon
{
    public interface IFaviconWaiter
    {
        void FaviconIsReady(BitmapImage icon);
    }
}
