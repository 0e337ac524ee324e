/*
 * Builds random passwords from a pool of lowercase letters, with optional digits, uppercase
 * letters and symbols. GeneratePass assembles and shuffles the pool, and GetRandomString picks
 * each character using bytes from RNGCryptoServiceProvider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Passwarden.App.AppServices
{
    public class PasswordGenerator
    {
        private static string GeneratePass(int length, bool numbers, bool cases, bool symdols)
        {
            var base64 = "abcdefghijklmnopqrstuvwxyz";
            if (numbers)
            {
                base64 += "0123456789";
            }

            if (cases)
            {
                base64 += "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            }

            if (symdols)
            {
                base64 += "*$-+?_&=!%{}/";
            }

            // The shuffle reorders the pool with a Random seeded from the current millisecond; the
            // set of characters stays the same.
            var seed = (int)DateTime.Now.Millisecond;
            Random rnd = new Random(seed);
            base64 = new string(base64.ToArray().OrderBy(i => rnd.Next()).ToArray());
            return GetRandomString(length, base64);
        }


        /// <summary>
        /// Validates input, then maps each eight random bytes to one character. The length cap
        /// keeps length * 8 within int, since 268435455 gives 2147483640 bytes, and Distinct drops
        /// repeated characters. Example: with 36 characters, a value of 100 gives index 100 % 36 =
        /// 28. A length of 0 returns an empty string.
        /// </summary>
        private static string GetRandomString(int length, IEnumerable<char> characterSet)
        {
            if (length < 0)
                throw new ArgumentException("length must not be negative", "length");
            if (length > int.MaxValue / 8)
                throw new ArgumentException("length is too big", "length");
            if (characterSet == null)
                throw new ArgumentNullException("characterSet");
            var characterArray = characterSet.Distinct().ToArray();
            if (characterArray.Length == 0)
                throw new ArgumentException("characterSet must not be empty", "characterSet");

            var bytes = new byte[length * 8];
            new RNGCryptoServiceProvider().GetBytes(bytes);
            var result = new char[length];
            for (int i = 0; i < length; i++)
            {
                ulong value = BitConverter.ToUInt64(bytes, i * 8);
                result[i] = characterArray[value % (uint)characterArray.Length];
            }
            return new string(result);
        }
    }
}
