/*
 * Holds the signed-in account's access token, refresh token, realm id and company name in one
 * process-wide instance, saved and loaded as XML at a fixed path. Callers store the tokens and
 * realm id already encrypted by EncryptString and decrypt them on read, while Login stores the
 * company name as plain text. LoadFromXmlFile replaces Instance only when the file exists and
 * parses, so a missing or unreadable file keeps whatever is in memory.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security;
using System.Xml.Serialization;

namespace DralaNia.QuickBooks
{
    [Serializable()]
    public class QuickBooksConfig
    {
        /// <summary>
        /// Passed as the key to KeyUtility by both EncryptString and DecryptString.
        /// </summary>
        public const String SEQUENCE = "PLACEHOLDER_SEQUENCE_KEY";

        public static string EncryptString(string str)
        {
            return KeyUtility.EncryptString(str, SEQUENCE);
        }

        public static string DecryptString(string str)
        {
            return KeyUtility.DecryptString(str, SEQUENCE);
        }

        [NonSerialized]
        private static QuickBooksConfig _instance;

        [XmlIgnore()]
        public static QuickBooksConfig Instance
        {
            get
            {
                // The getter never returns null: a null assigned through the setter is replaced by
                // a fresh empty config on the next read.
                if (_instance == null)
                {
                    _instance = new QuickBooksConfig();
                }
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }

        public string AccessToken { get; set; } = string.Empty;
        public string RefreshToken { get; set; } = string.Empty;
        public string RealmId { get; set; } = string.Empty;
        public string CompName { get; set; } = string.Empty;

        public static void LoadFromXmlFile()
        {
            //Get setting path
            String filePath = GetSettingPath();

            // Every exception is swallowed, leaving Instance unchanged.
            try
            {
                if (File.Exists(filePath) == false)
                {
                    return; //Do not load
                }

                using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    var serializer = new XmlSerializer(typeof(QuickBooksConfig));
                    // Deserializing builds a new object and replaces Instance, so references held
                    // to the old instance no longer see later changes.
                    Instance = (QuickBooksConfig)serializer.Deserialize(fs);
                }
            }
            catch (IOException)
            {
            }
            catch (SerializationException)
            {
            }
            catch (SecurityException)
            {
            }
            catch
            {
            }
        }

        public static void SaveToXmlFile()
        {
            // IO, serialization and security errors are swallowed, so such a failed save is
            // silent; other exception types reach the caller.
            try
            {
                String filePath = GetSettingPath();

                string directoryPath = Path.GetDirectoryName(filePath);
                if (Directory.Exists(directoryPath) == false)
                    Directory.CreateDirectory(directoryPath);

                // FileMode.Create truncates an existing file, so no old content trails the new
                // XML.
                using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    var serializer = new XmlSerializer(typeof(QuickBooksConfig));
                    serializer.Serialize(fs, Instance);
                }
            }
            catch (IOException)
            {
            }
            catch (SerializationException)
            {
            }
            catch (SecurityException)
            {
            }
        }

        public static bool IsSettingExists()
        {
            return File.Exists(GetSettingPath());
        }

        private static string GetSettingPath()
        {
            return SpecialPath.QuickBooksConfigFilePath;
        }

        public static void DeleteSettingFile()
        {
            // File.Delete is not wrapped in a try here, so an IO error reaches the caller, such as
            // Logout.
            if (IsSettingExists())
                File.Delete(GetSettingPath());
        }

    }
}
