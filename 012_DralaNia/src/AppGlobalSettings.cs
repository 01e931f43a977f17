/*
 * Keeps application-wide user preferences in one shared instance that XmlSerializer reads from and
 * writes to SpecialPath.AppConfigFilePath. LoadFromXmlFile replaces the shared instance when the
 * file exists, and SaveToXmlFile writes Instance back; other code reads and changes Instance
 * between those calls. The OCR language and currency defaults come from the current culture when
 * an object is constructed, so values missing from the XML keep those culture defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace DralaNia
{
    [Serializable]
    public class AppGlobalSettings
    {
        /// <summary>
        /// Static, so XmlSerializer ignores it; only public read-write instance properties are
        /// written to the file.
        /// </summary>
        [NonSerialized]
        private static AppGlobalSettings _instance = null;

        // Main window info
        public bool IsMaximized { get; set; }
        public int WindowLeft { get; set; }
        public int WindowTop { get; set; }
        public int WindowWidth { get; set; }
        public int WindowHeight { get; set; }
        public double ImagePreviewWidth { get; set; }

        /// <summary>
        /// Initializers run in the parameterless constructor that XmlSerializer also uses, so an
        /// element absent from the file leaves this culture-based default.
        /// </summary>
        public Mivolix.OCR.Accounting.AccountingOcrLanguage OCRLanguage { get; set; } = DefaultOCRLanguage();

        // ポップアップで表示させるデフォルト通貨
        public string DefaultCurrency { get; set; } = DefaultDefaultCurrency();

        public string QBCompanyFile { get; set; } = string.Empty;
        public string XeroCompanyFile { get; set; } = string.Empty;
        public string MyobCompanyFile { get; set; } = string.Empty;
        public string MyobDesktopCompanyName { get; set; } = string.Empty;
        public string MyobDesktopCompanyURI { get; set; } = string.Empty;
        public bool Xero_ImportAfterSend { get; set; } = true;
        public bool Myob_ImportAfterSend { get; set; } = true;
        public bool MyobDesktop_ImportAfterSend { get; set; } = true;
        public bool QBD_ImportAfterSend { get; set; } = true;
        public bool QBO_ImportAfterSend { get; set; } = true;

        // Folder Option History
        public string[] SaveDirectoryHistory { get; set; }

        // デフォルトのOCR対象言語の判定
        public static Mivolix.OCR.Accounting.AccountingOcrLanguage DefaultOCRLanguage()
        {
            // Example: a culture with LCID 4105 yields CanadianEnglish, and any LCID not listed
            // falls back to English.
            switch (System.Globalization.CultureInfo.CurrentCulture.LCID)
            {
                case 3084:  // CA_French
                    return Mivolix.OCR.Accounting.AccountingOcrLanguage.CanadianFrench;
                case 3081:  // AU
                    return Mivolix.OCR.Accounting.AccountingOcrLanguage.AustraliaEnglish;
                case 4105:  // CA
                    return Mivolix.OCR.Accounting.AccountingOcrLanguage.CanadianEnglish;
                default:
                    return Mivolix.OCR.Accounting.AccountingOcrLanguage.English;
            }
        }

        // デフォルト通貨の判定
        public static string DefaultDefaultCurrency()
        {
            // Both Canadian LCIDs share CAD. Example: LCID 3081 gives "AUD", and any unlisted LCID
            // gives "USD".
            switch (System.Globalization.CultureInfo.CurrentCulture.LCID)
            {
                // オーストラリアはAUD固定
                case 3084:  // CA_French
                case 4105:  // CA
                    return "CAD";
                case 3081:  // AU
                    return "AUD";
                default:
                    return "USD";
            }
        }        
        /// <summary>
        /// XmlSerializer requires this public parameterless constructor.
        /// </summary>
        public AppGlobalSettings() { }

        [XmlIgnore]
        public static AppGlobalSettings Instance
        {
            get
            {
                // Created lazily with defaults on first access, so code that reads Instance before
                // any file is loaded, or when no file exists, gets culture defaults.
                if (_instance == null)
                {
                    _instance = new AppGlobalSettings();
                }
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }

        public int PDFReadDPI { get; set; } = 200;

        public bool IsChecked { get; set; } = true;

        // Quickbooks
        public int QBD_Target { get; set; }
        public int QBO_Target { get; set; }

        // Xero
        public int Xero_Target { get; set; }

        // Myob
        public int Myob_Target { get; set; }

        // MyobDesktop
        public int MyobDesktop_Target { get; set; }
        public string MyobDesktop_Username { get; set; }
        public string MyobDesktop_Password { get; set; }

        // DataGrid Columns Info
        public List<DataGridColumnInfo> DataGridColumnInfos { get; set; }

        public static void LoadFromXmlFile()
        {
            var filePath = GetSettingPath();
            try
            {
                // Returns without touching _instance, so the current or default values stay in
                // use.
                if (!System.IO.File.Exists(filePath))
                {
                    // 初回起動時はこの分岐になる
                    return;
                }

                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    var serializer = new XmlSerializer(typeof(AppGlobalSettings));
                    // The shared instance is replaced only after deserialization succeeds. Every
                    // exception is swallowed, so a damaged file leaves the previous instance in
                    // place.
                    _instance = (AppGlobalSettings)serializer.Deserialize(stream);
                }
            }
            catch (IOException) { }
            catch (System.Runtime.Serialization.SerializationException) { }
            catch (System.Security.SecurityException) { }
            catch { }
        }

        public static void SaveToXmlFile()
        {
            try
            {
                string filePath = GetSettingPath();
                string folder = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                // FileMode.Create truncates any existing file. Exceptions other than the three
                // caught types propagate to the caller.
                using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    var serializer = new XmlSerializer(typeof(AppGlobalSettings));
                    serializer.Serialize(stream, Instance);
                }
            }
            catch (IOException) { }
            catch (System.Runtime.Serialization.SerializationException) { }
            catch (System.Security.SecurityException) { }
        }

        public static bool IsSettingExists()
        {
            // Reports only whether the file exists, not whether it can be read.
            return System.IO.File.Exists(GetSettingPath());
        }

        private static string GetSettingPath()
        {
            return SpecialPath.AppConfigFilePath;
        }
    }
}
