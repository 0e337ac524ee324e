using System.Windows.Media;

namespace Passwarden.App.Helpers
{
    public static class ColorHelper
    {
        /// <summary>
        /// Convert Hex To Color
        /// </summary>
        /// <param name="hex">hex string value of the color</param>
        /// <returns>SolidColorBrush</returns>
        public static SolidColorBrush GetBrushFromHex(this string hex)
        {
            // Throws when the string cannot be parsed, and ConvertFromString also throws on null.
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        }
    }
}
