/*
 * Holds the bindable state of one dark web monitor ticket: its text, counts, icon, height, colors
 * and the commands a view runs on click and hover. Each property raises change notification
 * through MvvmLight's Set, which skips the notification when the new value equals the old one.
 * Hover colors come from the shared theme service and are read each time they are asked for, so
 * they follow the current theme.
 */
using Passwarden.App.AppServices;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight;
using RpcClientExtended.DataObjects;
using System.Windows.Input;
using System.Windows.Media;

namespace Passwarden.App.Models
{
    public class DarkWebMonitor_Ticket : ViewModelBase
    {
        /// <summary>
        /// Resolved from the SimpleIoc container when the type is first used, so IThemeService must
        /// be registered before any ticket is created or a static member is touched.
        /// </summary>
        static IThemeService themeService = SimpleIoc.Default.GetInstance<IThemeService>();

        private string title;
        public string Title
        {
            get => title;
            set => Set(ref title, value);
        }

        private string description;
        public string Description
        {
            get => description;
            set => Set(ref description, value);
        }

        private bool inProgress;
        public bool InProgress
        {
            get => inProgress;
            set => Set(ref inProgress, value);
        }

        private string problemCount;
        public string ProblemCount
        {
            get => problemCount;
            set => Set(ref problemCount, value);
        }

        private DrawingImage ticket_Icon;
        public DrawingImage Ticket_Icon
        {
            get => ticket_Icon;
            set => Set(ref ticket_Icon, value);
        }

        private double height;
        public double Height
        {
            get => height;
            set => Set(ref height, value);
        }

        /// <summary>
        /// Starts every ticket at a height of 25; callers may change it later through Height.
        /// </summary>
        public DarkWebMonitor_Ticket()
        {

            Height = 25;
        }


        private int prioity;
        public int Prioity
        {
            get => prioity;
            set => Set(ref prioity, value);
        }

        private string viewModel;
        public string ViewModel
        {
            get => viewModel;
            set => Set(ref viewModel, value);
        }


        private int problemTaskCount;
        public int ProblemTaskCount
        {
            get => problemTaskCount;
            set => Set(ref problemTaskCount, value);
        }


        private string securityGuruColor;
        public string SecurityGuruColor
        {
            get => securityGuruColor;
            set => Set(ref securityGuruColor, value);
        }

        private ICommand viewCommand;
        public ICommand ViewCommand
        {
            get => viewCommand;
            set => Set(ref viewCommand, value);
        }

        private ICommand mouseOverCommand;
        public ICommand MouseOverCommand
        {
            get => mouseOverCommand;
            set => Set(ref mouseOverCommand, value);
        }

        private ICommand mouseLeaveCommand;
        public ICommand MouseLeaveCommand
        {
            get => mouseLeaveCommand;
            set => Set(ref mouseLeaveCommand, value);
        }

        private bool isEnabledTicket;
        public bool IsEnabledTicket
        {
            get => isEnabledTicket;
            set => Set(ref isEnabledTicket, value);
        }

        //for ticket mouse over 
        private string securityGuruOnMouseBackgroundColor;
        /// <summary>
        /// Each read returns the theme-based color from GetBackgroundColor() rather than a stored
        /// value, for example "#272A2F" under the dark theme.
        /// </summary>
        public string SecurityGuruOnMouseBackgroundColor
        {
            get => GetBackgroundColor();
            set => Set(ref securityGuruOnMouseBackgroundColor, GetBackgroundColor());
        }

        private string securityGuruOnMouseForegroundColor;
        public string SecurityGuruOnMouseForegroundColor
        {
            get => securityGuruOnMouseForegroundColor;
            set => Set(ref securityGuruOnMouseForegroundColor, value);
        }

        /// <summary>
        /// Maps the current theme to a hex text color. Light and any theme other than Dark give
        /// black "#000000"; Dark gives white "#FFFFFF".
        /// </summary>
        public string GetForegroundColor()
        {
            return themeService.Theme switch
            {
                Theme.Light => "#000000",
                Theme.Dark => "#FFFFFF",
                _ => "#000000",
            };
        }

        /// <summary>
        /// Follows the same pattern for the hover background: "#404465" for Light and any unlisted
        /// theme, and "#272A2F" for Dark.
        /// </summary>
        string GetBackgroundColor()
        {
            return themeService.Theme switch
            {
                Theme.Light => "#404465",
                Theme.Dark => "#272A2F",
                _ => "#404465"
            };
        }
    }
}
