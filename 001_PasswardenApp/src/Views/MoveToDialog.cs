/*
 * Builds a dialog whose result type is Vault and binds it to a view model that receives both the
 * dialog and the record item being moved.
 */
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Interaction logic for MoveToDialog.xaml
    /// </summary>
    public partial class MoveToDialog : DialogBaseT<Vault>
    {
        public MoveToDialog(InternalNavigationRecordItem recordItem)
            : base(false)
        {

#pragma warning disable 612, 618
            // The data context is set before InitializeComponent, so markup bindings resolve
            // against the view model as soon as they load.
            DataContext = new MoveToDialogViewModel(this, recordItem);

            InitializeComponent();

#pragma warning restore 612, 618
        }

        private void ItemsList_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }
    }
}
