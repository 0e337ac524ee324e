/*
 * Picks an email provider icon from a provider key string. It puts the POP, IMAP or SMTP variants
 * of one provider on a single image and falls back to the generic email icon.
 */
using RpcClientExtended.DataObjects;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Passwarden.App.Converters
{
    public class LocalicationKeyToIconSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Matching is exact and case-sensitive. A null value casts fine and reaches default,
            // but a non-string value throws InvalidCastException.
            switch ((string)value)
            {
                case "GMAIL_POP":
                case "GMAIL_IMAP":
                    return Application.Current.Resources["EmailGmailItemIcon"] as DrawingImage;
                case "YAHOO_POP":
                case "YAHOO_IMAP":
                    return Application.Current.Resources["EmailYahooItemIcon"] as DrawingImage;
                case "HOTMAIL":
                    return Application.Current.Resources["EmailOutlookItemIcon"] as DrawingImage;
                case "AOL_SMTP":
                case "AOL_POP":
                    return Application.Current.Resources["EmailAolItemIcon"] as DrawingImage;
                // OTHER and any unknown key, such as "gmail_pop" in lowercase, get the generic
                // EmailItemIcon.
                case "OTHER":
                default:
                    return Application.Current.Resources["EmailItemIcon"] as DrawingImage;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
