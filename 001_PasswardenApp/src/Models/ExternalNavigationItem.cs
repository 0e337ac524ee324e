using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MahApps.Metro.Controls;

namespace Passwarden.App.Models
{
    /// <summary>
    /// Entry of the side menu: title, icon (a resource key, looked up again when the theme
    /// changes), counter, text brush and the command it runs.
    /// </summary>
    public class ExternalNavigationItem : HamburgerMenuItem, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        private string title;
        public string Title
        {
            get { return title; }
            set { Set(ref title, value); }
        }

        private string sideIconKey;
        public string SideIconKey
        {
            get { return sideIconKey; }
            set
            {
                Set(ref sideIconKey, value);
                UpdateSideIconSource();
            }
        }

        private ImageSource sideIconSource;
        public ImageSource SideIconSource
        {
            get { return sideIconSource; }
            private set { Set(ref sideIconSource, value); }
        }

        private int sideItemCounter;
        public int SideItemCounter
        {
            get { return sideItemCounter; }
            set { Set(ref sideItemCounter, value); }
        }

        private Brush foreground = Brushes.White;
        public Brush Foreground
        {
            get { return foreground; }
            set { Set(ref foreground, value); }
        }

        private ICommand viewCommand;
        public ICommand ViewCommand
        {
            get { return viewCommand; }
            set { Set(ref viewCommand, value); }
        }

        /// <summary>
        /// Looks the icon up under SideIconKey in the application's resources, which hold the
        /// current theme's icons.
        /// </summary>
        public void UpdateSideIconSource()
        {
            SideIconSource = SideIconKey == null ? null : Application.Current?.TryFindResource(SideIconKey) as ImageSource;
        }
    }

    /// <summary>
    /// The dashboard entry of the options list.
    /// </summary>
    public class ExternalNavigationDashbord : ExternalNavigationItem
    {
    }
}
