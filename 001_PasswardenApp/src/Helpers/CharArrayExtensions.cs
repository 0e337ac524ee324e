/*
 * Detects whether a character is a basic Latin letter, A to Z or a to z.
 */
using System;
using System.Linq;

namespace Passwarden.App.Helpers
{
    public static class CharArrayExtensions
    {
        public static char[] LatinsChars;

        static CharArrayExtensions()
        {
            // Fills A to Z in slots 0 to 25, then a to z in 26 to 51.
            LatinsChars = new char[52];
            char ch = 'A';
            for (int i = 0; i < 26; i++)
            {
                LatinsChars[i] = ch;
                ch++;
            }

            ch = 'a';
            for (int i = 26; i < 52; i++)
            {
                LatinsChars[i] = ch;
                ch++;
            }
        }

        /// <summary>
        /// Linear search of the 52 letters; digits and accented letters such as é return false.
        /// </summary>
        public static bool IsCharLatin(this char Char)
        {
            return LatinsChars.Contains(Char);
        }
    }

}
