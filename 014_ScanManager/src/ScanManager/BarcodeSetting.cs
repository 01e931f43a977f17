/*
 * Holds barcode recognition options: which symbologies to look for, whether to scan the whole page
 * or only a target rectangle, the maximum text length and a confirmation dialog flag. These
 * options are stored in an INI document. The file-based Load and Save overloads open the file and
 * delegate to the IniDocument overloads, which read or write the individual keys. The section name
 * is "BarcodeSetting", optionally prefixed by a root key and a dot. Clone copies all five
 * properties into a fresh instance.
 */
using System;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace ScanManager
{
    public class BarcodeSetting: IFileNameSetting, ICloneable
    {
        /// <summary>
        /// Symbology bit flags; base kinds use bits 0 to 12, so several can be combined with |.
        /// </summary>
        public const int ESDL_SYMBOLOGY_CODABAR = 1 << 0;
        public const int ESDL_SYMBOLOGY_CODE128 = 1 << 1;
        public const int ESDL_SYMBOLOGY_CODE39 = 1 << 2;
        public const int ESDL_SYMBOLOGY_UPC = 1 << 3;
        /// <summary>
        /// Each UPC variant sets its own high bit plus the UPC bit, e.g. UPCA = 65536 | 8 = 65544,
        /// so testing (flags &amp; ESDL_SYMBOLOGY_UPC) != 0 matches all four variants.
        /// </summary>
        public const int ESDL_SYMBOLOGY_UPCA = (1 << 16) | ESDL_SYMBOLOGY_UPC;
        public const int ESDL_SYMBOLOGY_UPCE = (1 << 17) | ESDL_SYMBOLOGY_UPC;
        public const int ESDL_SYMBOLOGY_EAN8 = (1 << 18) | ESDL_SYMBOLOGY_UPC;
        public const int ESDL_SYMBOLOGY_EAN13 = (1 << 19) | ESDL_SYMBOLOGY_UPC;
        public const int ESDL_SYMBOLOGY_ITF = 1 << 4;
        public const int ESDL_SYMBOLOGY_CODE93 = 1 << 5;
        public const int ESDL_SYMBOLOGY_RSS = 1 << 6;  // RSS-14 , RSS-Limited , RSS-Expanded
        public const int ESDL_SYMBOLOGY_COMPOSITE = 1 << 7;
        public const int ESDL_SYMBOLOGY_QR = 1 << 8;
        public const int ESDL_SYMBOLOGY_PDF417 = 1 << 9;
        public const int ESDL_SYMBOLOGY_MICROPDF = 1 << 10;
        public const int ESDL_SYMBOLOGY_MAXICODE = 1 << 11;
        public const int ESDL_SYMBOLOGY_DATA_MATRIX = 1 << 12;

        private const string KeyName = "BarcodeSetting";

        /// <summary>
        /// Defaults are whole-page detection, a target rectangle built from (0.5, 0.5, 1.0, 0.5),
        /// and eight symbologies.
        /// </summary>
        public BarcodeSetting()
        {
            DetectAllArea = true;
            TargetArea = new DcRectangleF(0.5, 0.5, 1.0, 0.5);
            TargetType = BarcodeType.CODABAR | BarcodeType.CODE128 | BarcodeType.CODE39 | BarcodeType.UPC |
                         BarcodeType.ITF | BarcodeType.QR | BarcodeType.PDF417 | BarcodeType.DataMatrix;
            MaxTextLength = DocumentCaptureCore.DefaultManager.BarcodeMaxLength;
        }

        public int MaxTextLength { get; set; }
        public BarcodeType TargetType { get; set; }
        public bool ShowConfirmationDialog { get; set; }
        public DcRectangleF TargetArea { get; set; }
        public bool DetectAllArea { get; set; }

        /// <summary>
        /// Reads from the section "BarcodeSetting"; MaxTextLength is set first, but Load overwrites
        /// it with the stored value or the same default.
        /// </summary>
        public BarcodeSetting(string fileName)
        {
            MaxTextLength = DocumentCaptureCore.DefaultManager.BarcodeMaxLength;
            LoadWithKey(fileName, KeyName);
        }

        private void LoadWithKey(string fileName, string keyName)
        {
            IniDocument iniDocument = new IniDocument();
            iniDocument.Load(fileName);
            Load(iniDocument, keyName);
        }

        public void Load(IniDocument document, string sectionName)
        {
            // Missing keys fall back to DetectAllArea true, TargetType 0, dialog off and a
            // rectangle of zeros, which differ from the parameterless constructor's TargetType and
            // rectangle defaults.
            this.DetectAllArea = document.GetValueAsInt(sectionName, "DetectAllArea", 1) != 0;
            this.TargetType = (BarcodeType)document.GetValueAsInt(sectionName, "TargetType", 0);
            this.ShowConfirmationDialog = document.GetValueAsInt(sectionName, "ShowConfirmationDialog", 0) != 0;
            this.TargetArea = DcRectangleF.Empty;
            // Values are stored as doubles and narrowed to float here.
            float x = (float)document.GetValueAsDouble(sectionName, "TargetArea.X", 0d);
            float y = (float)document.GetValueAsDouble(sectionName, "TargetArea.Y", 0d);
            float width = (float)document.GetValueAsDouble(sectionName, "TargetArea.Width", 0d);
            float height = (float)document.GetValueAsDouble(sectionName, "TargetArea.Height", 0d);
            this.TargetArea = new DcRectangleF(x, y, width, height);
            this.MaxTextLength = document.GetValueAsInt(sectionName, "MaxTextLength", DocumentCaptureCore.DefaultManager.BarcodeMaxLength);
        }

        /// <summary>
        /// Reads from the section rootKey + ".BarcodeSetting".
        /// </summary>
        public BarcodeSetting(string fileName, string sectionName)
        {
            MaxTextLength = DocumentCaptureCore.DefaultManager.BarcodeMaxLength;
            Load(fileName, sectionName);
        }

        /// <summary>
        /// Always joins rootKey and a dot, so an empty rootKey gives ".BarcodeSetting";
        /// Save(fileName, rootKey) drops the prefix when rootKey is empty.
        /// </summary>
        public void Load(string fileName, string rootKey)
        {
            string keyName = rootKey + "." + KeyName;
            LoadWithKey(fileName, keyName);
        }

        /// <summary>
        /// Writes to the plain "BarcodeSetting" section.
        /// </summary>
        public void Save(string fileName)
        {
            Save(fileName, string.Empty);
        }

        public void Save(IniDocument document, string sectionName)
        {
            // Booleans are stored as 1 or 0, and TargetType as its integer flag value.
            document.SetValueAsInt(sectionName, "DetectAllArea", this.DetectAllArea ? 1 : 0);
            document.SetValueAsInt(sectionName, "TargetType", (int)this.TargetType);
            document.SetValueAsInt(sectionName, "ShowConfirmationDialog", this.ShowConfirmationDialog ? 1 : 0);
            document.SetValueAsDouble(sectionName, "TargetArea.X", this.TargetArea.X);
            document.SetValueAsDouble(sectionName, "TargetArea.Y", this.TargetArea.Y);
            document.SetValueAsDouble(sectionName, "TargetArea.Width", this.TargetArea.Width);
            document.SetValueAsDouble(sectionName, "TargetArea.Height", this.TargetArea.Height);
            document.SetValueAsInt(sectionName, "MaxTextLength", this.MaxTextLength);
        }

        /// <summary>
        /// Loads the existing file first so that other sections are kept, replaces this section's
        /// keys, then writes the whole document back.
        /// </summary>
        public void Save(string fileName, string rootKey)
        {
            IniDocument iniDocument = new IniDocument();
            iniDocument.Load(fileName);
            string sectionName = KeyName;
            if (!string.IsNullOrEmpty(rootKey))
            {
                sectionName = rootKey + "." + sectionName;
            }

            Save(iniDocument, sectionName);
            iniDocument.Save(fileName);
        }

        public object Clone()
        {
            // The parameterless constructor runs first, and the initializer then overwrites each
            // of its defaults.
            return new BarcodeSetting
            {
                TargetType = this.TargetType,
                ShowConfirmationDialog = this.ShowConfirmationDialog,
                TargetArea = this.TargetArea,
                DetectAllArea = this.DetectAllArea,
                MaxTextLength = this.MaxTextLength,
            };
        }
    }
}
