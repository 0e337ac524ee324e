/*
 * Immutable pair of navigation content and optional extra data.
 */
using System.Windows.Controls;

namespace Passwarden.App.Helpers
{
    public class CustomNavigationArgs
    {
        public object Content { get; private set; }
        public object ExtraData { get; private set; }
        public CustomNavigationArgs(object content, object extraData = null)
        {
            Content = content;
            ExtraData = extraData;
        }
    }
}
