/*
 * Starts a single-instance WPF scanning application and chooses its startup window from
 * command-line arguments. Main checks that the required scanner components are installed and works
 * out a launch mode. It then uses a named semaphore to decide whether this process becomes the
 * primary instance, hosting an IPC remoting endpoint, or is a later instance that forwards its
 * arguments to the primary and exits. Batch PDF and JPEG modes skip that check and always open
 * their own window. Launch modes, push-button event numbers, log paths and settings side effects
 * are kept in static state that later windows read.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Collections;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using WIA = Microsoft.Win32;

namespace ScanManager
{
    using System;
    using System.ComponentModel;
    using System.Threading;
    using Microsoft.Win32;
    using System.Runtime.ExceptionServices;
    using System.Drawing.Imaging;

    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Name of a semaphore that LicenseManager_PropertyChanged only opens and never creates, so
        /// a connection is tried only while another process holds it; it is also the IPC port name
        /// of that process.
        /// </summary>
        private const string SSReceiptApplicationId = @"{07B919ED-693F-4707-AEDD-ED990894A763}";
        /// <summary>
        /// Used both as the single-instance semaphore name and as the IPC port name, so the client
        /// URI in Main must match it.
        /// </summary>
        private const string ApplicationId = @"Mivolix.ScanSmart";
        private const string HandlerName = "Handler";
        private const string LicenseHandlerName = "LicenseHandler";

        /// <summary>
        /// Evaluated once, when the type is first used, so later culture or location changes are
        /// not picked up unless code inside the assembly sets it again.
        /// </summary>
        public static bool IsAustraliaRegion { get; internal set; } = IsAustralia;

        /// <summary>
        /// Remoting endpoint published by the primary instance; later instances call it through a
        /// proxy, so Handle runs in the primary process.
        /// </summary>
        private class Handler : MarshalByRefObject
        {
            /// <summary>
            /// Called on a remoting thread, so the event is invoked through the dispatcher to run
            /// its handlers on the UI thread; with no subscribers the arguments are dropped.
            /// </summary>
            [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Remote call member invoked by client.")]
            public void Handle(string[] args)
            {
                if (ArgsReceived != null)
                {
                    Current.Dispatcher.Invoke(ArgsReceived, new object[] { args });
                }
            }

            /// <summary>
            /// Returning null gives the object no lifetime lease, so the published endpoint stays
            /// reachable for the whole life of the process.
            /// </summary>
            public override object InitializeLifetimeService()
            {
                return null;
            }
        }

        public static string[] Args { get; set; }

        public delegate void ArgsReceivedEventHandler(string[] args);
        public static event ArgsReceivedEventHandler ArgsReceived;

        public enum ScanSmartLaunchMode
        {
            NormalMode = 0,
            PushScanMode,
            PDFSaveMode,
            JpegSaveMode,
            ReceiptScanMode,
            SaveToFolderMode,
            SaveToMailMode,
            SaveToPrintMode
        }
        /// <summary>
        /// Set by Main before the application object exists and read by SetStartupWindow to pick
        /// the first window.
        /// </summary>
        public static ScanSmartLaunchMode LaunchMode { get; set; }
        public static string GA_LabelScanner { get; set; } = string.Empty;
        public static string GA_LabelConnection { get; set; } = string.Empty;
        public static string GA_LabelMethod { get; set; } = string.Empty;
        public static int GA_NumberOfSheets { get; set; } = 0;
        /// <summary>
        /// Raw value of the /EVENT: argument; ApplyLaunchMode treats 0 as "no button event".
        /// </summary>
        public static int PushScanEventNumber { get; set; }

        private static bool IsAustralia
        {
            get
            {
                RegionInfo ri = RegionInfo.CurrentRegion;
                CultureInfo ci = CultureInfo.CurrentCulture;
                int geoClassNation = 16;
                int geoId = GetUserGeoID(geoClassNation);

                // Any one of three independent checks (culture LCID, current region GeoId, user
                // geo ID from the kernel32 call) is enough to return true.
                return ((ci.LCID == 3081) || (ri.GeoId == 12) || (geoId == 12));
            }
        }


        /// <summary>
        /// Logging writes only when this directory already exists; nothing here creates it.
        /// </summary>
        private static string logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"mivolix\ScanSmart\");
        private static string logPath = Path.Combine(logDir, "ScanSmart.log");

        private static void OutputException()
        {
            try
            {
                // FirstChanceException fires for every thrown exception, including ones caught
                // later, so each one appends its method, message and current stack trace to the
                // log.
                AppDomain.CurrentDomain.FirstChanceException += (o, e) =>
                {
                    string methodName = e.Exception.TargetSite.Name;
                    string message = e.Exception.Message;
                    string text = $"例外が{methodName}で発生。プログラムは継続します。\r\nエラーメッセージ：{message}";
                    File.AppendAllText(logPath, text + Environment.StackTrace.ToString() + Environment.NewLine + Environment.NewLine);
                };
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Silently does nothing when the log directory is missing, and any I/O error is swallowed.
        /// </summary>
        public static void WriteLogToFile(string message)
        {
            try
            {
                if (Directory.Exists(logDir))
                {
                    File.AppendAllText(logPath, message + Environment.NewLine);
                }

            }
            catch (Exception)
            {

            }
        }
        public static void WriteLogToFile(string format, params object[] args)
        {
            try
            {
                if (Directory.Exists(logDir))
                {
                    // Only replaces literal "{i}" placeholders by position, with no format
                    // specifiers; for example "a {0} b {1}" with (5, "x") becomes "a 5 b x". A
                    // null argument throws inside the try, so the line is not written.
                    for (int i = 0; i < args.Length; i++)
                    {
                        format = format.Replace("{" + i.ToString() + "}", args[i].ToString());
                    }
                    File.AppendAllText(logPath, format + Environment.NewLine);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Entry point. The launch mode and the semaphore result decide among three paths: primary
        /// interactive instance, batch window, or forwarding to the running primary.
        /// </summary>
        [STAThread]
        [SuppressMessage("Microsoft.Performance", "CA1821:RemoveEmptyFinalizers", Justification = "Disable headache.")]
        public static void Main(string[] args)
        {
            Trace.WriteLine("ScanSmart Process Start");
            // The log is reset on each start, and first-chance logging is hooked only when the log
            // directory exists.
            if (Directory.Exists(logDir))
            {
                if (File.Exists(logPath))
                {
                    File.Delete(logPath);
                }
                OutputException();
            }
            try
            {
                var culture = CultureInfo.CurrentCulture;
                // Chinese cultures become one of two UI cultures: zh-CN and zh-SG map to zh-CN,
                // and every other zh culture, including zh-TW and zh-HK, maps to zh-TW. Other
                // languages keep the current culture as the UI culture.
                if (culture.TwoLetterISOLanguageName.ToLower() == "zh")
                {
                    var name = culture.Name.ToLower();
                    if (name.Equals("zh-cn") || name.Equals("zh-sg"))
                    {
                        culture = new CultureInfo("zh-CN");
                    }
                    else if (name.Equals("zh-tw") || name.Equals("zh-hk"))
                    {
                        culture = new CultureInfo("zh-TW");
                    }
                    else
                    {
                        culture = new CultureInfo("zh-TW");
                    }
                }
                CultureInfo.CurrentUICulture = culture;
            }
            catch (Exception)
            {
            }

            // Exits before any window, semaphore or channel is created if the required components
            // are missing.
            if (!ComponentInstalled())
            {
                MessageBox.Show(ScanManager.Properties.Resources.MESSAGE_ES2_NOTINSTALLED.Replace("\\n", Environment.NewLine), ScanManager.Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Besides returning the mode, this call writes scanner name, address and action
            // settings into the global settings instance.
            LaunchMode = GetLauchMode(args);

            Semaphore sem;
            var createNew = false;
            // The semaphore stays open until Run returns, so it marks a running primary for the
            // whole session; createNew is true only for the process that created it.
            using(sem = new Semaphore(1, 1, ApplicationId, out createNew))
            {
                // PDF and JPEG batch modes never become the primary, even when no other instance
                // is running, so they never host the endpoint.
                if (createNew && LaunchMode != ScanSmartLaunchMode.PDFSaveMode && LaunchMode != ScanSmartLaunchMode.JpegSaveMode)
                {
                    // The channel must be registered before the handler is published, and the
                    // channel's exclusive address use means one port owner per name.
                    ChannelServices.RegisterChannel(CreateServerChannel(), true);
                    RemotingServices.Marshal(new Handler(), HandlerName, typeof(Handler));

                    // Process-level variable, so any OpenCV code loaded later in this process runs
                    // without an OpenCL device.
                    Environment.SetEnvironmentVariable("OPENCV_OPENCL_DEVICE", "disabled", EnvironmentVariableTarget.Process);

                    // Args is kept only by the primary instance; later arguments arrive through
                    // the ArgsReceived event.
                    Args = args;
                    ClearTempFolder();
                    try
                    {
                        System.Diagnostics.Trace.WriteLine("ScanSmart main Load stteing start");
                        DocumentCaptureCore.AppGlobalSettings.LoadFromXmlFile();
                        System.Diagnostics.Trace.WriteLine("ScanSmart main Load setting finished");

                        // The loaded settings replace what the first call wrote, so the
                        // command line is applied again before anything reads them.
                        GetLauchMode(args);

                        DocumentCaptureCore.AppGlobalSettings.Instance.PropertyChanged += GlobalSettings_PropertyChanged;

                        // Blocks until the activation state is known, so the first window starts
                        // with a current license state; any failure in this block is swallowed and
                        // startup continues.
                        LicenseManager.Instance.UpdateActivateState().Wait();

                        LicenseManager.Instance.PropertyChanged += LicenseManager_PropertyChanged;
                    }
                    catch (Exception)
                    {

                    }

                    System.Diagnostics.Trace.WriteLine("ScanSmart main (2)");
                    var application = new App();
                    // Must run before InitializeComponent and Run so that StartupUri is set when
                    // the application starts.
                    SetStartupWindow(application, LaunchMode);

                    application.InitializeComponent();
                    System.Diagnostics.Trace.WriteLine("ScanSmart main (3)");
                    // Blocks until the application shuts down; settings are saved afterwards, and
                    // save errors are ignored.
                    application.Run();
                    try
                    {
                        DocumentCaptureCore.AppGlobalSettings.SaveToXmlFile();
                    }
                    catch (Exception)
                    {

                    }
                }
                else
                {
                    // Batch modes reach here whether or not another instance exists, and run their
                    // own window in this process.
                    if (LaunchMode == ScanSmartLaunchMode.PDFSaveMode
                        || LaunchMode == ScanSmartLaunchMode.JpegSaveMode)
                    {
                        var application = new App()
                        {
                            StartupUri = new Uri(@"BatchScanWindow.xaml", UriKind.Relative)
                        };
                        application.InitializeComponent();
                        application.Run();
                    }
                    else
                    {
                        // Later interactive instances connect to the primary's endpoint using the
                        // port name and the handler object name registered above.
                        ChannelServices.RegisterChannel(new IpcClientChannel(), true);
                        var handler = (Handler)Activator.GetObject(typeof(Handler), "ipc://Mivolix.ScanSmart/Handler");
                        if (handler == null)
                        {
                            return;
                        }
                        //
                        //既に起動していた場合は、引数を渡して終了する
                        //
                        handler.Handle(args);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the primary's server channel, limited to the current Windows account through
        /// authorizedGroup.
        /// </summary>
        private static IpcServerChannel CreateServerChannel()
        {
            string userName;
            using (var identity = WindowsIdentity.GetCurrent())
            {
                userName = identity.Name;
            }
            var properties = new Hashtable
            {
                ["name"] = ApplicationId,
                ["portName"] = ApplicationId,
                ["authorizedGroup"] = userName,
                ["exclusiveAddressUse"] = true
            };
            // Restricts the binary formatter to the low type filter level when deserializing
            // incoming calls.
            var serverProvider = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Low };
            return new IpcServerChannel(properties, serverProvider);
        }

        // モジュールを跨いだイベント通知は coreから見た場合、 対象クラスコンストラクタの読み込めなさにより、スキップされてしまう。
        private static void LicenseManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the IsReceiptAvailable change is forwarded; a temporary client channel is
            // registered, used for one DoHandler call, then unregistered.
            Semaphore semaphore;
            if (e.PropertyName == "IsReceiptAvailable" && Semaphore.TryOpenExisting(SSReceiptApplicationId, out semaphore))
            {
                // モジュールチャネルを登録
                IpcClientChannel channel = new IpcClientChannel(SSReceiptApplicationId, null);
                ChannelServices.RegisterChannel(channel, true);

                // ScanSmart_Receiptのリモートオブジェクトに接続を試みる
                var noticeLicenseUpdate = (LicenseUpdater.LicenseUpdateHandler)Activator.GetObject(typeof(LicenseUpdater.LicenseUpdateHandler), "ipc://" + SSReceiptApplicationId + "/" + LicenseHandlerName);
                noticeLicenseUpdate.DoHandler();

                ChannelServices.UnregisterChannel(channel);
            }
        }

        /// <summary>
        /// async void so it can be used as an event handler; a new activation check starts whenever
        /// the selected scanner serial number changes.
        /// </summary>
        private static async void GlobalSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DocumentCaptureCore.AppGlobalSettings.LastSelectedScannerSerialNumber))
            {
                await LicenseManager.Instance.UpdateActivateState();
            }
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are kept only in DEBUG
        /// builds; there, unhandled exceptions are shown in a message box.
        /// </summary>
        [Conditional("DEBUG")]
        private static void AddGlobalExceptionHandler()
        {
            AppDomain.CurrentDomain.UnhandledException += (o, e) =>
            {
                var ex = (Exception)e.ExceptionObject;
                MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace);
            };
        }





        /// <summary>
        /// NormalMode opens the main window and every other mode opens the navigation window; the
        /// post-scan action is then set from the mode.
        /// </summary>
        private static void SetStartupWindow(App app, ScanSmartLaunchMode mode)
        {
            if (mode == ScanSmartLaunchMode.NormalMode)
            {
                app.StartupUri = new Uri(@"View\MainWindow.xaml", UriKind.Relative);
            }
            else
            {
                app.StartupUri = new Uri(@"View\ScanManagerNavigationWindow.xaml", UriKind.Relative);
            }
            RegisterActionId(mode);
        }

        public static void RegisterActionId(ScanSmartLaunchMode mode)
        {
            switch(mode)
            {
                // Leaves the action unchanged, because GetLauchMode already stored the receipt
                // action ID before returning this mode.
                case ScanSmartLaunchMode.ReceiptScanMode:
                    break;
                case ScanSmartLaunchMode.SaveToFolderMode:
                    DocumentCaptureCore.AppGlobalSettings.Instance.TransferAfterScanningActionId = ActionSelectView.FolderTypeId.ToString();
                    break;
                case ScanSmartLaunchMode.SaveToMailMode:
                    DocumentCaptureCore.AppGlobalSettings.Instance.TransferAfterScanningActionId = ActionSelectView.MailTypeId.ToString();
                    break;
                case ScanSmartLaunchMode.SaveToPrintMode:
                    DocumentCaptureCore.AppGlobalSettings.Instance.TransferAfterScanningActionId = ActionSelectView.PrintTypeId.ToString();
                    break;
                // NormalMode, PushScanMode and the batch modes all clear the post-scan action.
                default:
                    DocumentCaptureCore.AppGlobalSettings.Instance.TransferAfterScanningActionId = string.Empty;
                    break;
            }
        }
        /// <summary>
        /// Maps a device button's configured event type to a launch mode; EVENT_UNKNOWN and any
        /// unlisted value give NormalMode.
        /// </summary>
        private static ScanSmartLaunchMode LaunchModeFormEventType(DeviceInfo.PushButtonEventType type)
        {
            ScanSmartLaunchMode mode;
            switch (type)
            {
                case DeviceInfo.PushButtonEventType.EVENT_NORMAL:
                    mode = ScanSmartLaunchMode.PushScanMode;
                    break;
                case DeviceInfo.PushButtonEventType.EVENT_PDF:
                    mode = ScanSmartLaunchMode.PDFSaveMode;
                    break;
                case DeviceInfo.PushButtonEventType.EVENT_JPEG:
                    mode = ScanSmartLaunchMode.JpegSaveMode;
                    break;
                case DeviceInfo.PushButtonEventType.EVENT_UNKNOWN:
                    mode = ScanSmartLaunchMode.NormalMode;
                    break;
                case DeviceInfo.PushButtonEventType.EVENT_SAVETOFOLDER:
                    mode = ScanSmartLaunchMode.SaveToFolderMode;
                    break;
                case DeviceInfo.PushButtonEventType.EVENT_SAVETOMAIL:
                    mode = ScanSmartLaunchMode.SaveToMailMode;
                    break;
                case DeviceInfo.PushButtonEventType.EVENT_SAVETOPRINT:
                    mode = ScanSmartLaunchMode.SaveToPrintMode;
                    break;
                default:
                    mode = ScanSmartLaunchMode.NormalMode;
                    break;
            }
            return mode;
        }

        /// <summary>
        ///  引数のスキャナードライバーから機器情報(DeviceInfo.xml)を取得する
        ///  規定値の dsname と一致した場合は、device.xml から既存の情報を取得
        ///  　※ その際は モデル名がスキャナードライバー名と必ずしも一致するわけではない際の確認が行われない。
        ///  一致しない場合は、device.xml の情報は上書きされるので、モデル名で dsname とあうか確認して、あっていれば、デバイス情報を作り直す。
        ///  不整合の場合は、空のデバイス情報を作成して、dsnameのスキャナに合った形にし
        ///  そこに不足分をファイルから拾っていくという試みを行う。
        /// </summary>
        /// <param name="dsName">スキャナードライバー名</param>
        /// <returns></returns>
        private static DeviceInfo GetDeviceInfo(string dsName)
        {
            // The cached device file is reused only when its driver name equals dsName; otherwise
            // it is discarded and the info is rebuilt.
            DeviceInfo deviceInfo = DeviceInfo.CreateFromXmlFile();
            if (deviceInfo?.DriverInfo.Name != dsName)
            {

                deviceInfo = null;
            }
            if (deviceInfo == null)
            {
                // First rebuild attempt looks up by driver name and refreshes the cache file on
                // success.
                var deviceMgr = new DeviceManager();
                Trace.WriteLine("GetDeviceInfo Call");
                deviceInfo = deviceMgr.GetDeviceInfo(dsName);
                deviceInfo?.SaveToXmlFile();
                Trace.WriteLine("GetDeviceInfo Call end");
            }
            if (deviceInfo == null)
            {
                string dmnName = string.Empty;
                
                var deviceMgr = new DeviceManager();
                Trace.WriteLine("GetDeviceInfo Call");
                // Second attempt strips the fixed uppercase prefix and its space, so "<PREFIX>
                // ABC" becomes "ABC"; without that prefix an empty ID is passed.
                if (dsName.IndexOf("MIVOLIX ") == 0)
                {
                    dmnName = dsName.Substring("MIVOLIX ".Length);
                }
                deviceInfo = deviceMgr.GetDeviceInfoFromId(dmnName);
                deviceInfo?.SaveToXmlFile();
                Trace.WriteLine("GetDeviceInfo Call end");
            }

            return deviceInfo;
        }

        /// <summary>
        /// 起動した時のコマンドラインを判定し、起動モードを返す
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static ScanSmartLaunchMode GetLauchMode(string[] args)
        {
            // Arguments are scanned in order and most of them write to global settings as a side
            // effect, so calling this again reapplies them.
            var retValue = ScanSmartLaunchMode.NormalMode;

            string dsName = null;
            bool isReceipt = false;
            foreach (var arg in args)
            {
                WriteLogToFile(arg);
                if (arg.StartsWith("/SCN", StringComparison.OrdinalIgnoreCase))
                {
                    // Only marks the launch as scanner-triggered; the mode is chosen after the
                    // loop, and only if /DS: was also given.
                    isReceipt = true;
                }
                else if (arg.StartsWith("/ACTION:", StringComparison.OrdinalIgnoreCase))
                {
                    string actionId = arg.Substring("/ACTION:".Length);
                    if (actionId.Equals(TransferReceiptAction.ReceiptID.ToString(),StringComparison.OrdinalIgnoreCase))
                    {
                        DocumentCaptureCore.AppGlobalSettings.Instance.TransferAfterScanningActionId = actionId;
                        // Returns at once, so arguments after a matching receipt /ACTION: are
                        // neither logged nor applied.
                        return ScanSmartLaunchMode.ReceiptScanMode;
                    }
                }
                else if (arg.StartsWith("/DS:", StringComparison.OrdinalIgnoreCase))
                {
                    dsName = arg.Substring("/DS:".Length);
                    DocumentCaptureCore.AppGlobalSettings.Instance.LastSelectedScannerDSName = dsName;
                }
                else if (arg.StartsWith("/ADDR:", StringComparison.OrdinalIgnoreCase))
                {
                    var addr = arg.Substring("/ADDR:".Length);
                    if (addr?.Equals("Local", StringComparison.OrdinalIgnoreCase) == true)
                    {// Localの場合には通信形式は、「USB」に名称が変更になったので、そのように置き換える。
                        // "Local" is compared without regard to case and stored as "USB"; any
                        // other address is stored unchanged.
                        addr = "USB";
                    }
                    DocumentCaptureCore.AppGlobalSettings.Instance.LastSelectedScannerAddress = addr;
                }
                else if (arg.StartsWith("/EVENT:", StringComparison.OrdinalIgnoreCase))
                {
                    var strEvent = arg.Substring("/EVENT:".Length);
                    int pushButtonEvent = 0;
                    // A non-numeric event value leaves PushScanEventNumber unchanged.
                    if (int.TryParse(strEvent, out pushButtonEvent))
                    {
                        PushScanEventNumber = pushButtonEvent;
                    }
                }
            }
            // Without both /SCN and /DS: the result stays NormalMode, whatever /EVENT: held.
            if (isReceipt && !string.IsNullOrEmpty(dsName))
            {
                retValue = ApplyLaunchMode(dsName);
            }
            return retValue;
        }
        public static ScanSmartLaunchMode ApplyLaunchMode(string dsName)
        {
            var retValue = ScanSmartLaunchMode.NormalMode;
            if (PushScanEventNumber != 0)
            {
                // Only the low four bits select the button: 0x12 gives button 2 and Button2event,
                // while 0x10 or 0x15 give 0 or 5 and fall to PushScanMode.
                int buttonNumber = PushScanEventNumber & 0x0F;
                // Device info is looked up only when a nonzero event number is present.
                var device = GetDeviceInfo(dsName);
                switch (buttonNumber)
                {
                    case 1:
                        retValue = LaunchModeFormEventType(device.Button1event);
                        break;
                    case 2:
                        retValue = LaunchModeFormEventType(device.Button2event);
                        break;
                    case 3:
                        retValue = LaunchModeFormEventType(device.Button3event);
                        break;
                    case 4:
                        retValue = LaunchModeFormEventType(device.Button4event);
                        break;
                    default:
                        retValue = ScanSmartLaunchMode.PushScanMode;
                        break;
                }
            }
            else
            {
                // A scanner launch without an event number is treated as a plain push scan.
                retValue = ScanSmartLaunchMode.PushScanMode;
            }
            return retValue;
        }

        [DllImport("kernel32.dll")]
        private static extern int GetUserGeoID(int geoId);

        /// <summary>
        /// Clear temporary folder.
        /// </summary>
        /// <remarks>
        /// Though the error occurs when deleting '[PROJECT]/Cor/ES2/Temp/0/ES_TMP002.TMP',
        /// this operation never martters because the file is temporary file.
        /// So the error will be ignored.
        /// </remarks>
        private static void ClearTempFolder()
        {
            // Delete and create are in separate try blocks, so a failed delete, such as a locked
            // file, still leaves the folder created.
            try
            {
                Directory.Delete(ProjectUtility.GetTempFolder(false), true);
            }
            catch
            {
            }
            try
            {
                Directory.CreateDirectory(ProjectUtility.GetTempFolder(false));
            }
            catch
            {
            }
        }

        private static bool ComponentInstalled()
        {
            const string componentKey = @"SOFTWARE\MIVOLIX\Event Manager";
            const string ES2ProjectRunner = "ES2ProjectRunner.exe";

            // Returns true only when all three checks pass; any exception, such as a missing
            // Version value, yields false.
            var ret = false;

            try

            {
                var emexising = false;
                using (var ekey = Registry.LocalMachine.OpenSubKey(componentKey))
                {
                    if (ekey != null)
                    {
                        var emVer = new Version((string)ekey.GetValue("Version"));
                        // Requires major version 3 or above: "2.9.0" fails and "3.0" passes.
                        emexising = emVer.Major >= 3;
                    }
                }
                var es2existing = false;
                using (var dkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MIVOLIX\Mivolix Scan 2"))
                {
                    if (dkey != null)
                    {
                        var basePath = (string)dkey.GetValue("BaseModulePath");
                        // The second key must exist and hold a non-empty BaseModulePath value.
                        es2existing = ((basePath != null) && (basePath.Length > 0));
                    }
                }
                var es2runnerexists = false;
                // The runner executable must also exist in the core directory that SpecialPath
                // reports.
                if (File.Exists(Path.Combine(SpecialPath.GetMivolixScan2CoreDir(), ES2ProjectRunner)))
                {
                    es2runnerexists = true;
                }

                if (emexising && es2existing && es2runnerexists)
                {
                    ret = true;
                }
            }
            catch (Exception)
            {
            }

            return ret;
        }

        /// <summary>
        /// The parameterless constructor is used by both the primary and batch paths before
        /// InitializeComponent loads the XAML resources.
        /// </summary>
        public App()
        {
        }
    }
}
