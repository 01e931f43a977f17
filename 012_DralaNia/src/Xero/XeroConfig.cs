/*
 * Holds the Xero connection state (tokens, tenant, connection id, company list and last update
 * time) in a process-wide singleton that is persisted as XML. LoadFromXmlFile replaces Instance
 * with the file's contents, and SaveToXmlFile writes the current Instance back to the file. Token
 * and tenant strings are kept in encrypted form with a fixed key, so callers pass values through
 * EncryptString before storing them and DecryptString after reading them. ResetSetting clears the
 * in-memory values and deletes the file, so a later load leaves the cleared instance in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security;
using System.Xml.Serialization;
using DralaNia.QuickBooks;
using DralaNia.ViewModel;

namespace DralaNia.Xero
{
    [Serializable]
    public class XeroConfig
    {
        // Security key
        public const string SEQUENCE = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Public field; XmlSerializer writes public fields as well as public properties, so this
        /// value is persisted with the tokens.
        /// </summary>
        public DateTime? lastUpdateTime = null;

        [NonSerialized]
        private static XeroConfig _instance;

        [XmlIgnore]
        public static XeroConfig Instance
        {
            get
            {
                // Created empty on first access when nothing has been loaded or assigned yet.
                if (_instance == null)
                {
                    _instance = new XeroConfig();
                }

                return _instance;
            }
            set
            {
                _instance = value;
            }

        }
        #region Xero Config
        public string AccessToken {get;set;}  = string.Empty;
        public string RefreshToken {get;set;}  = string.Empty;
        public string TenantId {get;set;}  = string.Empty;
        public string ConnectionId { get; set; } = string.Empty;
        public List<XEROUploadHelper.CompanyInfo> CompList { get; set; } = new List<XEROUploadHelper.CompanyInfo>();
        #endregion

        #region File Management

        public XeroConfig()
        {
        }

        public static string EncryptString(string str)
        {
            return KeyUtility.EncryptString(str, SEQUENCE);
        }

        public static string DecryptString(string str)
        {
            return KeyUtility.DecryptString(str, SEQUENCE);
        }

        /// <summary>
        /// Load the encrypted information from file
        /// </summary>
        public static void LoadFromXmlFile()
        {
            string filePath = GetSettingPath();

            // FileNotFoundException, PathTooLongException, and NotSupportedException is derived from IOException
            try
            {
                // With no file, Instance keeps whatever it already holds.
                if (!File.Exists(filePath))
                {
                    return;
                }

                // Restore the content of the Setting from a XML file.
                using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    var xmlSerializer = new XmlSerializer(typeof(XeroConfig));
                    // The deserialized object replaces Instance, so any reference taken to the old
                    // instance no longer reflects the stored state.
                    Instance = (XeroConfig)xmlSerializer.Deserialize(fileStream);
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

        /// <summary>
        /// Save the encrypted information to file
        /// </summary>
        public static void SaveToXmlFile()
        {
            try
            {
                string filePath = GetSettingPath();
                string folderPath = Path.GetDirectoryName(filePath);
                // Creates the settings folder on first save so the FileStream can open the path.
                if ( !Directory.Exists(folderPath) )
                {
                    Directory.CreateDirectory(folderPath);
                }

                // Save the content of the Setting to a XML file
                using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    var xmlSerializer = new XmlSerializer(typeof(XeroConfig));
                    xmlSerializer.Serialize(fileStream, Instance);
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

        /// <summary>
        /// Check whether the XeroConfig.xml file exists.
        /// </summary>
        public static bool IsSettingExists()
        {
            return File.Exists(GetSettingPath());
        }

        private static string GetSettingPath()
        {
            return SpecialPath.XeroConfigFilePath;
        }

        /// <summary>
        /// Nothing is saved afterwards. The file is deleted instead, so the cleared values exist
        /// only in memory until the next SaveToXmlFile.
        /// </summary>
        public void ResetSetting()
        {
            AccessToken = string.Empty;
            RefreshToken = string.Empty;
            TenantId = string.Empty;
            CompList.Clear();
            // default on a nullable DateTime is null, so this sets lastUpdateTime back to "never
            // updated".
            lastUpdateTime = default;
            DeleteSettingFile();
        }

        private static void DeleteSettingFile()
        {
            if (XeroConfig.IsSettingExists())
            {
                File.Delete(XeroConfig.GetSettingPath());
            }
        }

        #endregion

    }
}
