/*
 * Keeps settings in an in-memory dictionary mirrored to an application key under
 * HKEY_CURRENT_USER\Software. Values that are not common go to a subkey named by CurrentUser.
 * LoadCommon and LoadForCurrentUser copy registry values into the dictionary, deserializing Binary
 * values with BinaryFormatter. Set updates the dictionary and writes the registry, serializing to
 * binary when asked. Get with a default writes that default on a miss. Get<T>(name) reads only the
 * dictionary, so LoadCommon or Load must create it first, and CurrentUser must be set before any
 * non-common access.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Passwarden.App.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;

namespace Passwarden.App.AppServices
{
    public class Settings : ISettings
    {
        private readonly object settingsLock = new object();
        /// <summary>
        /// Created by LoadCommon or Load. LoadForCurrentUser adds to it without recreating it, so a
        /// per-user value overwrites a common value of the same name.
        /// </summary>
        private Dictionary<string, object> settings;
        /// <summary>
        /// Maps a settings type to the file name and optional key recorded by AddOldSettingsFile.
        /// </summary>
        private readonly Dictionary<Type, ValueTuple<string, string>> oldSettings = new Dictionary<Type, ValueTuple<string, string>>();
        private Task lastSaveTask;
        public string CurrentUser { get; set; }

        public void LoadCommon()
        {
            try
            {
                // A new dictionary drops everything loaded earlier, including per-user values.
                settings = new Dictionary<string, object>();

                // Any registry failure is swallowed, leaving the dictionary with whatever was read
                // before the error.
                var passwardenSubKey = GetPasswardenRegistryKey();

                AddRegistryValuesToSettingsFromKey(passwardenSubKey);

                passwardenSubKey.Close();
            }
            catch
            {
                // ignored
            }
        }

        public void LoadForCurrentUser()
        {
            var passwardenSubKey = GetPasswardenRegistryKey();
            // Reads from the subkey named by CurrentUser beneath the application key.
            passwardenSubKey = passwardenSubKey.OpenOrCreateSubKey(CurrentUser);

            AddRegistryValuesToSettingsFromKey(passwardenSubKey);

            passwardenSubKey.Close();
        }

        public T GetDeserialized<T>(bool isCommon = true)
        {
            return GetDeserialized(default(T), isCommon);
        }

        public T GetDeserialized<T>(T defaultValue, bool isCommon = true)
        {
            // The type's short Name is the setting name, so two types with the same Name share one
            // entry.
            return Get(typeof(T).Name, defaultValue, isCommon, true);
        }

        public T Get<T>(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(name));

            lock (settingsLock)
            {
                // A missing name yields default(T); a present value goes through
                // Convert.ChangeType, which throws if the stored object cannot become T.
                if (settings.ContainsKey(name))
                    return (T)Convert.ChangeType(settings[name], typeof(T));
            }

            return default;
        }

        public T Get<T>(string name, T defaultValue, bool isCommon = true, bool serialize = false)
        {
            RegistryKey passwardenSubKey = GetPasswardenRegistryKey();
            if (!isCommon)
            {
                passwardenSubKey = passwardenSubKey.OpenOrCreateSubKey(CurrentUser);
            }

            // Presence is checked in the registry but the value comes from the dictionary, so the
            // dictionary must already hold that name.
            if (passwardenSubKey.GetValue(name) != null)
            {
                passwardenSubKey.Close();
                return RawGet<T>(name);
            }

            // On a miss the default is stored, so the next call finds it; a null default is kept
            // only in memory, because Set writes nothing to the registry for null.
            Set(name, defaultValue, isCommon, serialize);
            return defaultValue;
        }

        private T RawGet<T>(string name)
        {
            return (T)Convert.ChangeType(settings[name], typeof(T));
        }

        public void SetSerialized<T>(T data, bool isCommon = true)
        {
            Set(typeof(T).Name, data, isCommon, true);
        }

        public void Set<T>(string name, T data, bool isCommon = true, bool serialize = false)
        {
            // The in-memory copy is updated before the registry write.
            settings.Update(name, data);
            var passwardenSubKey = GetPasswardenRegistryKey();
            if (!isCommon)
            {
                passwardenSubKey = passwardenSubKey.OpenOrCreateSubKey(CurrentUser);
            }

            if (data != null)
            {
                if (serialize)
                {
                    // Serialized values are stored as Binary, which
                    // AddRegistryValuesToSettingsFromKey recognises and deserializes on load.
                    using (var ms = new MemoryStream())
                    {
                        BinaryFormatter bf = new BinaryFormatter();
                        bf.Serialize(ms, data);
                        byte[] bytesArray = ms.ToArray();
                        passwardenSubKey.SetValue(name, bytesArray, RegistryValueKind.Binary);
                    }
                }
                else
                {
                    // The registry infers the kind from the runtime type: a bool true is stored as
                    // the string True, which Convert.ChangeType turns back into true when read.
                    passwardenSubKey.SetValue(name, data);
                }
            }
            passwardenSubKey.Close();

        }

        private RegistryKey GetPasswardenRegistryKey()
        {
            // Opens Software under the current user's hive as writable, then the vendor and
            // application subkeys below it.
            return Registry.CurrentUser.OpenSubKey("Software", true)
                .OpenOrCreateSubKey("ZalsaTor Inc.")
                .OpenOrCreateSubKey("Passwarden");
        }

        private void AddRegistryValuesToSettingsFromKey(RegistryKey key)
        {
            foreach (var valueName in key.GetValueNames())
            {
                // Binary values are treated as BinaryFormatter output, as Set writes when
                // serialize is true.
                if (key.GetValueKind(valueName) == RegistryValueKind.Binary)
                {
                    byte[] byteArray = (byte[])key.GetValue(valueName);
                    using (var ms = new MemoryStream())
                    {
                        ms.Write(byteArray, 0, byteArray.Length);
                        ms.Seek(0, SeekOrigin.Begin);
                        BinaryFormatter bf = new BinaryFormatter();
                        settings.Update(valueName, bf.Deserialize(ms));
                    }
                }
                else
                {
                    settings.Update(valueName, key.GetValue(valueName));
                }
            }
        }

        public async void ClearSettingsForUser()
        {
            try
            {
                // With no CurrentUser, nothing is deleted.
                if (!string.IsNullOrEmpty(CurrentUser))
                {
                    var pwRegistryKey = GetPasswardenRegistryKey();
                    pwRegistryKey.DeleteSubKeyTree(CurrentUser);
                }
            }
            catch (Exception e)
            {
                // If deleting the user's subtree fails, LogoutAgainAsync is awaited instead;
                // because this method is async void, callers do not wait for it.
                var accountService = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<AccountService>();
                await accountService.LogoutAgainAsync();
            }
        }

        public void AddOldSettingsFile<T>(string fileName, string key = null)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("Value cannot be null or empty.", nameof(fileName));

            // A later call for the same type replaces the earlier entry.
            oldSettings[typeof(T)] = (fileName, key);
        }

        public async Task Load()
        {
            // Only resets the in-memory dictionary without reading the registry, and completes
            // synchronously.
            settings = new Dictionary<string, object>();
        }

        public void WaitForSaveOperations()
        {
            // Blocks until lastSaveTask finishes; with no task it returns at once.
            lastSaveTask?.Wait();
        }
    }
}
