/*
 * Picks the import instructions text for a file extension in values[1] and inserts values[0] as
 * its argument.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Passwarden.App.Helpers;

namespace Passwarden.App.Converters
{

    public class ExportYourDataToTextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Extensions are compared exactly, with the leading dot and case-sensitive, so ".CSV"
            // or null gives an empty string. A non-string values[0] is passed on as null.
            switch (values[1] as string)
            {
                case ".csv":
                    return StringExtensions.GetLocalizedStringWithArg("IMPORT_MODAL_INSTRUCTIONS_DATA_CSV", values[0] as string);
                case ".1pif":
                    return StringExtensions.GetLocalizedStringWithArg("IMPORT_MODAL_INSTRUCTIONS_DATA_TXT_PIF", values[0] as string);
                case ".json":
                    return StringExtensions.GetLocalizedStringWithArg("IMPORT_MODAL_INSTRUCTIONS_DATA_JSON", values[0] as string);
                default:
                    return "";
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Instruction text is display-only, so there is nothing to convert back.
            throw new NotSupportedException();
        }
    }
}
