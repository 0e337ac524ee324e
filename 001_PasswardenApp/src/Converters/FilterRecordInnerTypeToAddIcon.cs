/*
 * Maps a record type in the filter list to the DrawingImage shown for it, looking up each image by
 * key in the application-wide resources. Unlike RecordInnerTypeToAddIcon, it has an image for All
 * and none for Import. Only Convert is usable, because ConvertBack throws.
 */
using RpcClientExtended.DataObjects;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Passwarden.App.Converters
{
    public class FilterRecordInnerTypeToAddIcon : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // value must unbox to RecordInnerType, or the cast throws InvalidCastException before
            // the switch.
            var recordInnerType = (RecordInnerType)value;
            switch (recordInnerType)
            {
                case RecordInnerType.All:
                    // If a key is missing or its entry is not a DrawingImage, the as cast gives
                    // null, so that type shows no icon.
                    return Application.Current.Resources["all_itemsDrawingImage"] as DrawingImage;
                case RecordInnerType.Identity:
                    return Application.Current.Resources["IDsDrawingImage"] as DrawingImage;
                case RecordInnerType.Passport:
                    return Application.Current.Resources["passportDrawingImage"] as DrawingImage;
                case RecordInnerType.Driver_License:
                    return Application.Current.Resources["Driver_s_LicenseDrawingImage"] as DrawingImage;
                case RecordInnerType.Contact:
                    return Application.Current.Resources["contactsDrawingImage"] as DrawingImage;
                case RecordInnerType.Social_Security:
                    return Application.Current.Resources["Security_numberDrawingImage"] as DrawingImage;
                case RecordInnerType.Credit_Card:
                    return Application.Current.Resources["creditcardDrawingImage"] as DrawingImage;
                case RecordInnerType.Bank_Account:
                    return Application.Current.Resources["bank_accountDrawingImage"] as DrawingImage;
                case RecordInnerType.Login:
                    return Application.Current.Resources["loginsDrawingImage"] as DrawingImage;
                case RecordInnerType.License:
                    return Application.Current.Resources["licenseDrawingImage"] as DrawingImage;
                case RecordInnerType.Email:
                    return Application.Current.Resources["EmailItemDrawingImage"] as DrawingImage;
                // Card, Import and InvalidData have no filter icon, so break leaves the switch and
                // falls through to the null return below.
                case RecordInnerType.Card:
                case RecordInnerType.Import:
                case RecordInnerType.InvalidData:
                    break;
                case RecordInnerType.Wifi:
                    return Application.Current.Resources["wifiDrawingImage"] as DrawingImage;
                case RecordInnerType.Note:
                    return Application.Current.Resources["notesDrawingImage"] as DrawingImage;
                case RecordInnerType.Organization:
                    return Application.Current.Resources["vaultAddItemDrawingImage"] as DrawingImage;
                // A number cast to RecordInnerType that matches no listed member also ends here
                // with null.
                default:
                    break;
            }
            // Null is the shared result for every type without an image.
            return null;
        }

        /// <summary>
        /// Only one direction works: a binding that writes back through this converter throws
        /// NotImplementedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
