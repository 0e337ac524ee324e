/*
 * Builds a random password one character at a time. For each position a character class is drawn,
 * and the value inside that class comes from Next. Next turns bytes from a cryptographic random
 * source into an unbiased integer in a half-open range. Lowercase is always allowed, so the retry
 * loop for each character always ends.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Passwarden.App.Helpers
{
    public static class PasswordGenerator
    {
        public static string GenerateNew(bool withCapitals, bool withDigits, bool withSymbols, int length)
        {
            // Setting Length fills the builder with null characters that the loop then overwrites.
            // A negative length throws, and zero returns an empty string.
            StringBuilder password = new StringBuilder { Length = length };

            (int,int) alpha = (65,'[');
            (int,int) lower = ('a','{');
            (int,int) digit = ('0',':');
            // The tuples above are ranges whose upper bound is exclusive, so ':' and '{' end the
            // digit and lowercase ranges just after '9' and 'z'.
            var spec = new[] { '!', '@', '#', '$', '%', '^', '&', '*', '(', ')'};


            for(int i = 0; i < password.Length; i++)
            {
                char puha = ' ';
                bool isFound = false;
                while (!isFound)
                {
                    // Each class has an equal chance, and a disabled class is simply drawn again.
                    // With only digits enabled, each character is a digit or a lowercase letter
                    // with a 1/2 chance each.
                    var rnd = Passwarden.App.Helpers.PasswordGenerator.Next(0,4) ;
                    switch (rnd)
                    {
                        case 0:
                            if (withCapitals)
                            {
                                puha = (char)Passwarden.App.Helpers.PasswordGenerator.Next(alpha.Item1,alpha.Item2) ;
                                isFound = true;
                            }
                            break;
                        case 1:
                            if (withDigits)
                            {
                                puha = (char)Passwarden.App.Helpers.PasswordGenerator.Next(digit.Item1,digit.Item2) ;
                                isFound = true;
                            }
                            break;
                        case 2:
                            if (withSymbols)
                            {
                                var pos = Passwarden.App.Helpers.PasswordGenerator.Next(0,spec.Length) ;
                                puha = spec[pos];
                                isFound = true;
                            }
                            break;
                        case 3:
                            puha = (char)Passwarden.App.Helpers.PasswordGenerator.Next(lower.Item1,lower.Item2) ;
                            isFound = true;
                            break;
                        default:
                            break;
                    }
                }
                password[i] = puha;
            }
            return password.ToString();
        }
        
        
        /// <summary>
        /// Returns a value in [minValue, maxValue) and requires maxValue &gt; minValue. Draws at or
        /// above the largest multiple of range below 2^32 are rejected so the modulo stays uniform.
        /// For range 10, 2^32 % 10 = 6, so rand must be below 4294967290.
        /// </summary>
        public static int Next(int minValue, int maxValue)
        {
            var rng = new RNGCryptoServiceProvider();
            byte[] buff = new byte[4];
            // Computed as long so the difference of two extreme int values cannot overflow.
            var range = (long)maxValue - minValue;
            uint rand;

            do
            {
                rng.GetBytes(buff);
                rand = BitConverter.ToUInt32(buff, 0);
            } while (rand >= ((long)UInt32.MaxValue + 1) - (((long)UInt32.MaxValue + 1) % range));

            return (int)(minValue + (rand % range));
        }
    }
}
