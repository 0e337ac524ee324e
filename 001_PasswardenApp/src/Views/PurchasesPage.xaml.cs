using System.Windows.Controls;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Interaction logic for PurchasesPage.xaml: the plans on sale, each bought through its
    /// PurchaseCommand.
    /// </summary>
    public partial class PurchasesPage : UserControl
    {
        public PurchasesPage()
        {
            InitializeComponent();
        }
    }
}
