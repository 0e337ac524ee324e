/*
 * Detects a payment card's brand from its leading digits and checks the number with the Luhn
 * checksum and a per-brand length rule. Brand and length patterns sit in two static lists filled
 * lazily on the first ProcessCardNumber call. Every brand pattern is tried; when several match,
 * fixed precedence rules pick one, and unresolved overlaps return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Passwarden.App.Helpers
{
    /// <summary>
    /// Result of ProcessCardNumber: the chosen brand key and the checksum and length outcomes.
    /// </summary>
    public class BackCardResult
    {
        public string MatchedType { get; set; }
        public bool IsCardValid { get; set; }
        public bool IsCardLengthValid { get; set; }
    }

    public static class BankCardHelper
    {
        /// <summary>
        /// Pairs of brand key and regex; diners_club appears twice so either prefix pattern maps to
        /// it.
        /// </summary>
        static List<(string, string)> bankTypeRegPairs = new List<(string, string)>();
        static List<(string, string)> bankLenRegPairs = new List<(string, string)>();

        public static BackCardResult ProcessCardNumber(string number)
        {
            // Null, empty or shorter than four characters yields null rather than a result.
            if (string.IsNullOrEmpty(number) || number.Length < 4)
            {
                return null;
            }

            if (bankTypeRegPairs == null || bankTypeRegPairs.Count == 0)
            {
                InitFromUITypes();
            }

            var types = new List<string>();

            foreach (var pair in bankTypeRegPairs)
            {
                if (Regex.IsMatch(number, pair.Item2))
                {
                    types.Add(pair.Item1);
                }
            }

            // No brand prefix matched, so there is nothing to report.
            if (types.Count == 0)
            {
                return null;
            }

            if (types.Count == 1)
            {
                return new BackCardResult()
                {
                    MatchedType = types[0]
                    , IsCardValid = ValidateCardNumber(number)
                    , IsCardLengthValid = ValidateCardLength(number, types[0])
                };
            }
            else if (types.Count > 1)
            {
                // Every visa_electron prefix starts with 4, so such numbers always match visa as
                // well; the narrower brand wins.
                if (types.Contains("visa") && types.Contains("visa_electron"))
                {
                    return new BackCardResult()
                    {
                        MatchedType = "visa_electron"
                        , IsCardValid = ValidateCardNumber(number)
                        , IsCardLengthValid = ValidateCardLength(number, "visa_electron")
                    };
                }
                else if (types.Contains("laser") && types.Contains("maestro"))
                {
                    // IsCardLengthValid is not set here and stays false.
                    return new BackCardResult()
                    {
                        MatchedType = "laser"
                        , IsCardValid = ValidateCardNumber(number)
                    };
                }
                else if (types.Contains("maestro"))
                {
                    // Takes the first non-maestro brand in list order, e.g. a 6011 prefix matches
                    // discover and maestro and resolves to discover; 62 resolves to union_pay.
                    return new BackCardResult()
                    {
                        MatchedType = types.First((i) => { return i != "maestro"; })
                        , IsCardValid = ValidateCardNumber(number)
                        , IsCardLengthValid = ValidateCardLength(number, types.First((i) => { return i != "maestro"; }))
                    };
                }
                else if(types.Contains("diners_club"))
                {
                    // Covers overlaps such as 30 prefixes matching carte_blanche too, or 54 and 55
                    // matching mastercard.
                    return new BackCardResult()
                    {
                        MatchedType = "diners_club"
                        , IsCardValid = ValidateCardNumber(number)
                        , IsCardLengthValid = ValidateCardLength(number, "diners_club")
                    };
                }
            }

            // Reached when several brands matched but no rule above applies.
            return null;
        }

        /// <summary>
        /// Looks up the length pattern for brand v and tests the whole number against it.
        /// </summary>
        static bool ValidateCardLength(string number, string v)
        {
            return Regex.IsMatch(number, bankLenRegPairs.First((i) => { return i.Item1 == v; }).Item2);
        }

        /// <summary>
        /// Luhn check: digits in odd positions from the right are added as is, the others doubled
        /// with their digit sum added. Example "18": 8, then 1 * 2 = 2, total 10, so valid.
        /// </summary>
        public static bool ValidateCardNumber(string number)
        {
            int sum = 0;

            for (int i = number.Length - 1; i >= 0; i -= 2)
            {
                sum += (number[i] - '0');
            }

            for (int i = number.Length - 2; i >= 0; i -= 2)
            {
                var digit = (number[i] - '0') * 2;
                for (; digit > 0; digit /= 10)
                {
                    sum = sum + digit % 10;
                }
            }

            return sum % 10 == 0;
        }

        /// <summary>
        /// Clears and then replaces both lists; the length patterns accept digits only, e.g. visa
        /// requires exactly 13, 16 or 19 digits.
        /// </summary>
        static void InitFromUITypes()
        {
            bankTypeRegPairs.Clear();
            bankLenRegPairs.Clear();

            try
            {
                bankTypeRegPairs = new List<(string, string)>()
                {
                    (("visa"),("^4\\d+$")),
                    (("mastercard"),("^(?:5[1-5][0-9]{2}|222[1-9]|22[3-9][0-9]|2[3-6][0-9]{2}|27[01][0-9]|2720)\\d+$")),
                    (("american_express"),("^3[47][0-9]\\d+$")),
                    (("discover"),("^6(?:011|5[0-9]{2})\\d+$")),
                    (("diners_club"),("^3(?:0[0-5]|[68][0-9])\\d+$")),
                    (("diners_club"),("^5[4-5]{1}\\d+$")),
                    (("carte_blanche"),("^30[0-5]{1}\\d+$")),
                    (("jcb"),("^(?:2131|1800|35\\d{3})\\d+$")),
                    (("visa_electron"),("^(4026|417500|4405|4508|4844|4913|4917)\\d+$")),
                    (("maestro"),("^((50|5[6-8]{1}|6)\\d+)$")),
                    (("laser"),("^(6304|6706|6709|6771)\\d+$")),
                    (("union_pay"),("^62\\d+$"))
                };

                bankLenRegPairs = new List<(string, string)>()
                {
                    (("visa"),("^(?=(?:.{13}|.{16}|.{19})$)[0-9]*$")),
                    (("mastercard"),("^\\d{16}$")),
                    (("american_express"),("^\\d{15}$")),
                    (("discover"),("^(?=(?:.{16}|.{19})$)[0-9]*$")),
                    (("diners_club"),("^(?=(?:.{14}|.{16})$)[0-9]*$")),
                    (("carte_blanche"),("^(?=(?:.{14}|.{16})$)[0-9]*$")),
                    (("jcb"),  ("^(?=(?:.{16}|.{19})$)[0-9]*$")),
                    (("visa_electron"),("^\\d{16}$")),
                    (("maestro"),  ("^\\d{12,19}$")),
                    (("laser"),    ("^\\d{16,19}$")),
                    (("union_pay"),("^\\d{16,19}$"))

                };
            }
            catch (Exception) { }
        }
    }

}
