using System;
using System.Globalization;
using Passwarden.App.Helpers;

namespace Passwarden.App.Converters
{
    /// <summary>
    /// Localized name of a record kind, looked up by its enum name as the record list's type filter
    /// does; the default title of a record with none. Called from code only, in the shape of a
    /// value converter.
    /// </summary>
    public class RecordInnerTypeToTextIcon
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString().GetLocalizedString();
        }
    }
}
