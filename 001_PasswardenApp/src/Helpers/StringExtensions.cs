/*
 * Static string helpers: capitalising and reversing text, looking up localized text in the app's
 * resource set with the key as fallback, truncation, tag stripping, encrypting through an encoder
 * taken from the SimpleIoc container, and recomputing a formatted price. The methods keep no
 * shared state. Each localization call builds a new ResourceManager, and each encrypt or decrypt
 * call resolves the encoder again. The localization and price helpers catch failures and return a
 * fallback (the key, or an empty string) instead of throwing.
 */
using Passwarden.App.AppServices;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;

namespace Passwarden.App.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// Uppercases the first character and lowercases the rest, so "hELLO" becomes "Hello".
        /// Null, empty and one-character strings come back unchanged, so "a" stays lowercase.
        /// </summary>
        public static string ToCamelCase(this string str)
        {
            if (!string.IsNullOrEmpty(str) && str.Length > 1)
            {
                return char.ToUpperInvariant(str[0]) + str.Substring(1).ToLowerInvariant();
            }
            return str;
        }

        /// <summary>
        /// Joins str, separator and second. When str is null or empty, only second is returned with
        /// no leading separator. A null separator concatenates as empty, so "a".ConcatWith("b")
        /// gives "ab".
        /// </summary>
        public static string ConcatWith(this string str, string second, string separator = null)
        {
            if (!string.IsNullOrEmpty(str))
            {
                return str + separator + second;
            }
            return second;
        }

        /// <summary>
        /// Reverses by UTF-16 code unit. A null receiver throws NullReferenceException at
        /// ToCharArray.
        /// </summary>
        public static string ReverseToString(this string s)
        {
            char[] rev = s.ToCharArray();
            Array.Reverse(rev);
            return new string(rev);
        }

        /// <summary>
        /// Type.GetType without an assembly name searches only the calling assembly and the core
        /// library; the type's assembly then holds the resource set of the same name. A missing or
        /// empty entry, or any exception, returns the key itself.
        /// </summary>
        public static string GetLocalizedString(this string resourceKey, params object[] args)
        {
            var result = string.Empty;

            const string resourceName = "Passwarden.App.Strings.Translation";
            try
            {
                var type = Type.GetType(resourceName);
                // If no type of that name is found, type is null and type.Assembly throws; the
                // catch turns this into the key fallback.
                result = new ResourceManager(resourceName, type.Assembly).GetString(resourceKey);
                if (string.IsNullOrEmpty(result))
                {
                    result = resourceKey;
                }
            }
            catch
            {
                result = resourceKey;
            }
            return result;
        }
        /// <summary>
        /// Does the same lookup, then puts argss in place of every "%s". Only when the text has no
        /// "%s" is "{0}" replaced instead, so a text holding both keeps its "{0}". Example: "Hi %s"
        /// with "Ann" gives "Hi Ann".
        /// </summary>
        public static string GetLocalizedStringWithArg(this string resourceKey, string argss, params object[] args)
        {
            var result = string.Empty;

            const string resourceName = "Passwarden.App.Strings.Translation";
            try
            {
                var type = Type.GetType(resourceName);
                result = new ResourceManager(resourceName, type.Assembly).GetString(resourceKey);
                // A missing entry returns the key at once; an empty entry falls through to the
                // empty check below.
                if (result == null)
                {
                    return resourceKey;
                }
                if (result.Contains("%s"))
                    result = result.Replace("%s", argss);
                else if (result.Contains("{0}"))
                    result = result.Replace("{0}", argss);

                if (string.IsNullOrEmpty(result))
                {
                    result = resourceKey;
                }
            }
            catch
            {
                result = resourceKey;
            }
            return result;
        }

        #region extension methods
        /// <summary>
        /// Determines whether the specified string occurs within this string when compared using the specified comparison option.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="toCheck"></param>
        /// <param name="comp"></param>
        /// <returns><c>true</c> if <paramref name="toCheck"/> occurs within <paramref name="source"/>; otherwise, <c>false</c>.</returns>
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            // With a null source the null-conditional yields null, and null >= 0 is false, so a
            // null source never contains anything.
            return source?.IndexOf(toCheck, comp) >= 0;
        }

        /// <summary>
        ///     <para>
        ///         Truncates the string to the specified length.
        ///     </para>
        /// 
        ///     <para>
        ///         If the <paramref name="source"/> string is null, then this method is a no-op.
        ///     </para>
        /// 
        ///     <para>
        ///         You can use a <see cref="Ref{T}"/> object to determine if the string has been truncated.
        ///     </para>
        /// </summary>
        /// <param name="source">This is the string to be truncated to the specified length; the string itself</param>
        /// <param name="length">This is the length to truncate the string to if it is longer.  If 0 is passed in, this is a noop</param>
        /// <param name="isFieldLengthExceeded">This is a reference type that allows the user to know if their string parameter was truncated</param>
        /// <returns>The truncated string</returns>
        public static string Limit(this string source, ulong length, Ref<bool> isFieldLengthExceeded = null)
        {
            if (length > 0 && source != null)
            {
                // Convert.ToInt32 throws OverflowException when length exceeds int.MaxValue, and
                // nothing here catches it.
                var maxLength = Convert.ToInt32(length);

                if (maxLength < source.Length)
                {
                    // The flag is only ever set to true. The caller must start it at false, since
                    // a string within the limit leaves it untouched.
                    if (isFieldLengthExceeded != null) isFieldLengthExceeded.Field = true;

                    var result = source.Substring(0, maxLength);

                    return result;
                }
            }

            return source;
        }

        public static string ReverseCustom(this string source)
        {
            return new string(source.ToCharArray().Reverse().ToArray());
        }

        public static string RemoveReferenceFromString(this string text)
        {
            // The lazy patterns remove the shortest span, so "<b>x</b>" leaves "x", and "." does
            // not match newlines, so a tag split across lines stays. The second pattern removes
            // from any "&" to the next ";" on the line, so "a &amp; b" becomes "a  b".
            text = Regex.Replace(text, "<.*?>", string.Empty);
            text = Regex.Replace(text, "&.*?;", string.Empty);
            return text;
        }

        /// <summary>
        /// As an extension method it can be called on a null reference without throwing.
        /// </summary>
        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        public static string EncryptWithDefaultKeys(this string str)
        {
            // The encoder is resolved before the empty check, so it must be registered in
            // SimpleIoc even when the input is empty.
            var service = SimpleIoc.Default.GetInstance<IAesEncoder>();
            // Null and empty input are returned unchanged without calling the encoder.
            if (!IsNullOrEmpty(str))
            {
                return service.EncryptString(str, "{key:'<AES_KEY_BASE64>',iv:'<AES_IV_BASE64>'}");
            }

            return str;
        }

        public static string DecryptWithDefaultKeys(this string str)
        {
            var service = SimpleIoc.Default.GetInstance<IAesEncoder>();
            // Like the encrypt helper, null or empty input is returned as is and the encoder is
            // not called.
            if (!IsNullOrEmpty(str))
            {
                return service.DecryptString(str, "");
            }

            return str;
        }

        /// <summary>
        /// Returns str unless it is null or empty, in which case replace is returned.
        /// Whitespace-only strings are kept.
        /// </summary>
        public static string IsNullOrReplace(this string str, string replace)
        {
            if (!IsNullOrEmpty(str))
            {
                return str;
            }
            return replace;
        }

        /// <summary>
        /// Keeps, in order, every character that is not a digit, space, dot or comma, so "US$
        /// 1,234.56" gives "US$". A null str throws in the foreach.
        /// </summary>
        public static string GetMoneyTitle(this string str)
        {
            var result = "";
            foreach (char s in str)
            {
                if (s == ' ' || s == '.' || s == ',')
                {
                    continue;
                }
                else if (s < '0' || s > '9')
                {
                    result += s;
                }
            }
            return result;
        }
        public enum Operations
        {
            Plus,
            Minus,
            Division,
            Multiplication
        };
        /// <summary>
        /// Takes the integer part of the first number in a formatted price and applies the
        /// operation with modif. It then puts the result, formatted for the user's region, between
        /// the original prefix and suffix. Example: "$12.99" with Plus 2 gives first=1 and
        /// lastOne=5; str[3] is '.', so lastTwo=3, number="12" and value=14. With an en-US culture,
        /// "14.00" replaces "12.99", giving "$14.00", so the cents are dropped. Any exception
        /// yields "".
        /// </summary>
        public static string ModifyFormattedPrice(this string str, int modif, Operations operation)
        {
            try
            {
                var countryCode = new Windows.Globalization.GeographicRegion().CodeTwoLetter;
                var result = "";
                var first = -1;
                int lastTwo = -1;
                int lastOne = -1;
                var number = "";
                for (int i = 0; i < str.Length; ++i)
                {
                    if (char.IsDigit(str[i]))
                    {
                        first = i;
                        break;
                    }
                }
                for (int i = str.Length - 1; i >= 0; --i)
                {
                    if (char.IsDigit(str[i]))
                    {
                        lastOne = i;
                        break;
                    }
                }
                // A non-digit two places before the last digit marks a two-digit fractional part.
                // With no digit at all, lastOne is -1, the index is negative, and the throw ends
                // in the catch returning "".
                if (!char.IsDigit(str[lastOne - 2]))
                {
                    lastTwo = lastOne - 2;
                }
                else
                {
                    // When that character is a digit, the whole run up to lastOne is the integer
                    // part: for "$123", lastTwo=3 is bumped to 4 below, and number becomes "123".
                    lastTwo = lastOne;
                }

                if (first != -1 && lastOne == -1)
                {
                    lastOne = str.Length - 1;
                }
                if (first != -1 && lastOne != -1)
                {
                    if (lastOne == lastTwo)
                        lastTwo++;
                    // Only digits are collected, so group separators are skipped: "1,234.50"
                    // yields 1234.
                    for (int i = first; i < lastTwo; ++i)
                    {
                        if (char.IsDigit(str[i]))
                            number += str[i];
                    }
                    // An empty number (as for "$12", where lastTwo=0 and the loop runs zero times)
                    // or one beyond int range makes int.Parse throw, and the method returns "".
                    int value = int.Parse(number);
                    switch (operation)
                    {
                        case Operations.Plus:
                            value += modif;
                            break;
                        case Operations.Minus:
                            value -= modif;
                            break;
                        case Operations.Multiplication:
                            value *= modif;
                            break;
                        case Operations.Division:
                            // Division truncates toward zero, and modif 0 throws
                            // DivideByZeroException, which is caught as "". Plus, minus and
                            // multiplication wrap on overflow in the default unchecked context.
                            value /= modif;
                            break;
                    }
                    // A region code is not a culture name ("US", "JP"), so the number takes the
                    // format of a culture of that region, or the current one when none is found.
                    number = value.ToString("n", CultureInfo.GetCultures(CultureTypes.SpecificCultures).FirstOrDefault(c => c.Name.EndsWith("-" + countryCode)));
                    // Copies the text before the first digit, such as the currency sign.
                    for (int i = 0; i < first; ++i)
                    {
                        result += str[i];
                    }
                    result += number;
                    // Copies the text after the last digit, such as a trailing currency code.
                    for (int i = lastOne + 1; i < str.Length; ++i)
                    {
                        result += str[i];
                    }
                }
                return result;
            }
            catch
            {
                return "";
            }
        }
        #endregion
    }
}
