/*
 * Shows the notifications list. When the inner view reports that it has loaded, the page fetches
 * the items once, unless the interceptor reports Locked. It tracks collection changes to show or
 * hide the button strip and, in the light theme, restyles the third navigation option. Unloading
 * undoes each step: it unsubscribes, clears the collection and restores the option's icon and
 * white text. isLoaded pairs load and unload so each runs once per cycle.
 */
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Interaction logic for NotificationsPage.xaml
    /// </summary>
    public partial class NotificationsPage : UserControl
    {
        /// <summary>
        /// Resolved once in the static constructor and shared by every page instance.
        /// </summary>
        private static OSActionInterceptor oSActionInterceptor;
        private IThemeService themeService = SimpleIoc.Default.GetInstance<IThemeService>();

        static NotificationsPage()
        {
            oSActionInterceptor = SimpleIoc.Default.GetInstance<OSActionInterceptor>();
        }
        public NotificationsPage()
        {
            InitializeComponent();
        }

        private bool isLoaded = false;

        private void InternalNavigationNotificationsView_InternalLoaded()
        {
            // While Locked is true nothing happens and isLoaded stays false, so a later
            // InternalLoaded can still load the list.
            if (!isLoaded && !oSActionInterceptor.Locked)
            {
                // The flag is set before fetching, so a repeated InternalLoaded does not fetch or
                // subscribe a second time.
                isLoaded = true;

                (DataContext as NotificationsViewModel)?.RetrieveCollection();
                if ((DataContext as NotificationsViewModel)?.ItemsSource != null)
                {
                    (DataContext as NotificationsViewModel).ItemsSource.CollectionChanged += ItemsSource_CollectionChanged;
                }

                // An empty collection collapses the button strip and any other count shows it.
                // ItemsSource_CollectionChanged then keeps this in step.
                if ((this.DataContext as NotificationsViewModel)?.ItemsSource.Count == 0)
                {
                    InternalCollection.BorderButtons.Visibility = Visibility.Collapsed;
                }
                else
                {
                    InternalCollection.BorderButtons.Visibility = Visibility.Visible;
                }

                try
                {

                    // Index 2 of OptionsItemsSource is styled by position. Any failure, such as a
                    // missing item or a null cast result, is swallowed so the styling never stops
                    // the load. The hex string is parsed into a Color by ColorConverter.
                    if (themeService.Theme == Theme.Light)
                    {
                        ExternalNavigationViewModel externalNavigationViewModel = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();
                        (externalNavigationViewModel.OptionsItemsSource[2] as ExternalNavigationItem).SideIconKey =
                                                        "NotificationSideIconLight";
                        (externalNavigationViewModel.OptionsItemsSource[2] as ExternalNavigationItem).Foreground =
                                                        new SolidColorBrush((Color)ColorConverter.ConvertFromString("#404465"));
                    }
                }
                catch(Exception) {}

            }
        }

        /// <summary>
        /// The list loads after the page opens, so the read-all and delete-all buttons follow its
        /// count.
        /// </summary>
        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The sender is the collection that raised the event, so its count after the change
            // decides visibility. For example, 1 to 0 collapses the buttons.
            InternalCollection.BorderButtons.Visibility = (sender as ICollection).Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // An unload without a matching load does nothing.
            if (isLoaded)
            {
                isLoaded = false;
                // The handler is removed first, so no change raised while the collection is
                // cleared reaches it.
                if ((DataContext as NotificationsViewModel)?.ItemsSource != null)
                {
                    (DataContext as NotificationsViewModel).ItemsSource.CollectionChanged -= ItemsSource_CollectionChanged;
                }
                (DataContext as NotificationsViewModel)?.ClearCollection();

                try
                {
                    // Restores the icon key and white foreground that the load step replaced in
                    // the light theme. Errors are swallowed here as well.
                    if (themeService.Theme == Theme.Light)
                    {
                        ExternalNavigationViewModel externalNavigationViewModel = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();
                        (externalNavigationViewModel.OptionsItemsSource[2] as ExternalNavigationItem).SideIconKey = "NotificationSideIcon";
                        (externalNavigationViewModel.OptionsItemsSource[2] as ExternalNavigationItem).Foreground =
                                                        new SolidColorBrush(Colors.White);
                    }
                }
                catch (Exception) { }
            }
        }
    }
}
