/*
 * Holds one scanner's capabilities: minimum supported app version, button event assignments,
 * device category and feature flags. The parameterized constructor fills these in one of two ways.
 * When ESM support is false, it reads an INI section from a model-info file. When ESM support is
 * true, it uses fixed values. CreateFromXmlFile and SaveToXmlFile round-trip the whole object
 * through XmlSerializer to one cache path. A cache is accepted only when its InfoVersion equals
 * the current constant, so raising that constant makes older caches load as null and forces a
 * rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization;
using System.Globalization;


namespace ScanManager
{
    /// <summary>
    /// デバイス情報クラス
    /// </summary>
    [Serializable]
    public class DeviceInfo
    {
        /// <summary>
        /// Written into InfoVersion by the parameterized constructor and compared by
        /// CreateFromXmlFile. Changing it makes every existing cache file be rejected.
        /// </summary>
        private const int CURRENT_DEVICEINFO_VERSION = 3;
        /// <summary>
        /// Read only in the ESM branch of the constructor. A model gets IsLongPaperDefault only
        /// when its display name matches an entry exactly, with the same case.
        /// </summary>
        private List<string> LongPaperDefaultModels = new List<string>
            {
                "MIVOLIX DS-30", "MIVOLIX DS-40", "MIVOLIX ES-65WR", "MIVOLIX ES-60W", "MIVOLIX DS-80W", "MIVOLIX ES-55R", "MIVOLIX ES-50", "MIVOLIX DS-70"
            };

        /// <summary>
        /// 情報バージョン
        /// </summary>
        public int InfoVersion { get; set; } = 1;
        /// <summary>
        /// 最小メジャーバージョン
        /// </summary>
        public int MinMajorVer { get; set; } = 1;

        /// <summary>
        /// 最小マイナーバージョン
        /// </summary>
        public int MinMinorVer { get; set; }

        /// <summary>
        /// Rebuilt on each read from MinMajorVer and MinMinorVer. For example, the INI defaults 2
        /// and 5 give version 2.5. Because it has no setter, XmlSerializer does not write it to the
        /// cache.
        /// </summary>
        public Version MinimunSupportAppVer
        {
            get { return new Version(MinMajorVer, MinMinorVer); }
        }

        /// <summary>
        /// デバイスのボタンに割り当てられているイベント番号
        /// </summary>
        public PushButtonEventType Button1event { get; set; } = PushButtonEventType.EVENT_UNKNOWN;
        /// <summary>
        /// デバイスのボタンに割り当てられているイベント番号
        /// </summary>
        public PushButtonEventType Button2event { get; set; } = PushButtonEventType.EVENT_UNKNOWN;
        /// <summary>
        /// デバイスのボタンに割り当てられているイベント番号
        /// </summary>
        public PushButtonEventType Button3event { get; set; } = PushButtonEventType.EVENT_UNKNOWN;
        /// <summary>
        /// デバイスのボタンに割り当てられているイベント番号
        /// </summary>
        public PushButtonEventType Button4event { get; set; } = PushButtonEventType.EVENT_UNKNOWN;
        /// <summary>
        /// 圧縮、二値化などの後処理をモデル依存とするか
        /// </summary>
        public bool ModelDependency { get; set; } = true;
        /// <summary>
        /// 初期値用の空コンストラクタ
        /// </summary>
        public DeviceInfo()
        {

        }

        /// <summary>
        /// 長尺原稿をデフォルトとして選択するプリセット
        /// </summary>
        public bool IsLongPaperDefault
        {
            // Set from the INI key isLongPaperDefault in the non-ESM path, or from the
            // display-name list in the ESM path.
            get; set;
        }
        /// <summary>
        /// textEnhance_DDEID
        /// </summary>
        public int TextEnhance_DDEID
        {
            // Raw integer from the INI key textEnhance_DDEID. It is 0 in the ESM path, because
            // that branch never sets it.
            get; set;
        }
        /// <summary>
        /// textEnhance_DDEAdvanced
        /// </summary>
        public int TextEnhance_DDEAdvanced
        {
            // Raw integer from the INI key textEnhance_DDEAdvanced. Like TextEnhance_DDEID, it is
            // left at 0 in the ESM path.
            get; set;
        }

        /// <summary>
        /// ModifiedEvent
        /// </summary>
        public int ModifiedEvent
        {
            // Raw integer from the INI key modifiedEvent. It is set only when model info is
            // loaded.
            get; set;
        }

        /// <summary>
        /// Support for Vendor External OCR
        /// </summary>
        public bool IsSupportExternalOCR
        {
            // True only when the INI value is exactly 1, or always true in the ESM path.
            get; set;
        }

        public bool IsSupportMonoHighSpeedScan
        {
            // True only when the INI key showMonoHighSpeedScan equals 1. The ESM path leaves it
            // false.
            get; set;
        }

        /// <summary>
        /// デバイスのボタン数
        /// </summary>
        public int ButtonNumbers { get; set; }

        /// <summary>
        /// Static list shared by all instances and exposed through a read-only wrapper, so callers
        /// cannot add or remove names through it.
        /// </summary>
        public static IReadOnlyList<string> OnlySimpleStitchModels = new List<string>() { "Perfection V19II" }.AsReadOnly();

        /// <summary>
        /// Support for Accounting Application
        /// </summary>
        public bool IsSupportAccountingApp
        {
            // True only when the INI key accountingAppSupport equals 1, or always true in the ESM
            // path.
            get; set;
        }

        /// <summary>
        /// Maps an INI button value to a button event. An unrecognized value falls back to
        /// EVENT_NORMAL, so this method never yields EVENT_UNKNOWN.
        /// </summary>
        private PushButtonEventType EventTypeFromString(string value)
        {
            // Surrounding double quotes are stripped first, so a quoted "PDF" and a bare PDF both
            // map to EVENT_PDF.
            value = value.Trim('"');
            // Matching is exact and case-sensitive. For example, "pdf" does not match and becomes
            // EVENT_NORMAL.
            switch (value)
            {
                case "PDF": return PushButtonEventType.EVENT_PDF;
                case "JPEG": return PushButtonEventType.EVENT_JPEG;
                case "Normal": return PushButtonEventType.EVENT_NORMAL;
                case "OPEN_SaveToComputerSettings": return PushButtonEventType.EVENT_SAVETOFOLDER;
                case "OPEN_AttachToEmailSettings": return PushButtonEventType.EVENT_SAVETOMAIL;
                case "OPEN_PrintSettings": return PushButtonEventType.EVENT_SAVETOPRINT;
            }
            return PushButtonEventType.EVENT_NORMAL;
        }
        /// <summary>
        /// Copies every model-specific value from one INI section. Each key has a fallback, so a
        /// missing key still yields a value rather than keeping the property initializer.
        /// </summary>
        private void LoadModelInfo(IniDocument doc, string sectionName)
        {
            // With both version keys missing, the minimum app version becomes 2.5.
            MinMajorVer = doc.GetValueAsInt(sectionName, "minimumMajorVersion", 2);
            MinMinorVer = doc.GetValueAsInt(sectionName, "minimumMinorVersion", 5);
            // Flags here are true only for the exact value 1. A value of 2 or any other number
            // reads as false.
            IsLongPaperDefault = doc.GetValueAsInt(sectionName, "isLongPaperDefault") == 1;
            IsSupportExternalOCR = doc.GetValueAsInt(sectionName, "supportsExternalOCR") == 1;
            IsSupportAccountingApp = doc.GetValueAsInt(sectionName, "accountingAppSupport") == 1;
            ButtonNumbers = doc.GetValueAsInt(sectionName, "buttonNumbers");
            Button1event = EventTypeFromString(doc.GetValueAsString(sectionName, "button1", "Normal"));
            Button2event = EventTypeFromString(doc.GetValueAsString(sectionName, "button2", "Normal"));
            Button3event = EventTypeFromString(doc.GetValueAsString(sectionName, "button3", "Normal"));
            Button4event = EventTypeFromString(doc.GetValueAsString(sectionName, "button4", "Normal"));
            // The integer is cast to the enum without a range check. A missing key gives
            // kPrvHRD_Kind_MF_Consumer, which is 0x16.
            DeviceCategory = (DeviceType)doc.GetValueAsInt(sectionName, "category", (int)DeviceType.kPrvHRD_Kind_MF_Consumer);
            IsShowStatusNotification = doc.GetValueAsInt(sectionName, "statusNotificationSupport") == 1;
            TextEnhance_DDEID = doc.GetValueAsInt(sectionName, "textEnhance_DDEID");
            TextEnhance_DDEAdvanced = doc.GetValueAsInt(sectionName, "textEnhance_DDEAdvanced");
            // This runs even though the constructor reaches this method only when ESMSupport was
            // false. After loading model info, the object therefore reports ESM support, and that
            // value is what gets saved to the cache.
            ESMSupport = true;
            IsSupportMonoHighSpeedScan = doc.GetValueAsInt(sectionName, "showMonoHighSpeedScan") == 1;
            ModifiedEvent = doc.GetValueAsInt(sectionName, "modifiedEvent");
        }
        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="modelId">モデルの識別子</param>
        /// <param name="dispName">表示名</param>
        /// <param name="deviceIDs">デバイスIDの一覧</param>
        /// <param name="nDriverMajorVer">IFドライバのメジャーバージョン番号</param>
        /// <param name="nDriverMinorVer">IFドライバのマイナーバージョン番号</param>
        /// <param name="bDCUSupport">DCUのサポート</param>
        /// <param name="bESMSupport">ESMのサポート</param>
        public DeviceInfo(int modelId, string dispName, List<string> deviceIDs, int nDriverMajorVer, int nDriverMinorVer, string strProduct, string strScannerID, bool bDCUSupport, bool bESMSupport, bool bFFSupport)
        {
            // Stamps the object with the current version so that a later CreateFromXmlFile accepts
            // it once it has been saved.
            InfoVersion = CURRENT_DEVICEINFO_VERSION;
            ModelId = modelId;
            DeviceIDs = deviceIDs;
            DriverInfo = new DriverProperty(dispName, nDriverMajorVer, nDriverMinorVer, true);
            DCUSupport = bDCUSupport;
            ESMSupport = bESMSupport;
            FFSupport = bFFSupport;
            ProductID = strProduct;
            DeviceSettingAlias = strScannerID;
            
            if (!ESMSupport)
            {
                // The section name is ES plus the model ID as at least four uppercase hex digits.
                // For example, modelId 418 (0x1A2) gives "ES01A2".
                string sectionName = "ES" + modelId.ToString("X4", CultureInfo.InvariantCulture);
                IniDocument doc = new IniDocument();
                doc.Load(SpecialPath.GetAppModelInfoPath());
                // The application's own model-info file takes priority. When it has the section,
                // the per-model files below are not consulted.
                if (doc.HasSection(sectionName))
                {
                    LoadModelInfo(doc, sectionName);
                    return;
                }

                // Fallback to a per-model file. The same section name is read from it. If neither
                // source applies, the button events stay EVENT_UNKNOWN and the other values keep
                // their initializers.
                if (File.Exists(SpecialPath.GetMivolixScan2ModelInfoPath(modelId.ToString("X4", CultureInfo.InvariantCulture))))
                {
                    IniDocument PrescanDoc = new IniDocument();
                    PrescanDoc.Load(SpecialPath.GetMivolixScan2ModelInfoPath(modelId.ToString("X4", CultureInfo.InvariantCulture)));
                    LoadModelInfo(PrescanDoc, sectionName);
                    // The presence of a second per-model file turns DCU support on, overriding the
                    // constructor argument. Its absence never turns DCU support off.
                    if (File.Exists(SpecialPath.GetMivolixScan2DCPModelInfoPath(modelId.ToString("X4", CultureInfo.InvariantCulture))))
                    {
                        DCUSupport = true;
                    }
                }
            }
            else
            {
                // ESM devices get fixed values instead of file lookups: minimum app version 1.0,
                // one button with the normal event, and the single-feed document category.
                MinMajorVer = 1;
                MinMinorVer = 0;
                IsLongPaperDefault = LongPaperDefaultModels.Contains(dispName);
                IsSupportExternalOCR = true;
                IsSupportAccountingApp = true;
                ButtonNumbers = 1;
                Button1event = PushButtonEventType.EVENT_NORMAL;
                IsShowStatusNotification = true;
                DeviceCategory = DeviceType.kPrvHRD_Kind_SF_Document;
            }

        }
        /// <summary>
        /// Read from the INI key statusNotificationSupport, or always true in the ESM path.
        /// </summary>
        public bool IsShowStatusNotification { get; set; }
        /// <summary>
        /// デバイス状態
        /// </summary>
        public DeviceStatus DeviceStatus { get; set; }
        /// <summary>
        /// 接続中IFドライバ情報
        /// </summary>
        public DriverProperty DriverInfo { get; set; }
        /// <summary>
        /// イベント情報
        /// </summary>
        public ScannerEventType EventType { get; set; }
        /// <summary>
        /// イベント情報
        /// </summary>
        public int EventCount { get; set; }

        /// <summary>
        /// The first member of each pair is set explicitly, and the next member follows it. So
        /// SF_Photo is 0x0C and MF_Consumer is 0x16.
        /// </summary>
        public enum DeviceType
        {
            //カテゴリー / 種類
            kPrvHRD_Kind_SF_Document = 0x0B,
            kPrvHRD_Kind_SF_Photo,

            kPrvHRD_Kind_MF_Business = 0x15,
            kPrvHRD_Kind_MF_Consumer,

        }

        /// <summary>
        /// デバイスのボタンに割り当てられるイベントの種類
        /// </summary>
        public enum PushButtonEventType
        {
            EVENT_NORMAL = 0,
            EVENT_PDF = 1,
            EVENT_JPEG = 2,
            EVENT_UNKNOWN = 3,
            EVENT_SAVETOFOLDER = 4,
            EVENT_SAVETOMAIL = 5,
            EVENT_SAVETOPRINT = 6,
        }

        /// <summary>
        /// Stored as the enum, but filled by an unchecked cast from the INI file. It can therefore
        /// hold values outside the named members.
        /// </summary>
        public DeviceType DeviceCategory { get; set; }

        /// <summary>
        /// デバイスの情報を設定するためのキー
        /// </summary>
        public string DeviceSettingAlias { get; set; }
        /// <summary>
        /// デバイスのモデルID
        /// </summary>
        public int ModelId { get; set; }
        /// <summary>
        /// DCUのサポート
        /// </summary>
        public bool DCUSupport { get; set; }
        /// <summary>
        /// ESMのサポート
        /// </summary>
        public bool ESMSupport { get; set; }
        /// <summary>
        /// FFのサポート
        /// </summary>
        public bool FFSupport { get; set; }
        /// <summary>
        /// ハードウェアIDリスト
        /// </summary>
        public List<string> DeviceIDs { get; set; }
        /// <summary>
        /// プロダクトID
        /// </summary>
        public string ProductID { get; set; }
        /// <summary>
        /// 工場スキャンの追加機種対応
        /// </summary>
        public string DevInfAlias { get; set; }

        /// <summary>
        /// デバイス情報をXMLファイルから作成
        /// </summary>
        public static DeviceInfo CreateFromXmlFile()
        {
            // Returns null in three cases: the cache is missing, the cache has a different
            // version, or reading fails. In each case the caller can rebuild the information from
            // the device.
            var path = GetSettingPath();
            try
            {
                if (!File.Exists(path))
                {
                    return null;
                }
                using (var stream = new FileStream(GetSettingPath(), FileMode.Open, FileAccess.Read))
                {
                    var serializer = new XmlSerializer(typeof(DeviceInfo));
                    // XmlSerializer creates the object with the empty constructor. Elements absent
                    // from the file keep their initializers, so a cache without InfoVersion reads
                    // as version 1.
                    object obj = serializer.Deserialize(stream);
                    // A version mismatch is treated the same as a missing cache.
                    if (((DeviceInfo)obj).InfoVersion != CURRENT_DEVICEINFO_VERSION)
                    {
                        return null;
                    }
                    else
                    {
                        return (DeviceInfo)obj;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (SerializationException)
            {
            }
            catch (System.Security.SecurityException)
            {
            }
            catch (Exception)
            {
            }
            // Every exception is caught above, so any read or parse failure ends here with null
            // rather than throwing.
            return null;
        }

        /// <summary>
        /// デバイス情報をXMLファイルに保存
        /// </summary>
        public void SaveToXmlFile()
        {
            try
            {
                // FileMode.Create truncates any existing cache before writing. IO, serialization
                // and security errors are ignored, so the save is best effort.
                using (var stream = new FileStream(GetSettingPath(), FileMode.Create, FileAccess.Write))
                {
                    var serializer = new XmlSerializer(typeof(DeviceInfo));
                    serializer.Serialize(stream, this);
                }
            }
            catch (IOException)
            {
            }
            catch (SerializationException)
            {
            }
            catch (System.Security.SecurityException)
            {
            }
        }

        /// <summary>
        /// デバイス情報キャッシュの有無を取得
        /// </summary>
        public static bool IsSettingExists()
        {
            // Checks only that the file exists, not that it is readable or of the current version.
            // CreateFromXmlFile can still return null when this is true.
            return File.Exists(GetSettingPath());
        }

        private static string GetSettingPath()
        {
            // Uses a fixed file name inside the document-capture data folder. It is shared by the
            // load, save and existence check.
            return SpecialPath.DocumentCaptureDataFolder + "\\DeviceInfo.xml";
        }
    }
}
