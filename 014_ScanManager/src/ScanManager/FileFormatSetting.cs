using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace ScanManager
{
    /// <summary>
    /// Save format setting class.
    /// </summary>
    public class FileFormatSetting
    {
        #region Constants

        private const string KeySectionName = "FileFormatSettings";

        private const string SecureMethodKey = "SecureKeyMethod";

        private const string SecureKeySeq = @"<secure-key-seq>";

        #endregion // Constants

        #region Instance Variables

        // key value pairs for a save format
        private Dictionary<string, Dictionary<string, string>> settings =
            new Dictionary<string, Dictionary<string, string>>();

        #endregion // Instance Variables


        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public FileFormatSetting()
        {
        }

        /// <summary>
        /// Duplicates a object
        /// </summary>
        public FileFormatSetting(FileFormatSetting src)
        {
            if (src == null)
            {
                return;
            }

            foreach (var format in src.settings.Keys)
            {
                settings[format] = new Dictionary<string, string>();

                var keyvalues = src.settings[format];
                foreach (string keyName in keyvalues.Keys)
                {
                    settings[format][keyName] = src.settings[format][keyName];
                }
            }
        }

        public FileFormatSetting(string fileName, string sectionName)
        {
            var iniDoc = new IniDocument();

            iniDoc.Load(fileName);
            foreach (string formatString in Enum.GetNames(typeof(SaveFormat)))
            {
                settings[formatString] = new Dictionary<string, string>();
                var currentSectionName = sectionName + "." + KeySectionName + "." + formatString;
                var names = iniDoc.GetSectionKeys(currentSectionName);

                foreach(string name in names)
                {
                    settings[formatString][name] = iniDoc.GetValueAsString(currentSectionName, name, string.Empty);
                }
            }
        }
        #endregion // Constructors

        #region Public Methods
        /// <summary>
        /// Returns a boolean that indicates if the data is private data.
        /// </summary>
        private bool IsSecureData(SaveFormat format, string keyName)
        {
            if (format == SaveFormat.PDF)
            {
                if (keyName == "OpenEncryptPassword" || keyName == "PrivilegesEncryptPassword")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Get data from save format and key . If data doesnot exist, return default value.
        /// </summary>
        /// <param name="format">Save format type</param>
        /// <param name="keyName">Key name</param>
        /// <param name="defaultValue">Default value</param>
        /// <returns>Registred data over default value</returns>
        public string GetData(SaveFormat format, string keyName, string defaultValue)
        {
            var formatString = format.ToString();
            var hasData = settings.ContainsKey(formatString) && settings[formatString].ContainsKey(keyName);
            if (hasData)
            {
                if (IsSecureData(format, keyName))
                {
                    var hasMethod = settings[formatString].ContainsKey(SecureMethodKey);
                    if (hasMethod && settings[formatString][SecureMethodKey] == @"0" && !string.IsNullOrEmpty(settings[formatString][keyName]))
                    {
                        return KeyUtility.DecryptString(settings[formatString][keyName], SecureKeySeq);
                    }
                }

                return settings[formatString][keyName];
            }

            return defaultValue;
        }

        /// <summary>
        /// Set data with save format type and key name.
        /// </summary>
        /// <param name="format">Save format type</param>
        /// <param name="keyName">Key name</param>
        /// <param name="value">Setting value</param>
        public void SetData(SaveFormat format, string keyName, string value)
        {
            var formatString = format.ToString();

            if (!settings.ContainsKey(formatString))
            {
                settings[formatString] = new Dictionary<string, string>();
            }

            if (IsSecureData(format, keyName))
            {
                if (!string.IsNullOrEmpty(value))
                {
                    settings[formatString][keyName] = KeyUtility.EncryptString(value, SecureKeySeq);
                    settings[formatString][SecureMethodKey] = @"0";
                    return;
                }
            }
            settings[formatString][keyName] = value;
        }

        /// <summary>
        /// save the setting to a file
        /// </summary>
        public void Save(string fileName, string sectionName)
        {
            var iniDoc = new IniDocument();

            iniDoc.Load(fileName);
            foreach (var format in settings.Keys)
            {
                var keyvalues = settings[format];
                
                foreach (string keyName in keyvalues.Keys)
                {
                    var currentSectionName = sectionName + "." + KeySectionName + "." + format;
                    iniDoc.SetValueAsString(currentSectionName, keyName, settings[format][keyName]);
                }
            }

            iniDoc.Save(fileName);
        }
        #endregion

        #region KeyUtility
        /// <summary>
        /// Key encryption / decryption utility.
        /// </summary>
        internal static class KeyUtility
        {
         #region Encryption
            /// <summary>
            /// Encryption.
            /// </summary>
            /// <param name="text">Character string to be encrypted</param>
            /// <param name="key">Encryption examining a flask character</param>
            /// <returns>Encryption character string</returns>
            /// <exception cref="CryptographicException">Try encryption to the character string over 96 bytes with DESCryptoServiceProvider.</exception>
            public static string EncryptString(string text, string key)
            {
                var textBytes = Encoding.UTF8.GetBytes(text);

                using (var des = new DESCryptoServiceProvider())
                {
                    var keyBytes = System.Text.Encoding.UTF8.GetBytes(key);
                    des.Key = ResizeBytesArray(keyBytes, des.Key.Length);
                    des.IV = ResizeBytesArray(keyBytes, des.IV.Length);
                    try
                    {
                        return EncryptBytes(textBytes, des);
                    }
                    catch (ArgumentException)
                    {
                        throw new CryptographicException();
                    }
                }
            }

            /// <summary>
            /// Convert Byte array into encryption character string.
            /// </summary>
            /// <param name="bytesIn">Byte array to be converted</param>
            /// <param name="des">DES cryptograph object provider</param>
            /// <returns>Encryption character string</returns>
            private static string EncryptBytes(byte[] bytesIn, DESCryptoServiceProvider des)
            {
                using (var encryptor = des.CreateEncryptor())
                using (MemoryStream msOut = new MemoryStream())
                {
                    using (var cs = new CryptoStream(msOut, encryptor, CryptoStreamMode.Write))
                    {
                        cs.Write(bytesIn, 0, bytesIn.Length);
                        cs.FlushFinalBlock();
                    }
                    return System.Convert.ToBase64String(msOut.ToArray());
                }
            }
         #endregion

         #region Decryption
            /// <summary>
            /// Decoding
            /// </summary>
            /// <param name="text">Decoded character string</param>
            /// <param name="key">Decoding examining a flask character</param>
            /// <returns>Solutions character string</returns>
            public static string DecryptString(string text, string key)
            {
                using (var des = new DESCryptoServiceProvider())
                {
                    try
                    {
                        var keyBytes = Encoding.UTF8.GetBytes(key);
                        des.Key = ResizeBytesArray(keyBytes, des.Key.Length);
                        des.IV = ResizeBytesArray(keyBytes, des.IV.Length);
                        var bytesIn = Convert.FromBase64String(text);
                        return DecryptFromStream(des, bytesIn);
                    }
                    catch (ArgumentException)
                    {
                        throw new CryptographicException();
                    }
                }
            }

            /// <summary>
            /// Convert encryption character string into Byte array.
            /// </summary>
            /// <param name="des">DES cryptograph object provider</param>
            /// <param name="bytesIn">Byte array to be converted</param>
            /// <returns>Encryption character string</returns>
            private static string DecryptFromStream(DESCryptoServiceProvider des, Byte[] bytesIn)
            {
                using (var decryptor = des.CreateDecryptor())
                {
                    using (MemoryStream msIn = new MemoryStream(bytesIn))
                    using (var cs = new CryptoStream(msIn, decryptor, CryptoStreamMode.Read))
                    using (var sr = new StreamReader(cs, Encoding.UTF8))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
         #endregion

         #region Common
            /// <summary>
            /// Vary length of the array contracted or decorate from head.
            /// </summary>
            /// <param name="bytes">String of bytes</param>
            /// <param name="newSize">string of new bytes</param>
            /// <returns>String of bytes after a size change</returns>
            private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
            {
                var newBytes = new byte[newSize];
                if (bytes.Length <= newSize)
                {
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        newBytes[i] = bytes[i];
                    }
                }
                else
                {
                    var k = 0;
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        newBytes[k++] ^= bytes[i];
                        if (k >= newBytes.Length)
                        {
                            k = 0;
                        }
                    }
                }

                return newBytes;
            }
         #endregion
        }
        #endregion
    }
}
