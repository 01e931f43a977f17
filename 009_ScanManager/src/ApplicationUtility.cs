/*
 * Shared WPF helpers for the scan manager: they refresh command state across threads, raise
 * windows, check a job-protection password stored as an HMAC in an INI file, load job icons with a
 * fallback image, and build target-file lists for saved output. AppScanIPCConnection opens a
 * server, a client and a job channel on one named port and closes them in Dispose.
 * SaveFormatExtensionConverter turns a save format into its file extension for bindings. Most
 * helpers swallow exceptions, so a failure leaves the UI unchanged rather than crashing the
 * caller.
 */
using DocumentCaptureCore;
using Mivolix.DocumentCaptureCore.ImagingCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ScanManager {
    public static class ApplicationUtility {
        /// <summary>
        /// Property name under which SetFolderProperty stores a file's subfolder relative to the
        /// save folder.
        /// </summary>
        private const string BaseDirectoryPropertyKey = "RelativeDir";
        private const string EllipsisChars = "...";
        /// <summary>
        /// Windows message sent when a window's DPI changes; 96 is the DPI that sizes are designed
        /// against.
        /// </summary>
        internal const Int32 WM_DPICHANGED = 0x2e0;
        internal const Int32 DesignTimeDpi = 96;

        /// <summary>
        /// Makes WPF re-run CanExecute for all commands, from any thread; errors such as a missing
        /// Application are swallowed.
        /// </summary>
        public static void UpdateCommandState() {
            try {
                if(Application.Current.Dispatcher.CheckAccess()) {
                    CommandManager.InvalidateRequerySuggested();
                } else {
                    // Off the UI thread, the invalidation is queued asynchronously, so the caller
                    // does not wait for it.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                        try { CommandManager.InvalidateRequerySuggested(); } catch { }
                    }));
                }
            } catch { }
        }

        /// <summary>
        /// A null window does nothing.
        /// </summary>
        public static void BringToFront(Window window) {
            try {
                window?.Activate();
                if(window != null) {
                    // Setting Topmost and clearing it at once lifts the window above others
                    // without leaving it pinned on top.
                    window.Topmost = true;
                    window.Topmost = false;
                }
                window?.Activate();
            } catch { }
        }

        /// <summary>
        /// Finds the window that hosts the element; if there is none, the overload above gets null
        /// and does nothing.
        /// </summary>
        public static void BringToFront(System.Windows.DependencyObject depObj) {
            try {
                ApplicationUtility.BringToFront(Window.GetWindow(depObj));
            } catch { }
        }
        [Conditional("DEBUG")]
        public static void SetThreadLang() {
        }

        private const string JobProtectionKey = "JobProtection";

        /// <summary>
        /// Protection settings live in a machine-wide file under the common application data
        /// folder, shared by all users.
        /// </summary>
        private static string DataPath {
            get {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Mivolix\Document Capture\protect.ini");
            }
        }

        /// <summary>
        /// True only when the file exists and its JobProtection section has both a non-empty Salt
        /// and a non-empty Hash.
        /// </summary>
        public static Boolean IsJobProtected {
            get {
                if(File.Exists(ApplicationUtility.DataPath)) {
                    var doc = new IniDocument();
                    doc.Load(ApplicationUtility.DataPath);

                    var salt = doc.GetValueAsString(JobProtectionKey, "Salt", String.Empty);
                    var hash = doc.GetValueAsString(JobProtectionKey, "Hash", String.Empty);
                    if(!String.IsNullOrEmpty(salt) && !String.IsNullOrEmpty(hash)) {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The entered key goes in as GetHash's first argument and the stored salt as its second,
        /// so the salt becomes the HMAC key and the entered text the hashed data; the result must
        /// match the stored hex exactly, case included.
        /// </summary>
        public static Boolean ValidateJobProtectionHash(String key) {
            var doc = new IniDocument();
            doc.Load(ApplicationUtility.DataPath);

            var hash = doc.GetValueAsString(ApplicationUtility.JobProtectionKey, "Hash", String.Empty);
            var salt = doc.GetValueAsString(ApplicationUtility.JobProtectionKey, "Salt", String.Empty);
            return hash == ApplicationUtility.GetHash(key, salt);
        }

        /// <summary>
        /// Computes HMAC-SHA512 keyed by the UTF-8 bytes of the second argument over the UTF-8
        /// bytes of the first. The 64-byte result becomes 128 lowercase hex digits: BitConverter
        /// gives "AB-CD-…", which is lowercased and stripped of dashes.
        /// </summary>
        public static string GetHash(string salt, string key) {
            var data = Encoding.UTF8.GetBytes(salt);
            using(var hmac = new HMACSHA512(Encoding.UTF8.GetBytes(key))) {
                return BitConverter.ToString(hmac.ComputeHash(data)).ToLower(CultureInfo.InvariantCulture).Replace("-", "");
            }
        }


        /// <summary>
        /// Index -1 means the icon is stored as bytes on the project; an index of 0 or more selects
        /// a built-in icon file. A null info or any other negative index falls through to the empty
        /// placeholder.
        /// </summary>
        public static ImageSource LoadJobIconData(ProjectInfo info) {
            ImageSource imageSource = default(ImageSource);
            if(info?.JobIconIndex == -1) {
                if(info?.JobIconData != null) {
                    try {
                        using(var stream = new System.IO.MemoryStream(info.JobIconData)) {
                            imageSource = DcBitmapFactory.CreateBitmap(stream).Bitmap;
                        }
                    } catch { }
                }
            }

            if(info?.JobIconIndex >= 0) {
                try {
                    imageSource = DcBitmapFactory.CreateBitmap(ProjectInfo.GetJobIconPath(info.JobIconIndex)).Bitmap;
                } catch { }
            }

            // Also reached when decoding either source failed, since those errors are swallowed.
            if(imageSource == null) {
                try {
                    var iconBackup = new BitmapImage();
                    iconBackup.BeginInit();
                    iconBackup.UriSource = new Uri("pack://application:,,,/Resources/Empty.png");
                    iconBackup.EndInit();
                    imageSource = iconBackup;
                } catch { }
            }

            return imageSource;
        }

        /// <summary>
        /// Progress callback with no visible progress: the progress handlers do nothing and no
        /// recognition window is created; only the file-name prompt shows UI.
        /// </summary>
        internal sealed class DummyProgressCallback {
            private Window owner;
            public DummyProgressCallback(Window window) {
                this.owner = window;
            }

            /// <summary>
            /// Shows the confirmation dialog synchronously on the UI thread and blocks the calling
            /// thread until it closes. The result stays Cancel when the dialog is not confirmed or
            /// no choice is set; AddCounter wins over OverwriteFile if both are set.
            /// </summary>
            public FileNameCreationMode DoFileNamePrompt() {
                var mode = FileNameCreationMode.Cancel;
                Application.Current.Dispatcher.Invoke(new System.Action(() => {
                    var window = new FileNameConfirmationWindow();
                    window.Owner = this.owner;
                    if(true == window.ShowDialog()) {
                        if(window.AddCounter) {
                            mode = FileNameCreationMode.Numbering;
                            return;
                        }
                        if(window.OverwriteFile) {
                            mode = FileNameCreationMode.Overwrite;
                            return;
                        }
                        if(window.CancelSaving) {
                            mode = FileNameCreationMode.Cancel;
                            return;
                        }
                    }
                }));
                return mode;
            }

            /// <summary>
            /// Each get returns a new no-op handler, so two reads never give the same delegate
            /// instance.
            /// </summary>
            public ProgressChangedEventHandler ActionProgressChangedEvent {
                get { return new ProgressChangedEventHandler((o, e) => {
                }); } }

            public ProgressChangedEventHandler PrefilterProgressChangedEvent {
                get { return new ProgressChangedEventHandler((o, e) => {
                }); } }

            public ProgressChangedEventHandler SaveProgressChangedEvent {
                get { return new ProgressChangedEventHandler((o, e) => {
                }); } }

            public IRecognitionResultWindow CreateRecognitionResultWindow(IImageFilterSetting setting) {
                return null;
            }
        }



        /// <summary>
        /// Wraps each result file in a TargetFileInfo in encoder order. A null manager or null
        /// ResultFiles gives an empty list, never null.
        /// </summary>
        public static IReadOnlyList<TargetFileInfo> CreateTargetFileInfo(FileEncodeManager encodeManager, SaveSetting setting) {
            var result =  encodeManager?.ResultFiles?.Aggregate(new List<TargetFileInfo>(), (files, file) => {
                var fileInfo = new TargetFileInfo(file);
                if(setting != null) {
                    SetFolderProperty(setting, file, fileInfo);
                }

                files.Add(fileInfo);
                return files;
            });
            return result ?? new List<TargetFileInfo>();
        }

        /// <summary>
        /// Records the part of the file's folder below the save folder. Example: save folder
        /// "C:\Out", file "C:\Out\A\B\x.pdf" gives folder "C:\Out\A\B" (length 10); Substring(7, 3)
        /// skips the 6 characters plus the separator and yields "A\B".
        /// </summary>
        private static void SetFolderProperty(SaveSetting setting, string file, TargetFileInfo fileInfo) {
            var saveFolder = setting.GetSaveFolder();
            var fileFolder = Path.GetDirectoryName(file);
            // This is a substring test, not a prefix test.
            if(fileFolder.Contains(saveFolder)) {
                String directory = String.Empty;
                if(fileFolder.Length > saveFolder.Length) {
                    directory = fileFolder.Substring(saveFolder.Length + 1, (fileFolder.Length - saveFolder.Length) - 1);
                }

                // A file directly in the save folder gets no property.
                if(!String.IsNullOrEmpty(directory)) {
                    fileInfo.SetProperty(BaseDirectoryPropertyKey, directory);
                }
            }
        }


        /// <summary>
        /// Formats that can hold several pages in one file; every other format returns false.
        /// </summary>
        public static Boolean IsMultiPage(SaveFormat format) {
            switch(format) {
                case SaveFormat.TIFF:
                case SaveFormat.PDF:
                case SaveFormat.SPDF:
                case SaveFormat.MultiTiff:
                case SaveFormat.DOCX:
                    return true;
            }
            return false;
        }

        public static String GetSaveSettingPath() {
            var dir = System.IO.Path.Combine(SpecialPath.DocumentCaptureDataFolder, @"settings");
            // Creates the settings folder if it is missing, so callers can write the returned file
            // at once.
            Directory.CreateDirectory(dir);
            return System.IO.Path.Combine(dir, "defaultSave.ini");
        }


        internal static String GetSaveAsSettingPath() {
            var dir = System.IO.Path.Combine(SpecialPath.DocumentCaptureDataFolder, @"settings");
            Directory.CreateDirectory(dir);
            return System.IO.Path.Combine(dir, "saveAsSetting.ini");
        }

        /// <summary>
        /// The sender must be a ToolBar whose template is applied; each template part is changed
        /// only if it is found.
        /// </summary>
        public static void HideToolBarOverflowGrip(object sender) {
            var toolBar = sender as System.Windows.Controls.ToolBar;
            if(toolBar.Template.FindName("OverflowGrid", toolBar) is FrameworkElement overflowGrid) {
                overflowGrid.Visibility = Visibility.Collapsed;
            }

            if(toolBar.Template.FindName("MainPanelBorder", toolBar) is FrameworkElement mainPanelBorder) {
                mainPanelBorder.Margin = new Thickness();
            }
        }
        /// <summary>
        /// Mirrors the layout for Arabic or Hebrew UI cultures, ignoring case; for other cultures
        /// the existing FlowDirection is left as it is.
        /// </summary>
        internal static void SetLayout(FrameworkElement window) {
            var info = System.Globalization.CultureInfo.CurrentUICulture;
            var dsignation = info.TwoLetterISOLanguageName;
            if(String.Compare(dsignation, "ar", true) == 0
               || String.Compare(dsignation, "he", true) == 0) {
                window.FlowDirection = FlowDirection.RightToLeft;
            }
        }

        /// <summary>
        /// Picks one help address: photo mode comes first, then the receipt licence, then the
        /// default. Launch failures are swallowed.
        /// </summary>
        internal static void ShowHelpOnBrowser(bool isSupportPhotoMode) {
            try {
                if (isSupportPhotoMode) {
                    Process.Start(Properties.Resources.HelpUrlWithPhoto);
                }
                else if (LicenseManager.Instance.IsReceiptAvailable) {
                    Process.Start(Properties.Resources.HelpUrlWithReceipt);
                }
                else {
                    Process.Start(Properties.Resources.HelpUrl);
                }
            } catch { }
        }
    }

    /// <summary>
    /// 他プロセスとの通信用のオブジェクトを生成する
    /// </summary>
    internal sealed class AppScanIPCConnection : IDisposable {
        /// <summary>
        /// Creates server, client and channel in that order on the same named port. Each helper
        /// catches its own errors and returns null, so any of the fields can be null and Dispose
        /// must cope with that.
        /// </summary>
        public AppScanIPCConnection(string driverName, EventHandler startHandler) {
            try {
                this.server = CreateAppServer();
                this.client = CreateScanClient();
                this.channel = CreateJobChannel(driverName, startHandler);
            } catch(Exception) {

            }
        }

        private static JobChannel CreateJobChannel(string driverName, EventHandler startHandler) {
            try {
                // Registers the start handler under the channel's name, so a message on that
                // channel can start a job in this process.
                var channel = JobChannel.CreateObject("DCU_RootPort");
                channel.CurrentDevice = driverName;
                channel.IsRunning = true;

                if(channel != null) {
                    ChannelMethods.AddMethod(channel.ChannelName, startHandler);
                }
                return channel;
            } catch(Exception) {
            }

            return null;
        }

        private static JobChannelClient CreateScanClient() {
            var client = new JobChannelClient();
            try {
                client.TryConnect("DCU_RootPort");
                return client;
            } catch(Exception) {
                client?.Dispose();
            }
            return null;
        }

        private static JobChannelServer CreateAppServer() {
            var server = new JobChannelServer();
            try {
                server.CreateAppRootServer("DCU_RootPort");
                return server;
            } catch(Exception) {
                server?.Dispose();
            }
            return null;
        }

        /// <summary>
        /// Undoes CreateJobChannel: unregisters the handler and marks the channel stopped.
        /// </summary>
        private static void EndIpcConnection(JobChannel channel) {
            try {
                if(channel != null) {
                    ChannelMethods.RemoveMethod(channel.ChannelName);
                    channel.IsRunning = false;
                }
            } catch(Exception) {
            }
        }

        /// <summary>
        /// Stops the channel first, then disposes the server and client; null fields are skipped.
        /// </summary>
        public void Dispose() {
            EndIpcConnection(this.channel);
            this.server?.Dispose();
            this.client?.Dispose();
        }

        private JobChannel channel;
        private JobChannelServer server;
        private JobChannelClient client;
    }

    internal sealed class SaveFormatExtensionConverter : IValueConverter {
        /// <summary>
        /// Returns the extension without a dot: TIFF and MultiTiff give "tif", JPEG gives "jpg",
        /// SPDF gives "pdf", and any other format gives its lowercased name. Input that is neither
        /// EnumInfo nor SaveFormat gives an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {

            if(value is EnumInfo) {
                var info = (EnumInfo)value;
                if(info.Value == (int)SaveFormat.TIFF || info.Value == (int)SaveFormat.MultiTiff) {
                    return "tif";
                }
                if(info.Value == (int)SaveFormat.JPEG) {
                    return "jpg";
                }
                if(info.Value == (int)SaveFormat.SPDF) {
                    return "pdf";
                }
                return info.Name.ToLowerInvariant();
            }

            if(value is SaveFormat) {
                var format = (SaveFormat)value;
                if(format == SaveFormat.SPDF) { return "pdf"; }
                if(format == SaveFormat.JPEG) { return "jpg"; }
                if(format == SaveFormat.TIFF || format == SaveFormat.MultiTiff) { return "tif"; }
                return PropertyFormatter.GetString(format).ToLowerInvariant();
            }

            return string.Empty;
        }

        /// <summary>
        /// One-way converter: binding back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }

}
