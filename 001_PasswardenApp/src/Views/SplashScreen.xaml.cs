using System.Windows.Controls;

namespace Passwarden.App.Views
{
    /// <summary>
    /// The shell's first page, shown while the sign-in starts; registered as its own view model.
    /// </summary>
    public partial class SplashScreen : UserControl
    {
        public SplashScreen()
        {
            InitializeComponent();
        }
    }
}
