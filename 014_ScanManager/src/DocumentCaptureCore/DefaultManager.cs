/*
 * Loads barcode, OCR and log-size limits once from Defaults.ini next to the executing assembly,
 * clamping each into range, and exposes them through static properties. Each property reads
 * Instance first so the constructor has run before the static field is returned. If loading
 * throws, Instance swallows the error and stays null, and the fields keep their initial defaults.
 * The next property access then tries loading again.
 */
using ScanManager;
using System;
using System.IO;
using System.Linq;

namespace DocumentCaptureCore
{
    /// <summary>
    /// DefaultManager class
    /// </summary>
    public class DefaultManager
    {
        #region Field Variable
        /// <summary>
        /// Field variables
        /// </summary>
        private static int barcodeMaxLength = 30;
        private static int ocrMaxLength = 30;
        private static int maxLogFileSizeInKB = 10 * 1024;
        #endregion
        /// <summary>
        /// Barcode value length
        /// </summary>
        public static int BarcodeMaxLength
        {
            get
            {
                // Read only to trigger loading; the value is unused.
                var temp = Instance;
                return barcodeMaxLength;
            }
        }

        /// <summary>
        /// OCR value length
        /// </summary>
        public static int OcrMaxLength
        {
            get
            {
                var temp = Instance;
                return ocrMaxLength;
            }
        }

        /// <summary>
        /// Log file max size 
        /// </summary>
        public static int MaxLogFileSize
        {
            get
            {
                var temp = Instance;
                return maxLogFileSizeInKB;
            }
        }

        /// <summary>
        /// Private constructor
        /// </summary>
        private DefaultManager()
        {
            string path = Path.Combine(ScanManager.SpecialPath.ExecutingAssemblyDirectory, @"Defaults.ini");
            IniDocument doc = new IniDocument();
            doc.Load(path);
            // Clamped to 30..1024: a stored 10 becomes 30, 5000 becomes 1024, and a missing key
            // gives 30.
            barcodeMaxLength = Math.Min(1024, Math.Max(30, doc.GetValueAsInt("NameSettings", "BarcodeMaxLength", 30)));
            ocrMaxLength = Math.Min(1024, Math.Max(30, doc.GetValueAsInt("NameSettings", "OcrMaxLength", 30)));
            // In kilobytes, clamped to 1..102400: 0 becomes 1, and a missing key gives 10240,
            // which is 10 MB.
            maxLogFileSizeInKB = Math.Min(100 * 1024, Math.Max(1, doc.GetValueAsInt("LogSettings", "MaxSize", 10 * 1024)));
        }

        /// <summary>
        /// Static class instance
        /// </summary>
        static DefaultManager instance = null;
        /// <summary>
        /// Class instance
        /// </summary>
        public static DefaultManager Instance
        {
            get
            {
                try
                {
                    // A failed construction leaves instance null, so each later access retries the
                    // file load.
                    if (instance == null) { instance = new DefaultManager(); }
                }
                catch
                {
                }
                return instance;
            }
        }
    }
}
