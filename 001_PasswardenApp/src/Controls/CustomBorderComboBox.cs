using System.Windows.Controls;
using System.Windows.Input;
using Passwarden.App.Helpers;

namespace Passwarden.App.Controls
{
    /// <summary>
    /// The drop-down of a dashboard problem card: a CustomComboBox whose list ends with a "reveal
    /// all" link (Reveal), which the card handles.
    /// </summary>
    public class CustomBorderComboBox : CustomComboBox
    {
        public TextBlock Reveal { get; } = new TextBlock { Text = "REVEAL_ALL".GetLocalizedString(), Cursor = Cursors.Hand };

        public CustomBorderComboBox()
        {
            ItemsPopup.Child = null;
            ItemsPopup.Child = new StackPanel { Children = { OptionsListView, Reveal } };
        }
    }
}
