/*
 * Encrypts and decrypts strings with AES, using a key and IV carried as JSON text. PrepareKeys
 * creates a random key and IV and serializes them; EncryptString and DecryptString parse that same
 * JSON, so both directions must be given identical key text. Ciphertext is the Base64 form of the
 * raw AES output, using the Aes defaults for mode and padding.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RpcBase.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Passwarden.App.AppServices.DataServices
{
    public class AesEncoder : IRotatorDecoder, IAesEncoder
    {
        public string PrepareKeys()
        {
            using (Aes aes = Aes.Create())
            {
                var jsonObject = new Dictionary<string, byte[]>()
                {
                    { "key", aes.Key },
                    { "iv", aes.IV }
                };
                // Json.NET writes the byte arrays as Base64 strings; line breaks are stripped and
                // double quotes become single quotes, which Json.NET still accepts when these keys
                // are read back.
                var json = JsonConvert.SerializeObject(jsonObject, Formatting.Indented)
                    .Replace("\r\n", "")
                    .Replace('\"', '\'');
                return json;
            }
        }

        public string EncryptString(string inputString, string jsonKeys)
        {
            var keys = JsonConvert.DeserializeObject<Dictionary<string, byte[]>>(jsonKeys);
            return EncryptString(inputString, keys);
        }

        public string DecryptString(string inputString, string jsonKeys) => 
            DecryptString(Convert.FromBase64String(inputString), 
                JsonConvert.DeserializeObject<Dictionary<string, byte[]>>(jsonKeys));

        private static string EncryptString(string inputString, Dictionary<string, byte[]> keys)
        {
            using (Aes aes = Aes.Create())
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (MemoryStream plainMs = new MemoryStream(Encoding.UTF8.GetBytes(inputString)))
                    {
                        // The encryptor is built from the supplied key and IV, not from this Aes
                        // instance's own random ones; in Read mode, CopyTo pulls the plaintext
                        // through the encryptor, including the final padded block.
                        using (CryptoStream encrypt = new CryptoStream(plainMs, aes.CreateEncryptor(keys["key"], keys["iv"]), CryptoStreamMode.Read))
                        {
                            encrypt.CopyTo(ms);
                        }

                        return Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Expects input that is already Base64-decoded; wrong keys or corrupted data typically
        /// surface as a CryptographicException when the padding is checked.
        /// </summary>
        private static string DecryptString(byte[] inputData, Dictionary<string, byte[]> keys)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = keys["key"];
                aes.IV = keys["iv"];
                var d = aes.CreateDecryptor(aes.Key, aes.IV);

                using (MemoryStream encrypted = new MemoryStream(inputData))
                {
                    using (CryptoStream decrypt = new CryptoStream(encrypted, d, CryptoStreamMode.Read))
                    {
                        // StreamReader defaults to UTF-8, which matches the encoding EncryptString
                        // uses for the plaintext.
                        using (StreamReader sr = new StreamReader(decrypt))
                        {
                            return sr.ReadToEnd();
                        }
                    }
                }
            }
        }
    }
}
