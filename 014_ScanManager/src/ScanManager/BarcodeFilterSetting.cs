/*
 * Holds barcode recognition settings, builds a configured filter from them and stores them in a
 * section of an ini file. CreateFilter turns the BarcodeSettings.TargetType flags into one enabled
 * switch per symbology plus one all-types switch. Save writes TypeId into the section before
 * BarcodeSetting saves its own values, and Load rebuilds BarcodeSettings from the same file and
 * section.
 */
using System;
using Mivolix.Imaging.Filter;
using System.Xml.Serialization;

namespace ScanManager
{
    /// <summary>
    /// フィルタ設定
    /// </summary>
    public class BarcodeFilterSetting : IImageFilterSetting, ICloneable
    {
        /// <summary>
        /// Same GUID that GetTypeId returns, so instance and static lookups agree, as in the
        /// filterGuid map of JobSeparationFilterManager.
        /// </summary>
        private Guid id = new Guid("8F9CBC59-015E-4A28-86C2-00DC8C44B667");

        private IImageFilter filter;

        public BarcodeSetting BarcodeSettings
        {
            get;
            set;
        }

        public BarcodeFilterSetting()
        {
            BarcodeSettings = new BarcodeSetting();
        }

        public virtual IImageFilter CreateFilter()
        {
            // Each call creates a new filter and overwrites this field; callers such as
            // JobSeparationFilterManager dispose the returned instance.
            filter = (IImageFilter)ProjectUtility.CreateInstance("OBRFilter.dll", "Mivolix.Imaging.Filter.OBRFilter");

            filter.SetFilterProperty("DetectAllArea_Enabled", BarcodeSettings.DetectAllArea);
            filter.SetFilterProperty("TargetArea", BarcodeSettings.TargetArea);
            // True only when TargetType equals exactly these eight flags together; a subset such
            // as CODE39|QR gives false here while only the CODE39 and QR switches below become
            // true.
            filter.SetFilterProperty("AllType_Enabled", (BarcodeType.CODABAR | BarcodeType.CODE128 | BarcodeType.CODE39 | BarcodeType.UPC | BarcodeType.ITF | BarcodeType.QR | BarcodeType.PDF417 | BarcodeType.DataMatrix) == BarcodeSettings.TargetType);
            filter.SetFilterProperty("CODABAR_Enabled", (BarcodeSettings.TargetType & BarcodeType.CODABAR) != 0);
            filter.SetFilterProperty("CODE128_Enabled", (BarcodeSettings.TargetType & BarcodeType.CODE128) != 0);
            filter.SetFilterProperty("CODE39_Enabled", (BarcodeSettings.TargetType & BarcodeType.CODE39) != 0);
            filter.SetFilterProperty("ITF_Enabled", (BarcodeSettings.TargetType & BarcodeType.ITF) != 0);
            filter.SetFilterProperty("PDF417_Enabled", (BarcodeSettings.TargetType & BarcodeType.PDF417) != 0);
            filter.SetFilterProperty("QR_Enabled", (BarcodeSettings.TargetType & BarcodeType.QR) != 0);
            filter.SetFilterProperty("UPC_Enabled", (BarcodeSettings.TargetType & BarcodeType.UPC) != 0);
            filter.SetFilterProperty("DataMatrix_Enabled", (BarcodeSettings.TargetType & BarcodeType.DataMatrix) != 0);

            return filter;
        }

        public Guid TypeId
        {
            get
            {
                return id;
            }
        }

        public void Save(string fileName, string sectionName)
        {
            // The existing file is loaded first because IniDocument.Save rewrites the whole file,
            // so other sections already in it are kept.
            IniDocument document = new IniDocument();
            document.Load(fileName);

            document.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
            document.Save(fileName);

            BarcodeSettings.Save(fileName, sectionName);
        }

        public void Load(string fileName, string sectionName)
        {
            IniDocument document = new IniDocument();
            document.Load(fileName);

            BarcodeSettings = new BarcodeSetting(fileName, sectionName);
        }

        public static Guid GetTypeId()
        {
            return new Guid("8F9CBC59-015E-4A28-86C2-00DC8C44B667");
        }

        public Guid IndexKey
        {
            get;
            private set;
        }

        public void CreateUniqueIndexKey()
        {
            // A new key on every call; JobSeparationFilterManager calls this once per run and uses
            // the key as an image property name to mark which setting separated an image.
            IndexKey = Guid.NewGuid();
        }

        public object Clone()
        {
            // Only BarcodeSettings is copied, through its own Clone; IndexKey on the copy is left
            // at its default value.
            return new BarcodeFilterSetting
            {
                BarcodeSettings = (BarcodeSetting)this.BarcodeSettings.Clone()
            };
        }
    }
}
