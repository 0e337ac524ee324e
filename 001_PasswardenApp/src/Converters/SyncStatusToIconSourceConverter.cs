/*
 * Maps a bound sync status to one of three drawing images held in the application resources, for
 * use from XAML; ConvertBack throws, so the binding can only run from source to target.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Passwarden.App.Converters
{
    public class SyncStatusToIconSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed SyncStatus; a null value throws when it is unboxed here.
            switch ((Models.SyncStatus)value)
            {
                case Models.SyncStatus.Good:
                    return (DrawingImage)Application.Current.Resources["SyncGoodIcon"];
                case Models.SyncStatus.Bad:
                    return (DrawingImage)Application.Current.Resources["SyncBadIcon"];
                case Models.SyncStatus.Updating:
                    return (DrawingImage)Application.Current.Resources["SyncingIcon"];
                // Any status outside the three listed cases yields null, so no icon is shown.
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
