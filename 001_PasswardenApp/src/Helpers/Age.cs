/*
 * Breaks the span between two instants into calendar years, months and days plus clock hours,
 * minutes and seconds, and renders it as text of up to a chosen number of nonzero parts. Every
 * constructor and factory funnels into Count, which swaps reversed endpoints and records that in
 * IsNegative, so no component is ever negative. The factories differ only in their reference
 * point, measuring against DateTime.Today, DateTime.Now or a given end.
 */
using System;

namespace Passwarden.App.Helpers
{
    public class Age
    {
        public bool IsNegative { get; private set; }

        public int Years { get; private set; }

        public int Months { get; private set; }

        public int Days { get; private set; }

        public int Hours { get; private set; }

        public int Minutes { get; private set; }

        public int Seconds { get; private set; }

        /// <summary>
        /// Components are never negative, so a zero sum means every part is zero.
        /// </summary>
        public bool IsNegativeOrZero => IsNegative || Years + Months + Days + Hours + Minutes + Seconds == 0;

        private Age() { }

        public Age(DateTime start, DateTime end)
        {
            Count(start, end, this);
        }

        public static Age FromDays(int days)
        {
            var a = new Age();
            Count(DateTime.Today, DateTime.Now.AddDays(days), a);
            return a;
        }

        public static Age FromDuration(TimeSpan duration)
        {
            var a = new Age();
            Count(DateTime.Today, DateTime.Today.Add(duration), a);
            return a;
        }

        public static Age FromDuration(DateTime expTime)
        {
            var a = new Age();
            Count(DateTime.Today, expTime, a);
            return a;
        }

        public static Age FromDate(DateTime start)
        {
            // Positive when start lies in the future; the difference is then counted from today's
            // midnight, so a past start yields an Age with IsNegative set.
            var a = start.ToLocalTime() - DateTime.Now;
            return FromDuration(a);
        }

        public static Age ToDate(DateTime end)
        {
            var a = new Age();
            Count(DateTime.Now, end, a);
            return a;
        }

        public uint TotalHours
        {
            get
            {
                uint ret = 0;
                // Counts a year as 365 days and uses only Years, Days and Hours; 0 is returned for
                // negative or empty ages.
                if (!IsNegativeOrZero)
                    ret = (uint)(Years * 365 * 24 + Days * 24 + Hours);
                return ret;
            }
        }

        public override string ToString()
        {
            return ToString(3);
        }

        /// <summary>
        /// Parts go from years down to seconds; zero parts are skipped and do not count toward
        /// maxItems. Example: 2 months, 5 hours, 3 minutes, 10 seconds with maxItems 3 keeps the
        /// months, hours and minutes parts. IsNegative is not shown in the text.
        /// </summary>
        public string ToString(int maxItems)
        {
            int cnt = 0;
            string ret = string.Empty;
            avr(ref ret, Years, "YEARS".GetLocalizedString(), ref cnt, maxItems);
            avr(ref ret, Months, "MONTHS".GetLocalizedString(), ref cnt, maxItems);
            avr(ref ret, Days, "DAYS".GetLocalizedString(), ref cnt, maxItems);
            avr(ref ret, Hours, "HOURS".GetLocalizedString(), ref cnt, maxItems);
            avr(ref ret, Minutes, "MIN".GetLocalizedString(), ref cnt, maxItems);
            avr(ref ret, Seconds, "SEC".GetLocalizedString(), ref cnt, maxItems);

            return ret;
        }

        /// <summary>
        /// Years, Months and Days come from the calendar dates alone, while Hours, Minutes and
        /// Seconds are the components of the exact end minus start TimeSpan.
        /// </summary>
        private static void Count(DateTime start, DateTime end, Age result)
        {
            // if start>end - invert values and set IsNegative flag
            if (start > end)
            {
                var d = start;
                start = end;
                end = d;
                result.IsNegative = true;
            }

            // get current years
            if (end.Year - start.Year > 0 || (end.Year - start.Year == 0 && (start.Month < end.Month || (start.Month == end.Month && start.Day <= end.Day))))
            {
                var daysInStartMonth = DateTime.DaysInMonth(start.Year, start.Month);
                // Days left in the start month plus days into the end month; dividing by the start
                // month's length carries one extra month when that sum reaches a full month.
                var timeInMonths = end.Day + (daysInStartMonth - start.Day);

                if (end.Month > start.Month)
                {
                    result.Years = end.Year - start.Year;
                    // Example: Mar 10 to Apr 15 gives timeInMonths 15 + 21 = 36, Months 4 - 4 + 36
                    // / 31 = 1, Days 36 % 31 = 5.
                    result.Months = end.Month - (start.Month + 1) + Math.Abs(timeInMonths / daysInStartMonth);
                    result.Days = ((timeInMonths % daysInStartMonth) + daysInStartMonth) % daysInStartMonth;
                }
                else if (end.Month == start.Month)
                {
                    if (end.Day >= start.Day)
                    {
                        result.Years = end.Year - start.Year;
                        result.Months = 0;
                        result.Days = end.Day - start.Day;
                    }
                    else
                    {
                        // End day falls before start day in the same month of a later year, so a
                        // year is borrowed: May 20 2022 to May 10 2023 gives 0 years, 11 months
                        // and 31 - 10 = 21 days.
                        result.Years = end.Year - 1 - start.Year;
                        result.Months = 11;
                        result.Days = DateTime.DaysInMonth(start.Year, start.Month) - (start.Day - end.Day);
                    }
                }
                else
                {
                    // End month precedes start month, so a year is borrowed: Nov 15 2022 to Feb 20
                    // 2023 gives timeInMonths 20 + 15 = 35, Months 2 + 0 + 35 / 30 = 3, Days 35 %
                    // 30 = 5.
                    result.Years = end.Year - 1 - start.Year;
                    result.Months = end.Month + (11 - start.Month) + Math.Abs(timeInMonths / daysInStartMonth);
                    result.Days = ((timeInMonths % daysInStartMonth) + daysInStartMonth) % daysInStartMonth;
                }
            }
            else
            {
                result.Years = 0;
                result.Months = 0;
                result.Days = 0;
            }

            var dur = end - start;
            result.Hours = dur.Hours;
            result.Minutes = dur.Minutes;
            result.Seconds = dur.Seconds;
        }

        /// <summary>
        /// Appends the number and name with a single space separator; ++cnt runs only for nonzero
        /// values, so once cnt passes maxItems every later part is dropped.
        /// </summary>
        private static void avr(ref string str, int num, string name, ref int cnt, int maxItems)
        {
            if (num == 0 || ++cnt > maxItems)
                return;
            var s = string.IsNullOrEmpty(str) ? "" : " ";
            str += $"{s}{num} {name}";
        }
    }
}
