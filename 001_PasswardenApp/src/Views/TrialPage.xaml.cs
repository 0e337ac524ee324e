using System.Windows.Controls;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Interaction logic for TrialPage.xaml: the personal and family trial offers.
    /// </summary>
    public partial class TrialPage : UserControl
    {
        public TrialPage()
        {
            InitializeComponent();
        }
    }
}
