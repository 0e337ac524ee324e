/*
 * Couples the WPF Frame that hosts a dialog's content with the boolean result that dialog reports.
 */
using System.Windows.Controls;

namespace Passwarden.App.Models
{
    public class DialogContainer
    {
       public Frame DialogFrame { get; set; }
       public bool DialogResult { get; set; }

    }
}
