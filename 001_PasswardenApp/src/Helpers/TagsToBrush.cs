using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls;

namespace Passwarden.App.Helpers
{
    public static class TagsToBrush
    {
        private static string DisabledColor = "#D1D9DD";
        private static string[] TagColors = new string[]
        {
            "#e57373",
            "#f06292",
            "#ba68c8",
            "#9575cd",
            "#7986cb",
            "#64b5f6",
            "#4fc3f7",
            "#4dd0e1",
            "#4db6ac",
            "#81c784",
            "#aed581",
            "#ff8a65",
            "#d4e157",
            "#673ab7",
            "#ffb74d",
            "#a1887f",
            "#90a4ae",
        };

        /// <summary>
        /// Method for hashing the provided string into one of several predetermined tag colors.
        /// </summary>
        /// <param name="name">The string to hash</param>
        /// <returns>The hex representation of the color that corresponds to the inputted string</returns>
        private static string TagColor(string name)
        {
            // A null name throws. An empty name is allowed and hashes a zero-length stream.
            using (MemoryStream stream = new MemoryStream(new UTF8Encoding().GetBytes(name)))
            {
                uint Hash = MurMurHash3.Hash(stream);
                // The index is always between 0 and 16. Editing or reordering the list changes the
                // colour of existing tags.
                return TagColors[ Hash % TagColors.Count()];
            }
        }

        public static string GetTagIconFromName(string name)
        {
            return TagColor(name);
        }
    }
}
