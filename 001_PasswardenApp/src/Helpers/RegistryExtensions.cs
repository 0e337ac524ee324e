/*
 * Extension methods for Windows registry keys that open a subkey for writing, or read a value
 * after first writing a default when it is absent.
 */
using Microsoft.Win32;
using System.Linq;

namespace Passwarden.App.Helpers
{
    public static class RegistryExtensions
    {
        public static RegistryKey OpenOrCreateSubKey(this RegistryKey key, string subKeyPath)
        {
            if (!key.GetValueNames().Contains(subKeyPath))
            {
                key.CreateSubKey(subKeyPath);
            }

            // The subkey is opened writable, so callers can set values on the returned key.
            return key.OpenSubKey(subKeyPath, true);
        }

        /// <summary>
        /// The default is read back after writing, so the result is the registry's stored object
        /// rather than value itself; the non-generic overload stores an empty string.
        /// </summary>
        public static object GetOrSetDefaultValue<T>(this RegistryKey key, string name, T value = default(T))
        {
            if (key.GetValue(name) == null)
            {
                key.SetValue(name, value);
            }

            return key.GetValue(name);
        }

        public static object GetOrSetDefaultValue(this RegistryKey key, string name)
        {
            if (key.GetValue(name) == null)
            {
                key.SetValue(name, "");
            }

            return key.GetValue(name);
        }
    }
}
