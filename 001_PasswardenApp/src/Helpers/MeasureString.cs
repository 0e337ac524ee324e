/*
 * Estimates the on-screen size of a string drawn in the default TextBlock font at a given size.
 */
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Typeface = System.Windows.Media.Typeface;

namespace Passwarden.App.Helpers
{
    public static class MeasureString
    {
        /// <summary>
        /// Used only to read the default font family, style, weight and stretch.
        /// </summary>
        private static readonly TextBlock textBlock = new TextBlock();

        public static Size GetSize(string candidate, double fontSize = 12.0)
        {
            if (candidate == null)
            {
                // A null string measures as zero width and zero height.
                return new Size();
            }
            var formattedText = new FormattedText(
                candidate,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                fontSize,
                System.Windows.Media.Brushes.Black,
                new NumberSubstitution(),
                1);
            // Adds 2 units of width for each space inside the trimmed text, so "a b c" gains 4;
            // leading and trailing spaces add nothing.
            int addWigth = 2 * candidate.Trim().Where(cur => cur == ' ').Count();

            return new Size(formattedText.Width + addWigth, formattedText.Height);
        }
    }
}
