/*
 * Holds index-log options: whether to write a log, its format and location, whether to overwrite
 * it, and the ordered list of field keys to record. Load and Save map each option to a value in an
 * INI section. Flags are stored as 0 or 1, and the key list is stored as a count plus numbered
 * items, so a section written by Save reads back the same through Load. GetOutputFilePath combines
 * the file name and format into the full log path for a given folder.
 */
namespace ScanManager
{
    public class LogSetting
    {
        public enum LogFormatIndex
        {
            CSV=0,
            XML=1,
        }

        public enum LogLocationIndex
        {
            ImageFolder=0,
            CustomFolder=1,
        }

        public const string DefaultSectionKey = "LogSettings";
        public string LogFileName { get; set; }
        public bool CreateLog { get; set; }
        public string LogPath { get; set; }
        public LogLocationIndex LogLocation { get; set; }
        public LogFormatIndex LogFormat { get; set; }
        public bool OverwriteFile { get; set; }
        /// <summary>
        /// A new default instance uses this array as its key list, so every default instance starts
        /// out referencing the same array.
        /// </summary>
        static string[] defaultKeys = new string[]{
            "JobName",
            "ScanPageNumber",
            "TotalScanPageCount",
            "DocumentPageNumber",
            "TotalDocumentPageCount", 
            "FilePath"};
        /// <summary>
        /// Ordered field keys. Load, SetLogKeys and the copy constructor replace this reference
        /// rather than copying the elements.
        /// </summary>
        string[] _keys = new string[0];

        public LogSetting()
        {
            LogLocation = LogLocationIndex.ImageFolder;
            LogFileName = "indexlog";
            LogFormat = LogFormatIndex.CSV;
            LogPath = string.Empty;
            _keys = defaultKeys;
        }

        public LogSetting(LogSetting logSettings)
        {
            LogFormat = logSettings.LogFormat;
            LogLocation = logSettings.LogLocation;
            LogFileName = logSettings.LogFileName;
            LogPath = logSettings.LogPath;
            CreateLog = logSettings.CreateLog;
            OverwriteFile = logSettings.OverwriteFile;
            // Assigns the array reference, so the copy and the source share one key array until
            // either of them calls SetLogKeys or Load.
            this._keys = logSettings._keys;
        }

        public void SetLogKeys(string[] keys)
        {
            _keys = keys;
        }

        public string[] GetKeys()
        {
            return this._keys;
        }

        public void Load(IniDocument document, string sectionName)
        {
            // Any stored value above zero counts as true. A missing key reads as 0 and so gives
            // false.
            CreateLog = document.GetValueAsInt(sectionName, "CreateLog", 0) > 0;
            LogPath = document.GetValueAsString(sectionName, "LogPath", string.Empty);
            LogFileName = document.GetValueAsString(sectionName, "LogFileName", "indexlog");
            LogLocation = (LogLocationIndex)document.GetValueAsInt(sectionName, "LogLocation", (int)LogLocationIndex.ImageFolder);
            LogFormat = (LogFormatIndex)document.GetValueAsInt(sectionName, "LogFormat", (int)LogFormatIndex.CSV);
            OverwriteFile = document.GetValueAsInt(sectionName, "OverwriteFile", 0) > 0;
            int count = document.GetValueAsInt(sectionName, "KeyCount", 0);
            // A negative count leaves the current keys untouched, while a count of zero gives an
            // empty list.
            if (count >= 0)
            {
                _keys = new string[count];
                for (int i = 0; i < this._keys.Length; i++)
                {
                    // Item names are zero-padded to three digits in invariant culture, so index 7
                    // gives Item007 and index 1000 gives Item1000. Save builds names the same way,
                    // so the two stay in step.
                    string keyItemName = "Item" + i.ToString("D3", System.Globalization.CultureInfo.InvariantCulture);
                    _keys[i] = document.GetValueAsString(sectionName, keyItemName, string.Empty);
                }
            }
        }

        public void Save(IniDocument document, string sectionName)
        {
            document.SetValueAsInt(sectionName, "CreateLog", CreateLog ? 1 : 0);
            document.SetValueAsString(sectionName, "LogPath", LogPath);
            document.SetValueAsString(sectionName, "LogFileName", LogFileName);
            document.SetValueAsInt(sectionName, "LogLocation", (int)LogLocation);
            document.SetValueAsInt(sectionName, "OverwriteFile", OverwriteFile ? 1 : 0);
            document.SetValueAsInt(sectionName, "LogFormat", (int)LogFormat);
            document.SetValueAsInt(sectionName, "KeyCount", this._keys.Length);
            for (int i = 0; i < this._keys.Length; i++)
            {
                string keyItemName = "Item" + i.ToString("D3", System.Globalization.CultureInfo.InvariantCulture);

                // Null entries are written as empty strings, so every Item slot up to KeyCount
                // exists in the section.
                if (string.IsNullOrEmpty(_keys[i]))
                {
                    document.SetValueAsString(sectionName, keyItemName, string.Empty);
                }
                else
                {
                    document.SetValueAsString(sectionName, keyItemName, _keys[i]);
                }
            }
        }

        public string GetOutputFilePath(string folder)
        {
            string fileName = LogFileName;
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = "indexlog";
            }
            try
            {
                // Strips both any directory part and the extension, so logs\run.txt becomes run.
                // If this throws, the name is kept as it was.
                fileName = System.IO.Path.GetFileNameWithoutExtension(fileName);
            }
            catch { }
            // The extension depends only on the format: name scan with folder C:\out gives
            // C:\out\scan.csv for CSV and C:\out\scan.xml otherwise.
            if(LogFormat == LogFormatIndex.CSV)
            {
                fileName = System.IO.Path.Combine(folder, fileName) + ".csv";
            }
            else
            {
                fileName = System.IO.Path.Combine(folder, fileName) + ".xml";
            }
            return fileName;
        }
    }
}
