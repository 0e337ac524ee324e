/*
 * Notification navigation entry whose count drives an unread flag as well as the badge.
 */
using System.Windows;
using GalaSoft.MvvmLight.Views;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.ViewModels;
using CommonServiceLocator;
using Passwarden.App.Helpers;

namespace Passwarden.App.Models
{
    public class ExternalNavigationNotificationItem : ExternalNavigationCounterItem
    {
        private bool hasUnreadNotifications;
        public bool HasUnreadNotifications
        {
            get => hasUnreadNotifications;
            set => Set(ref hasUnreadNotifications, value);
        }

        /// <summary>
        /// Hides the base ItemsCount with new. This setter, and with it the HasUnreadNotifications
        /// update, runs only when the item is assigned through this type. Assigning through an
        /// ExternalNavigationCounterItem reference runs the base setter and leaves the flag
        /// unchanged.
        /// </summary>
        public new int ItemsCount
        {
            get => itemsCount;
            set
            {
                Set(ref itemsCount, value);

                CounterVisibility = itemsCount != 0 ? Visibility.Visible : Visibility.Collapsed;
                HasUnreadNotifications = itemsCount != 0;
            }
        }
    }
}
