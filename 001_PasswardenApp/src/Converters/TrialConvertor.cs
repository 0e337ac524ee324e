/*
 * Produces a Visibility from the private account status field alone, so the value being bound has
 * no effect on the result.
 */
using Passwarden.App.Helpers;
using RpcClientExtended.DataObjects;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Passwarden.App.Converters
{
    internal class TrialConvertor : IValueConverter
    {

        private AccountStatusData accountStatus;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-null field gives Visible and a null field gives Collapsed; value, parameter
            // and culture are not used.
            if (accountStatus != null)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
