/*
 * Builds the device description the app reports: a stable id hashed from a network adapter's MAC
 * address, a model string, a display name of machine plus user name, and fixed platform labels
 * with the OS version. The static constructor prepares a Passwarden temp folder before any
 * instance exists, and the user name is then read back out of that folder's path. GetId keeps an
 * encrypted, CRC-checked value in ISettings as DeviceInfoData, in a "crc;value" text form.
 */
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using System;
using Windows.System.Profile;
using System.Diagnostics;
using System.IO;
using System.Management;
using Windows.Storage.Streams;
using System.Security.Cryptography;
using Crc32 = Force.Crc32.Crc32Algorithm;

namespace Passwarden.App.AppServices
{
    /// <summary>
    /// Serializable holder for the encrypted "crc;value" text that GetId reads and writes through
    /// ISettings.
    /// </summary>
    [Serializable]
    public class DeviceInfoData
    {
        public string Info { get; set; }
    }

    public sealed class DeviceInfoProvider : IDeviceInfo
    {
        public string DeviceId { get; }
        public string DeviceModel { get; }

        public string Device { get; }

        public string DeviceFamily { get; }

        public string Platform { get; }

        public string PlatformFull { get; }

        public Version PlatformVersion { get; }

        public static string TempFolderPath { get; private set; }

        /// <summary>
        /// Runs once, before the type is first used, so TempFolderPath exists before the
        /// constructor reads the user name from it.
        /// </summary>
        static DeviceInfoProvider()
        {
            TempFolderPath = Path.Combine(Path.GetTempPath(), "Passwarden");

            if (!Directory.Exists(TempFolderPath))
            {
                Directory.CreateDirectory(TempFolderPath);
            }
        }


        public DeviceInfoProvider(IAesEncoder aesEncoder, ISettings settings)
        {
            DeviceId = DeviceIDFromMACAdress();


            var systeminfo = new VersionModel
            { SystemProductName = "Generic Windows", FriendlyName = Environment.MachineName, OperatingSystem = Environment.OSVersion.VersionString };

            // Uses the SKU unless it is empty or the generic placeholder text; otherwise the
            // product name is used.
            DeviceModel = string.IsNullOrEmpty(systeminfo.SystemSku) || systeminfo.SystemSku == "To be filled by O.E.M."
                                ? systeminfo.SystemProductName
                                : systeminfo.SystemSku;


            // For example, machine "PC1" with user folder "u1" gives "PC1 (u1)".
            Device = systeminfo.FriendlyName + " (" + GetUserName() + ")";
            DeviceFamily = "Windows.Desktop";
            Platform = "Win";
            PlatformVersion = Environment.OSVersion.Version;
            PlatformFull = systeminfo.OperatingSystem.ToCamelCase();


        }

        /// <summary>
        /// MD5 of the address plus a fixed suffix gives exactly the 16 bytes a Guid needs, and
        /// format "N" prints them as 32 hex digits without hyphens. A null address concatenates as
        /// empty, so the hash then covers only the suffix.
        /// </summary>
        private string DeviceIDFromMACAdress()
        {
            var adress = GetMACAddress();
            using (var md5 = MD5.Create())
            {

                var id = new Guid(md5.ComputeHash(System.Text.Encoding.Default.GetBytes(adress + "PASSWARDEN")));

                return id.ToString("N");
            }
        }



        /// <summary>
        /// Returns the MAC of the first WMI adapter configuration that has a MAC and is IP-enabled,
        /// disposing each object in turn. Returns null when no adapter qualifies or when WMI
        /// throws.
        /// </summary>
        public static string GetMACAddress()
        {
            try
            {
                using (var mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                using (var moc = mc.GetInstances())
                {
                    if (moc != null)
                    {
                        foreach (ManagementObject mo in moc)
                        {
                            using (mo)
                                if ((mo["MacAddress"] != null) && (mo["IPEnabled"] != null) && ((bool)mo["IPEnabled"]))
                                {
                                    return mo["MacAddress"].ToString();
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Failed to read DiskID\r\n" + ex.Message);
            }
            return null;
        }




        /// <summary>
        /// Decrypts the stored text and splits it at the first ';'. The part after it is returned
        /// only when its CRC32 equals the number before it. Any decrypt or parse failure is caught
        /// and falls through to the write-back step.
        /// </summary>
        private static string GetId(IAesEncoder aesEncoder, ISettings settings)
        {
            var result = "";

            try
            {
                var text2 = settings.GetDeserialized<DeviceInfoData>(true);

                if (!string.IsNullOrEmpty(text2?.Info))
                {
                    var val = aesEncoder.DecryptString(text2.Info, "{key:'AES_KEY_PLACEHOLDER',iv:'AES_IV_PLACEHOLDER'}");

                    var semicolonPos = val.IndexOf(';');

                    // An int prints to at most 11 characters ("-2147483648"), so a missing ';' or
                    // one past index 11 cannot follow a CRC.
                    if (semicolonPos < 0 || semicolonPos > 11)
                        throw new Exception();
                    var hashString = val.Substring(semicolonPos + 1);
                    var crc = int.Parse(val.Substring(0, semicolonPos));
                    if (GetCrc32(hashString) == crc)
                        return hashString;
                }
            }
            catch (Exception ex)
            {
            }

            // Writes back in the same "crc;value" form the check above expects.
            if (!string.IsNullOrEmpty(result))
                settings.SetSerialized(new DeviceInfoData { Info = aesEncoder.EncryptString($"{GetCrc32(result)};{result}", "{key:'AES_KEY_PLACEHOLDER',iv:'AES_IV_PLACEHOLDER'}") }, true);

            return result;


        }

        /// <summary>
        /// Splits the 64-bit value into four 16-bit fields, highest first: 0x0001000200030004
        /// becomes 1.2.3.4.
        /// </summary>
        private static Version GetOsVersion()
        {
            var deviceFamilyVersion = ulong.Parse(AnalyticsInfo.VersionInfo.DeviceFamilyVersion);

            var year = (deviceFamilyVersion & 0xFFFF000000000000L) >> 48;
            var month = (deviceFamilyVersion & 0x0000FFFF00000000L) >> 32;
            var build = (deviceFamilyVersion & 0x00000000FFFF0000L) >> 16;
            var revision = (deviceFamilyVersion & 0x000000000000FFFFL);

            return new Version((int)year, (int)month, (int)build, (int)revision);
        }



        private static string GetUserName()
        {
            return TempFolderPath.Split(new char[] { '\\', '/' })[2];
        }


        /// <summary>
        /// Returns the buffer's bytes as uppercase hex with no separators; bytes 0x0A 0xFF give
        /// "0AFF".
        /// </summary>
        private static string ToString(IBuffer buf)
        {
            using (var reader = DataReader.FromBuffer(buf))
            {
                byte[] bytes = new byte[buf.Length];
                reader.ReadBytes(bytes);
                return BitConverter.ToString(bytes).Replace("-", "");
            }
        }

        /// <summary>
        /// The 4-byte hash of the UTF-8 bytes is read as an int in machine byte order, so the
        /// result can be negative.
        /// </summary>
        private static int GetCrc32(string str)
        {
            var hashAlgorithm = new Crc32();
            return BitConverter.ToInt32(hashAlgorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(str)), 0);
        }
    }
}
