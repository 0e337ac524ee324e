/*
 * Decides whether one of three button rows on a notification is shown, using a two-value binding:
 * the notification's type and the row's tag text. A row is visible only when its tag names the
 * same type, so each notification shows one row.
 */
using Passwarden.App.Models;
using System;
using System.Windows;
using System.Windows.Data;

namespace Passwarden.App.Converters
{
    public class NotificationTypeToBtnsGridVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// values[0] must unbox to NotificationType, and values[1] must be non-null because
        /// ToString is called on it. The tag is compared by exact text against "InfoBtns",
        /// "InviteBtns" or "ShareBtns".
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Each row is visible for exactly one type: Info shows info, Invite shows invite,
            // Share shows share; the other pairs collapse.
            if ((NotificationType)values[0] == NotificationType.Info && values[1].ToString() == "InfoBtns")
            {
                return Visibility.Visible;
            }
            else if ((NotificationType)values[0] == NotificationType.Share && values[1].ToString() == "InfoBtns")
            {
                return Visibility.Collapsed;
            }
            else if ((NotificationType)values[0] == NotificationType.Invite && values[1].ToString() == "InfoBtns")
            {
                return Visibility.Collapsed;
            }
            else if ((NotificationType)values[0] == NotificationType.Info && values[1].ToString() == "InviteBtns")
            {
                // For example, a row tagged "InviteBtns" on an Info notification fails the first
                // three tests and collapses here.
                return Visibility.Collapsed;
            }
            else if ((NotificationType)values[0] == NotificationType.Invite && values[1].ToString() == "InviteBtns")
            {
                return Visibility.Visible;
            }
            else if ((NotificationType)values[0] == NotificationType.Share && values[1].ToString() == "InviteBtns")
            {
                return Visibility.Collapsed;
            }
            else if ((NotificationType)values[0] == NotificationType.Share && values[1].ToString() == "ShareBtns")
            {
                return Visibility.Visible;
            }
            else if ((NotificationType)values[0] == NotificationType.Info && values[1].ToString() == "ShareBtns")
            {
                return Visibility.Collapsed;
            }
            else if ((NotificationType)values[0] == NotificationType.Invite && values[1].ToString() == "ShareBtns")
            {
                return Visibility.Collapsed;
            }
            // Any other NotificationType member or any other tag text matches no branch and
            // returns null rather than a Visibility.
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
