/*
 * Adds an insert-or-replace extension for Dictionary, so writing an existing key overwrites its
 * value instead of throwing as Add would.
 */
using System.Collections.Generic;

namespace Passwarden.App.Helpers
{
    public static class DictionaryHelper
    {
        public static void Update<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary.ContainsKey(key))
            {
                dictionary[key] = value;
            }
            else
            {
                dictionary.Add(key, value);
            }
        }

    }
}
