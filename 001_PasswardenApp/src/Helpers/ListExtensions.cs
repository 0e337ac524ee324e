/*
 * Appends a sequence to a list and does nothing when the sequence is null; a null list still
 * throws.
 */
using System.Collections.Generic;

namespace Passwarden.App.Helpers
{
    public static class ListExtensions
    {
        public static void AddRangeIfExist<T>(this List<T> list, IEnumerable<T> addedRange)
        {
            if (addedRange != null)
            {
                list.AddRange(addedRange);
            }
        }
    }
}
