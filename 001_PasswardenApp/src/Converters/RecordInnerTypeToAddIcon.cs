/*
 * Maps a record type to the DrawingImage shown on its add-item entry, reading each image by key
 * from the application-wide resources. Compared with FilterRecordInnerTypeToAddIcon, Import has an
 * image here and All does not. The converter works in one direction only, because ConvertBack
 * throws.
 */
using RpcClientExtended.DataObjects;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Passwarden.App.Converters
{
    public class RecordInnerTypeToAddIcon : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // value must unbox to RecordInnerType, or the cast throws InvalidCastException. A
            // missing key, or a resource that is not a DrawingImage, comes back as null through
            // the as cast.
            switch ((RecordInnerType)value)
            {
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
                case RecordInnerType.Wifi:
                    return Application.Current.Resources["wifiDrawingImage"] as DrawingImage;
                case RecordInnerType.Note:
                    return Application.Current.Resources["notesDrawingImage"] as DrawingImage;
                case RecordInnerType.Organization:
                    return Application.Current.Resources["vaultAddItemDrawingImage"] as DrawingImage;
                // Import is the one type here that maps to importDrawingImage; the filter
                // converter leaves it without an icon.
                case RecordInnerType.Import:
                    return Application.Current.Resources["importDrawingImage"] as DrawingImage;
                // Card, All, InvalidData and any unlisted enum number share the null result, so
                // those types have no add icon. To give one an image, add a case above default.
                case RecordInnerType.Card:
                case RecordInnerType.All:
                case RecordInnerType.InvalidData:
                default:
                    return null;
            }
        }

        /// <summary>
        /// Throws NotImplementedException if a binding writes back through this converter.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
