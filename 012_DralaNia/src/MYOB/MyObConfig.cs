/*
 * Keeps the MYOB connection settings (tokens, company file URI, credentials, company lists,
 * supplier list) in one process-wide instance that is saved to and loaded from an XML file.
 * LoadFromXmlFile swaps Instance for the deserialized object, and SaveToXmlFile writes the current
 * Instance, creating the folder first. Both use the path from SpecialPath. Callers store tokens
 * and credentials as text produced by EncryptString and read them back through DecryptString, both
 * keyed by the class constant. Until a load runs, Instance is a fresh default object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security;
using System.Xml.Serialization;

using DralaNia.QuickBooks;

namespace DralaNia.MYOB
{
    /// <summary>
    /// XmlSerializer writes only public read/write instance properties, so the constant and the
    /// static instance never reach the file.
    /// </summary>
    [Serializable]
    public class MyObConfig
    {
        /// <summary>
        /// Passed straight to MyObUploadHelper by the upload controller.
        /// </summary>
        public bool IsOldEssentials { get; set; } = false;

        public const string SEQUENCE = "YOUR_ENCRYPTION_KEY";

        /// <summary>
        /// Filled by LoginAsync from the company list fetched with the new access token, and set to
        /// null by Logout.
        /// </summary>
        public List<MyObUploadHelper.CompanyInfo> CompanyNameList { get; set; }
                
        public List<MyObUploadHelper.CompanyInfo> CompanyNameList_Desktop { get; set; }

        public List<string> CreateSupplierList { get; set; }

        [NonSerialized]
        static MyObConfig _instance = null;

        /// <summary>
        /// Null or empty input gives an empty string without calling KeyUtility, so empty fields
        /// stay empty on disk.
        /// </summary>
        public static string EncryptString(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }

            return KeyUtility.EncryptString(str, SEQUENCE);
        }

        /// <summary>
        /// An empty stored value decrypts to an empty string, which the upload path treats as
        /// having no access token.
        /// </summary>
        public static string DecryptString(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }

            return KeyUtility.DecryptString(str, SEQUENCE);
        }


        [XmlIgnore]
        public static MyObConfig Instance
        {
            // Creates a default object on first read when nothing has been loaded or assigned.
            get
            {
                if (_instance == null)
                {
                    _instance = new MyObConfig();
                }

                return _instance;
            }

            // LoadFromXmlFile replaces the whole object, so references taken before a load keep
            // pointing at the old settings.
            set
            {
                _instance = value;
            }
        }

        /// <summary>
        /// Holds the output of EncryptString; readers decrypt it before use. RefreshToken follows
        /// the same rule.
        /// </summary>
        public string AccessToken { get; set; } = String.Empty;

        public string RefreshToken { get; set; } = String.Empty;

        public string CompName { get; set; } = string.Empty;

        /// <summary>
        /// Kept as plain text; the upload controller reads it without decrypting.
        /// </summary>
        public string CompanyFile_URI { get; set; } = string.Empty;

        /// <summary>
        /// Read through DecryptString by the upload controller, as is Password.
        /// </summary>
        public string Username { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

        /// <summary>
		/// Default Constructor
		/// </summary>
		public MyObConfig()
		{
		}


		/// <summary>
		/// 設定ファイルを読みこむ（XMLファイル）
		/// </summary>
		public static void LoadFromXmlFile()
		{
			string path = GetSettingPath();
			try
			{
				// A missing file leaves the current Instance untouched.
				if (!File.Exists(path))
				{
					return;
				}
				using (FileStream loadStream = new FileStream(path, FileMode.Open,  FileAccess.Read ))
				{
					var serializer = new XmlSerializer(typeof(MyObConfig));
					// Instance is assigned only after Deserialize returns. On any failure the
					// previous settings stay in place, and the final bare catch also absorbs
					// InvalidOperationException, which XmlSerializer raises for malformed XML.
					Instance = (MyObConfig)serializer.Deserialize(loadStream);
				}
			}
			catch( IOException )
			{
			}
			catch( SerializationException )
			{
			}
			catch( SecurityException )
			{
			}
            catch { }
        }


		/// <summary>
		/// 設定ファイルを保存する（XMLファイル）。
		/// </summary>
		public static void SaveToXmlFile()
		{
            try {
                string settingFilePath = GetSettingPath();
                string dir = Path.GetDirectoryName(settingFilePath);
                // FileStream does not create folders, so the folder is made first.
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // FileMode.Create truncates an existing file. Exceptions other than the three
                // caught types reach the caller.
                using (FileStream saveStream = new FileStream(settingFilePath, FileMode.Create, FileAccess.Write))
                {
                    var serializer = new XmlSerializer(typeof(MyObConfig));
                    serializer.Serialize(saveStream, Instance);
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
        /// 設定ファイルが存在するか確認する
        /// </summary>
        public static bool IsSettingExists()
        {
            return File.Exists(GetSettingPath());
        }

        /// <summary>
        /// シリアライズ先のパスを取得する
        /// </summary>
        private static string GetSettingPath()
        {
            return DralaNia.SpecialPath.MyObConfigFilePath;
        }

        /// <summary>
        /// 設定ファイルを削除する
        /// </summary>
        public static void DeleteSettingFile()
        {
            // Only the file is removed; the in-memory Instance keeps its values.
            if (IsSettingExists())
            {
                File.Delete(GetSettingPath());
            }
        }
    }
}
