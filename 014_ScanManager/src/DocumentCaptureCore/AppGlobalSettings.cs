using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using ScanManager;

namespace DocumentCaptureCore
{
    /// <summary>
    /// Application-wide settings shared by the scanning app, the receipt app and the tools, kept
    /// in one XML file in the core data folder. XmlSerializer writes the public read/write
    /// properties; every setter raises PropertyChanged with the property name.
    /// </summary>
    [Serializable]
    public class AppGlobalSettings : INotifyPropertyChanged
    {
        [NonSerialized]
        private static AppGlobalSettings _instance = null;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; elements missing from an older
        /// file keep the defaults set here.
        /// </summary>
        public AppGlobalSettings() { }

        /// <summary>
        /// Created with defaults on first access when nothing was loaded; LoadFromXmlFile replaces
        /// it, so handlers must be attached after loading.
        /// </summary>
        [XmlIgnore]
        public static AppGlobalSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AppGlobalSettings();
                }
                return _instance;
            }
        }

        // Last selected scanner
        private string lastSelectedScannerDSName;
        public string LastSelectedScannerDSName { get { return lastSelectedScannerDSName; } set { SetProperty(ref lastSelectedScannerDSName, value); } }
        private string lastSelectedScannerAddress;
        public string LastSelectedScannerAddress { get { return lastSelectedScannerAddress; } set { SetProperty(ref lastSelectedScannerAddress, value); } }
        private string lastSelectedScannerSerialNumber;
        public string LastSelectedScannerSerialNumber { get { return lastSelectedScannerSerialNumber; } set { SetProperty(ref lastSelectedScannerSerialNumber, value); } }
        private string lastSelectedScannerShowName;
        public string LastSelectedScannerShowName { get { return lastSelectedScannerShowName; } set { SetProperty(ref lastSelectedScannerShowName, value); } }
        private bool isLastSelectedScannerAddedByIPAddress;
        public bool IsLastSelectedScannerAddedByIPAddress { get { return isLastSelectedScannerAddedByIPAddress; } set { SetProperty(ref isLastSelectedScannerAddedByIPAddress, value); } }

        // Actions
        private string transferAfterScanningActionId;
        public string TransferAfterScanningActionId { get { return transferAfterScanningActionId; } set { SetProperty(ref transferAfterScanningActionId, value); } }
        private string defaultTransferActionId;
        public string DefaultTransferActionId { get { return defaultTransferActionId; } set { SetProperty(ref defaultTransferActionId, value); } }
        private string selectedScanProfileId;
        public string SelectedScanProfileId { get { return selectedScanProfileId; } set { SetProperty(ref selectedScanProfileId, value); } }

        /// <summary>
        /// Per action type options keyed by the type id string; never null, so callers can look
        /// keys up at once.
        /// </summary>
        private SerializableDictionary<string, ActionOption> actionOptions = new SerializableDictionary<string, ActionOption>();
        public SerializableDictionary<string, ActionOption> ActionOptions { get { return actionOptions; } set { SetProperty(ref actionOptions, value ?? new SerializableDictionary<string, ActionOption>()); } }

        // Saving
        private bool openFolderAfterSaving;
        public bool OpenFolderAfterSaving { get { return openFolderAfterSaving; } set { SetProperty(ref openFolderAfterSaving, value); } }
        private string[] fileNameHistory;
        public string[] FileNameHistory { get { return fileNameHistory; } set { SetProperty(ref fileNameHistory, value); } }

        // Save log
        private bool shouldOutputLog;
        public bool ShouldOutputLog { get { return shouldOutputLog; } set { SetProperty(ref shouldOutputLog, value); } }
        private int logLocationMode = LogLocationConst.SameSaveDestination;
        public int LogLocationMode { get { return logLocationMode; } set { SetProperty(ref logLocationMode, value); } }
        private string customLogFolder;
        public string CustomLogFolder { get { return customLogFolder; } set { SetProperty(ref customLogFolder, value); } }
        private string logFileName;
        public string LogFileName { get { return logFileName; } set { SetProperty(ref logFileName, value); } }

        // OCR languages, one list per language slot
        private string[] ocrLanguages;
        public string[] OcrLanguages { get { return ocrLanguages; } set { SetProperty(ref ocrLanguages, value); } }
        private string[] ocrLanguages1;
        public string[] OcrLanguages1 { get { return ocrLanguages1; } set { SetProperty(ref ocrLanguages1, value); } }
        private string[] ocrLanguages2;
        public string[] OcrLanguages2 { get { return ocrLanguages2; } set { SetProperty(ref ocrLanguages2, value); } }
        private string[] ocrLanguages3;
        public string[] OcrLanguages3 { get { return ocrLanguages3; } set { SetProperty(ref ocrLanguages3, value); } }
        private string[] ocrLanguages4;
        public string[] OcrLanguages4 { get { return ocrLanguages4; } set { SetProperty(ref ocrLanguages4, value); } }
        private string[] filenameOcrLanguages;
        public string[] FilenameOcrLanguages { get { return filenameOcrLanguages; } set { SetProperty(ref filenameOcrLanguages, value); } }

        // Receipt manager
        private bool isShowReceiptTrial = true;
        public bool IsShowReceiptTrial { get { return isShowReceiptTrial; } set { SetProperty(ref isShowReceiptTrial, value); } }
        private string analyticsUserID = string.Empty;
        public string AnalyticsUserID { get { return analyticsUserID; } set { SetProperty(ref analyticsUserID, value); } }
        /// <summary>
        /// The user's answer to sending usage data: 1 yes, 0 no, -1 not read yet.
        /// </summary>
        private int isAcceptedGA = -1;
        public int IsAcceptedGA { get { return isAcceptedGA; } set { SetProperty(ref isAcceptedGA, value); } }

        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A missing file or any load error leaves Instance unchanged.
        /// </summary>
        public static void LoadFromXmlFile()
        {
            var filePath = GetSettingPath();
            try
            {
                if (!File.Exists(filePath))
                {
                    return;
                }

                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    var serializer = new XmlSerializer(typeof(AppGlobalSettings));
                    _instance = (AppGlobalSettings)serializer.Deserialize(stream);
                }
            }
            catch (IOException) { }
            catch (InvalidOperationException) { }
            catch (System.Security.SecurityException) { }
            catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// FileMode.Create overwrites any existing settings file.
        /// </summary>
        public static void SaveToXmlFile()
        {
            try
            {
                using (var stream = new FileStream(GetSettingPath(), FileMode.Create, FileAccess.Write))
                {
                    var serializer = new XmlSerializer(typeof(AppGlobalSettings));
                    serializer.Serialize(stream, Instance);
                }
            }
            catch (IOException) { }
            catch (System.Security.SecurityException) { }
            catch (UnauthorizedAccessException) { }
        }

        private static string GetSettingPath()
        {
            return Path.Combine(SpecialPath.DocumentCaptureDataFolder, "AppGlobalSettings.xml");
        }
    }

    /// <summary>
    /// User options for one action type, stored in AppGlobalSettings.ActionOptions.
    /// </summary>
    [Serializable]
    public class ActionOption
    {
        public bool Visible { get; set; } = true;
        public int OrderHint { get; set; }
        public int UsageFrequency { get; set; }
        public string LastSelectedId { get; set; }
        public bool ShouldDeleteFile { get; set; }
    }

    /// <summary>
    /// Values of AppGlobalSettings.LogLocationMode.
    /// </summary>
    public static class LogLocationConst
    {
        /// <summary>The save log is written into the folder the images are saved to.</summary>
        public const int SameSaveDestination = 0;
    }
}
