/*
 * Holds the user's per-scanner choices (setting type, document size, color type, high-speed mono)
 * and persists them as Setting.xml in the device profile folder. The public constructor derives
 * the starting setting type and document size from a DeviceCapability. The SelectedSettingType
 * setter also rewrites SelectedDocumentSize, so the order in which these properties are assigned
 * decides the final size. Loading and saving mirror DeviceCapability, minus the version check.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace ScanManager
{
    /// <summary>
    /// When XmlSerializer loads a file it assigns properties through their setters. The
    /// SelectedSettingType setter's side effect on SelectedDocumentSize therefore runs during
    /// loading too, using whatever IsShowPaperSizeSelection holds at that moment.
    /// </summary>
    [Serializable]
    public class DeviceSettings
    {
        /// <summary>
        /// コンストラクタ(xmlの読み／書きに使われる)
        /// </summary>
        private DeviceSettings()
        {
        }

        /// <summary>
        /// デフォルトの用紙サイズの取得
        /// </summary>
        /// <returns></returns>
        public static DrvDocumentSize GetDefaultPaperSize()
        {
            // UIのCultureInfo
            var currentCultureInfo = System.Globalization.CultureInfo.CurrentUICulture;
            // 英語(アメリカ)
            if (currentCultureInfo.LCID == 1033)
            {
                // Matching is by exact LCID, so only these four cultures get Letter; any other
                // LCID, including other English or Spanish regions, falls through to A4.
                return DrvDocumentSize.kDrvDocumentSizeLetter;
            }
            // 英語(カナダ)
            if (currentCultureInfo.LCID == 4105)
            {
                return DrvDocumentSize.kDrvDocumentSizeLetter;
            }
            // フランス語(カナダ)
            if (currentCultureInfo.LCID == 3084)
            {
                return DrvDocumentSize.kDrvDocumentSizeLetter;
            }
            // スペイン語(メキシコ)
            if (currentCultureInfo.LCID == 2058)
            {
                return DrvDocumentSize.kDrvDocumentSizeLetter;
            }

            //その他はA4
            return DrvDocumentSize.kDrvDocumentSizeA4;
        }

        /// <summary>
        /// 選択された原稿サイズ
        /// </summary>
        public DrvDocumentSize SelectedDocumentSize { get; set; } = DrvDocumentSize.kDrvDocumentSizeA4;

        /// <summary>
        /// スキャン原稿色
        /// </summary>
        public DrvColorType DrvImageType { get; set; } = DrvColorType.kDrvColorTypeAuto;

        /// <summary>
        /// Returns true when a present feeder or flatbed unit does not list Auto among its sizes,
        /// meaning the user must pick a size. If the feeder lists Auto but the flatbed does not,
        /// the result is still true. The Auto unit's sizes are never consulted.
        /// </summary>
        private bool isShowPaperSize(DeviceCapability cap)
        {
            if (cap.SupportedFunctionalUnitType.Contains(DrvFunctionalUnitType.kDrvFunctionalUnitTypeDocumentFeeder))
            {
                if (!cap.SupportedADFPaperSize.Contains(DrvDocumentSize.kDrvDocumentSizeAuto))
                {
                    return true;
                }
            }
            if (cap.SupportedFunctionalUnitType.Contains(DrvFunctionalUnitType.kDrvFunctionalUnitTypeFlatbed))
            {
                if (!cap.SupportedFlatbedPaperSize.Contains(DrvDocumentSize.kDrvDocumentSizeAuto))
                {
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="devInfo">機器情報</param>
        public DeviceSettings(DeviceInfo devInfo, DeviceCapability cap)
        {
            // The device info is only used to build the Setting.xml path when saving.
            _devInfo = devInfo;

            if (cap.IsSupportPhotoMode)
            {
                //推奨モードからのスキャンをサポートしてる場合
                SelectedSettingType = ScanSettingType.TYPE_RECOMMEND;
            }
            else
            {
                //推奨モードからのスキャンをサポートしていない場合
                SelectedSettingType = ScanSettingType.TYPE_CUSTOM;
            }

            // If shown, the size starts at the culture default (Letter or A4); otherwise it is
            // kDrvDocumentSizeNone.
            IsShowPaperSizeSelection = isShowPaperSize(cap);
            if (IsShowPaperSizeSelection)
            {
                SelectedDocumentSize = GetDefaultPaperSize();
            }
            else
            {
                SelectedDocumentSize = DrvDocumentSize.kDrvDocumentSizeNone;
            }
        }

        /// <summary>
        /// スキャン設定タイプ
        /// </summary>
        public enum ScanSettingType
        {
            /// <summary>
            /// カスタム設定
            /// </summary>
            TYPE_CUSTOM = 0,
            /// <summary>
            /// お勧めモード
            /// </summary>
            TYPE_RECOMMEND = 1,
            /// <summary>
            /// 詳細設定
            /// </summary>
            TYPE_ACVANCED = 2,
        }
        /// <summary>
        /// Backing field for SelectedSettingType. It starts as TYPE_CUSTOM (0) until a setter runs.
        /// </summary>
        private ScanSettingType type;
        /// <summary>
        /// スキャン設定タイプ
        /// </summary>
        public ScanSettingType SelectedSettingType
        {
            get
            {
                return type;
            }
            // Only a switch to TYPE_RECOMMEND touches the document size, and it does so even when
            // the type is already RECOMMEND. Switching to CUSTOM or ACVANCED keeps the current
            // size.
            set
            {
                //お勧めモードにする場合は原稿サイズをデフォルトに戻します
                if (value == ScanSettingType.TYPE_RECOMMEND)
                {
                    if (IsShowPaperSizeSelection)
                    {
                        SelectedDocumentSize = GetDefaultPaperSize();
                    }
                    else
                    {
                        SelectedDocumentSize = DrvDocumentSize.kDrvDocumentSizeNone;
                    }
                }
                type = value;
            }
        }

        /// <summary>
        /// 原稿サイズ選択が見えるか
        /// </summary>
        public bool IsShowPaperSizeSelection { get; set; }

        /// <summary>
        /// 高速スキャンの設定
        /// </summary>
        public bool IsEnabledMonoHighSpeedScan { get; set; }

        /// <summary>
        /// この機器のスキャン設定を XML ファイルから読み込み、DeviceSettings クラスのインスタンスを生成する
        /// </summary>
        /// <param name="devInfo">機器情報</param>
        /// <returns></returns>
        public static DeviceSettings CreateFromXmlFile(DeviceInfo devInfo)
        {
            // Unlike DeviceCapability, there is no version check. It returns null on a missing
            // file or any exception.
            string path = GetSettingPath(devInfo);

            // ファイルが存在しなければ null を返す
            try
            {
                if (false == File.Exists(path)) return null;

                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(DeviceSettings));
                    DeviceSettings result = (DeviceSettings)serializer.Deserialize(fs);
                    // _devInfo is XmlIgnore, so it is restored here for later saves.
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
        /// この DeviceSettings オブジェクトを XML ファイルに保存する
        /// </summary>
        public void SaveToXmlFile()
        {
            try
            {
                // Overwrites Setting.xml. IO, serialization and security exceptions are swallowed,
                // and other exception types propagate.
                using (FileStream fs = new FileStream(GetSettingPath(_devInfo), FileMode.Create, FileAccess.Write))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(DeviceSettings));
                    serializer.Serialize(fs, this);
                }
            }
            catch (IOException) { }
            catch (System.Runtime.Serialization.SerializationException) { }
            catch (System.Security.SecurityException) { }
        }

        /// <summary>
        /// この機器のスキャン設定が保存されているかどうか
        /// </summary>
        /// <param name="devInfo">機器情報</param>
        public static bool IsSettingExists(DeviceInfo devInfo)
        {
            // Reports existence only; the file may still fail to load.
            return File.Exists(GetSettingPath(devInfo));
        }

        /// <summary>
        /// この機器のスキャン設定の保存パスを取得する
        /// </summary>
        /// <param name="devInfo">機器情報</param>
        /// <returns></returns>
        static private string GetSettingPath(DeviceInfo devInfo)
        {
            // Setting.xml sits next to Capabilities.xml in the same profile folder.
            return SpecialPath.GetDeviceScanProfilePath(devInfo) + @"\Setting.xml";
        }

        [XmlIgnore] private DeviceInfo _devInfo;
    }
}
