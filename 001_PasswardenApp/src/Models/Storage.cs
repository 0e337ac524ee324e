/*
 * Keeps one shared StorageAccount in a static class. The static constructor creates it before the
 * class is first used, and only the private reset can replace it. Set assigns the new value and
 * returns true only when the default comparer finds it different.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Passwarden.App.Models{
    public static class Storage {
        public static StorageAccount Account { get; private set; }

        static Storage()
        {
            ResetStorage();
        }

        private static void ResetStorage()
        {
            Account = new StorageAccount();
        }

        private static bool Set<T>(ref T field, T newValue = default(T), [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, newValue)) {
                return false;
            }

            field = newValue;

            return true;
        }
    }
}
