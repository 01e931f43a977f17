/*
 * Builds a per-scanner capability record from a driver capabilities JSON file and persists it as
 * Capabilities.xml in the device's profile folder. CreateCapWithJson first reads the list of
 * functional units. For each unit that is present, it reads that unit's node for paper sizes,
 * serial number, duplex and photo-mode support. Each lookup helper catches its own exceptions and
 * falls back to an empty list, empty string or false. CreateFromXmlFile and SaveToXmlFile both
 * resolve the file path from the DeviceInfo. That DeviceInfo field is not serialized, so loading
 * reattaches the one passed in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LitJson;

namespace ScanManager
{
    /// <summary>
    /// The public settable lists and flags are what XmlSerializer writes. SerialNumber and _devInfo
    /// are XmlIgnore, so an instance read back by CreateFromXmlFile has a null SerialNumber even if
    /// the saved one had a value.
    /// </summary>
    [Serializable]
    public class DeviceCapability
    {
        /// <summary>
        /// ADFユニットがサポートする用紙サイズ
        /// </summary>
        public List<DrvDocumentSize> SupportedADFPaperSize { get; set; } = new List<DrvDocumentSize>();
        /// <summary>
        /// フラットベッドユニットがサポートする用紙サイズ
        /// </summary>
        public List<DrvDocumentSize> SupportedFlatbedPaperSize { get; set; } = new List<DrvDocumentSize>();
        /// <summary>
        /// 自動ユニットがサポートする用紙サイズ
        /// </summary>
        public List<DrvDocumentSize> SupportedAutoPaperSize { get; set; } = new List<DrvDocumentSize>();
        /// <summary>
        /// サポートしているユニット
        /// </summary>
        public List<DrvFunctionalUnitType> SupportedFunctionalUnitType { get; set; } = new List<DrvFunctionalUnitType>();
        /// <summary>
        /// フラットベットで使うA4が横か
        /// </summary>
        public bool IsFladbedA4Landscape { get; set; } = true;
        /// <summary>
        /// DeviceCapabilitiesクラスのバージョン
        /// </summary>
        public int Version = 1;
        /// <summary>
        /// コンストラクタ(xmlの読み／書きに使われる)
        /// </summary>
        private DeviceCapability()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="devInfo">機器の情報</param>
        public DeviceCapability(DeviceInfo devInfo)
        {
            // The DeviceInfo is stored for GetSettingPath in SaveToXmlFile and for the
            // virtual-scanner serial. The list properties keep their empty initial lists until
            // CreateCapWithJson fills them.
            _devInfo = devInfo;
        }

        /// <summary>
        /// サポートユニットタイプを取得
        /// </summary>
        /// <param name="data">Caps</param>
        /// <returns>サポートするユニットタイプのリスト</returns>
        private static List<DrvFunctionalUnitType> GetSupportedFunctionalUnit(JsonData data)
        {
            // Expects a shape like {"kDrvFunctionalUnitType":{"array":[...]}}. Any exception while
            // walking it is written to debug output, and whatever was collected so far is
            // returned, so a malformed document gives an empty or partial list instead of an
            // error.
            var result = new List<DrvFunctionalUnitType>();
            try
            {
                var json = data["kDrvFunctionalUnitType"]["array"];
                for (int i = 0; i < json.Count; i++)
                {
                    // Non-integer entries are skipped, so ["x", 2] yields one unit whose
                    // underlying value is 2.
                    if (json[i].IsInt)
                    {
                        result.Add((DrvFunctionalUnitType)((int)json[i]));
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
            }
            return result;
        }

        /// <summary>
        /// ユニットで使える用紙サイズ取得
        /// </summary>
        /// <param name="data">Caps</param>
        /// <param name="funcUnit">対象となるユニット</param>
        /// <returns>使える用紙サイズ</returns>
        private static List<DrvDocumentSize> GetSupportedDocumentSize(JsonData data, DrvFunctionalUnitType funcUnit)
        {
            var result = new List<DrvDocumentSize>();
            try
            {
                // Per-unit data sits under the unit's enum integer as a string key, in the first
                // element of an array. A unit whose underlying value is 2 is read from
                // data["2"][0]["kDrvDocumentSize"]["array"].
                var json = data[((int)funcUnit).ToString()][0]["kDrvDocumentSize"]["array"];
                for (int i = 0; i < json.Count; i++)
                {
                    if (json[i].IsInt)
                    {
                        result.Add((DrvDocumentSize)((int)json[i]));
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
            }
            return result;
        }

        /// <summary>
        /// ユニットで用紙の両面スキャンをサポートしているかどうか
        /// </summary>
        /// <param name="data">Caps</param>
        /// <param name="funcUnit">対象となるユニット</param>
        /// <returns>サポートしてるならtrue</returns>
        private static bool isSupportDuplex(JsonData data, DrvFunctionalUnitType funcUnit)
        {
            bool isSupport = false;
            try
            {
                // Only the presence of a non-null "int" entry under kDrvDuplexType matters; its
                // value is never examined. A failed lookup leaves the result false.
                if (data[((int)funcUnit).ToString()][0]["kDrvDuplexType"]["int"] != null)
                {
                    isSupport = true;
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
            }

            return isSupport;
        }

        /// <summary>
        /// このユニットで使うシリアルナンバー
        /// </summary>
        [XmlIgnore]
        public string SerialNumber { get; private set; }

        /// <summary>
        /// シリアルナンバー取得
        /// </summary>
        /// <param name="data">Caps</param>
        /// <param name="funcUnit">対象となるユニット</param>
        /// <returns>シリアルナンバー</returns>
        private static string GetSerialNumber(JsonData data, DrvFunctionalUnitType funcUnit, DeviceInfo info)
        {
            string result = string.Empty;
            try
            {
                // Reads data["<unit>"][0]["kDrvSerialNumber"]["string"]. Anything other than a
                // JSON string leaves the result as string.Empty.
                var json = data[((int)funcUnit).ToString()][0]["kDrvSerialNumber"]["string"];
                if (json != null && json.IsString)
                {
                    result = json.ToString();
                    // The third argument makes the comparison case-insensitive, so
                    // "virtualscanner" also matches. The serial becomes "DUM" plus the driver name
                    // with spaces and hyphens stripped; a driver name "Ab Cd-1" gives "DUMAbCd1",
                    // which the caller upper-cases to "DUMABCD1".
                    if (string.Compare(result, @"VirtualScanner", true) == 0)
                    {
                        result = @"DUM" + info.DriverInfo.Name.Replace(" ", "").Replace("-", "");
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
            }
            return result;
        }

        /// <summary>
        /// ユニットが推奨モード(UIMode 1)をサポートしているかどうか
        /// </summary>
        /// <param name="data">Caps</param>
        /// <param name="funcUnit">対象となるユニット</param>
        /// <returns></returns>
        private static bool GetPhotoModeSupport(JsonData data, DrvFunctionalUnitType funcUnit)
        {
            bool isSupport = false;
            try
            {
                // Photo mode counts as supported when the unit's kDrvUIMode array holds the
                // integer 1 anywhere. An absent node, a non-array node or a lookup error all give
                // false.
                var json = data[((int)funcUnit).ToString()][0]["kDrvUIMode"]["array"];
                if (json != null && json.IsArray)
                {
                    for (int i = 0; i < json.Count; i++)
                    {
                        if (json[i].IsInt && (int)json[i] == 1)
                        {
                            isSupport = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
            }
            return isSupport;
        }

        /// <summary>
        /// JsonファイルからCapを作る
        /// </summary>
        /// <param name="info">スキャナ情報</param>
        /// <param name="JsonFilePath">Caps.jsonのパス</param>
        /// <returns>Cap</returns>
        public static DeviceCapability CreateCapWithJson(DeviceInfo info, string JsonFilePath)
        {
            // This method has no try/catch of its own. FileInfo.Length throws if the file does not
            // exist, and a JSON parse error from LitJson also reaches the caller.
            DeviceCapability result = new DeviceCapability(info);
            var jsonFile = new FileInfo(JsonFilePath);
            // Files of 0 or 1 byte are treated as having no capabilities, and the instance is
            // returned with empty lists and false flags.
            if (jsonFile.Length > 1)
            {
                var sr = new StreamReader(JsonFilePath);
                var json = LitJson.JsonMapper.ToObject(sr);
                if (json != null)
                {
                    result.SupportedFunctionalUnitType = GetSupportedFunctionalUnit(json);
                    // The order matters. The flatbed unit supplies SerialNumber and
                    // IsSupportPhotoMode, and the feeder supplies IsSupportDuplex. The feeder's
                    // serial is used only when the flatbed gave none. The Auto unit contributes
                    // paper sizes only.
                    if (result.SupportedFunctionalUnitType.Contains(DrvFunctionalUnitType.kDrvFunctionalUnitTypeFlatbed))
                    {
                        result.SupportedFlatbedPaperSize = GetSupportedDocumentSize(json, DrvFunctionalUnitType.kDrvFunctionalUnitTypeFlatbed);
                        // GetSerialNumber returns string.Empty rather than null on failure, so a
                        // missing flatbed serial leaves "" here and lets the feeder branch try.
                        result.SerialNumber = GetSerialNumber(json, DrvFunctionalUnitType.kDrvFunctionalUnitTypeFlatbed, info)?.ToUpper();
                        result.IsSupportPhotoMode = GetPhotoModeSupport(json, DrvFunctionalUnitType.kDrvFunctionalUnitTypeFlatbed);
                    }
                    if (result.SupportedFunctionalUnitType.Contains(DrvFunctionalUnitType.kDrvFunctionalUnitTypeDocumentFeeder))
                    {
                        result.SupportedADFPaperSize = GetSupportedDocumentSize(json, DrvFunctionalUnitType.kDrvFunctionalUnitTypeDocumentFeeder);
                        result.IsSupportDuplex = isSupportDuplex(json, DrvFunctionalUnitType.kDrvFunctionalUnitTypeDocumentFeeder);
                        if (string.IsNullOrEmpty(result.SerialNumber))
                        {
                            result.SerialNumber = GetSerialNumber(json, DrvFunctionalUnitType.kDrvFunctionalUnitTypeDocumentFeeder, info)?.ToUpper();
                        }
                    }
                    if (result.SupportedFunctionalUnitType.Contains(DrvFunctionalUnitType.kDrvFunctionalUnitTypeAuto))
                    {
                        result.SupportedAutoPaperSize = GetSupportedDocumentSize(json, DrvFunctionalUnitType.kDrvFunctionalUnitTypeAuto);
                    }
                }
                // The reader is closed only on this path; an exception thrown above skips the
                // close.
                sr.Close();
            }

            return result;
        }

        /// <summary>
        /// 両面スキャンができるか
        /// </summary>
        public bool IsSupportDuplex { get; set; } = false;
        /// <summary>
        /// Set only from the flatbed unit in CreateCapWithJson. DeviceSettings reads it to pick the
        /// recommended or custom setting type.
        /// </summary>
        public bool IsSupportPhotoMode { get; set; }
        /// <summary>
        /// この機器の Capabilities を XML ファイルから読み込み、DeviceCapability クラスのインスタンスを生成する
        /// </summary>
        /// <param name="devInfo">機器情報</param>
        /// <returns>生成されたDeviceCapabilityのインスタンスを返す。失敗したらnull</returns>
        public static DeviceCapability CreateFromXmlFile(DeviceInfo devInfo)
        {
            // Returns null for a missing file, a Version other than 1, or any exception, because
            // the final bare catch takes every other failure.
            string path = GetSettingPath(devInfo);

            // ファイルが存在しなければ null を返す
            try
            {
                if (false == File.Exists(path)) return null;

                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(DeviceCapability));
                    DeviceCapability result = (DeviceCapability)serializer.Deserialize(fs);
                    // Version is initialised to 1 before the deserializer assigns elements, so a
                    // file without a Version element still loads as version 1.
                    if (result.Version != 1)
                    {
                        //一致しないバージョンならnullを返す
                        return null;
                    }
                    // _devInfo is XmlIgnore, so it must be reattached here or a later
                    // SaveToXmlFile would have no path.
                    result._devInfo = devInfo;
                    return result;
                }
            }
            catch (IOException) { }
            catch (System.Runtime.Serialization.SerializationException) { }
            catch (System.Security.SecurityException) { }
            catch { }

            return null;
        }

        /// <summary>
        /// この DeviceCapability オブジェクトを XML ファイルに保存する
        /// </summary>
        public void SaveToXmlFile()
        {
            try
            {
                // FileMode.Create truncates an existing file. Only IO, serialization and security
                // exceptions are swallowed, so the caller learns nothing about those failures,
                // while any other exception type propagates.
                using (FileStream fs = new FileStream(GetSettingPath(_devInfo), FileMode.Create, FileAccess.Write))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(DeviceCapability));
                    serializer.Serialize(fs, this);
                }
            }
            catch (IOException) { }
            catch (System.Runtime.Serialization.SerializationException) { }
            catch (System.Security.SecurityException) { }
        }

        /// <summary>
        /// この機器の Capabilities が保存されているかどうか
        /// </summary>
        /// <param name="devInfo">機器情報</param>
        /// <returns>Capabilities.xmlの存在</returns>
        public static bool IsSettingExists(DeviceInfo devInfo)
        {
            // This only checks that the file exists; CreateFromXmlFile can still return null for a
            // version mismatch or an unreadable file.
            return File.Exists(GetSettingPath(devInfo));
        }

        /// <summary>
        /// この機器の Capabilities の保存パスを取得する
        /// </summary>
        /// <param name="devInfo">機器情報</param>
        /// <returns>保存場所のパス</returns>
        static private string GetSettingPath(DeviceInfo devInfo)
        {
            // The file sits in the same profile folder that DeviceSettings uses for Setting.xml.
            return SpecialPath.GetDeviceScanProfilePath(devInfo) + @"\Capabilities.xml";
        }

        /// <summary>
        /// Not written to XML; it is set by the public constructor or by CreateFromXmlFile.
        /// </summary>
        [XmlIgnore] private DeviceInfo _devInfo;
    }
}
