/*
 * Starts the WPF application as a single instance and forwards the launch arguments of later
 * launches to the running one. Main hooks exception logging when the log folder exists, then stops
 * unless the receipt license function is available, then uses a named semaphore to decide whether
 * this process is the first. The first process publishes a Handler and a license update handler
 * over an IPC remoting channel, runs the App and saves settings on exit. Any later process
 * connects to that channel and calls Handler.Handle, which raises ArgsReceived on the first
 * process's UI thread.
 */
using System;
using System.Windows;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Diagnostics;
using DralaNia.View;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Documents;
using System.Runtime.ExceptionServices;
using System.IO;
using System.Runtime.Remoting.Metadata;

namespace DralaNia
{
    public partial class App : Application
    {
        // アプリケーションのプロセス間同期用のキー
        private const string ApplicationId = "{07B919ED-693F-4707-AEDD-ED990894A763}";
        private const string ScanSmartApplicationId = "Mivolix.ScanSmart";

        // クライアント側からサーバーを直接参照するために使用する名前
        private const string HandlerName = "Handler";
        private const string LicenseHandlerName = "LicenseHandler";

        public delegate void ArgsReceivedEventHandler(string[] args);

        /// <summary>
        /// オリジナルのアプリケーションが受け取った起動引数を取得する
        /// </summary>
        public static string[] Args { get; set; }

        /// <summary>
        /// アプリケーションの起動引数を受け取ったイベント
        /// </summary>
        public static event ArgsReceivedEventHandler ArgsReceived;

        /// <summary>
        /// Evaluated once when the type is initialised, so a later change to region settings is not
        /// seen unless code in the assembly sets it through the internal setter.
        /// </summary>
        public static bool IsAustraliaRegion { get; internal set; } = IsAustralia;
        public static bool IsNewZealandRegion { get; internal set; } = IsNewZealand;
        /// <summary>
        /// Logging is active only if this folder already exists; neither OutputException nor
        /// WriteLogToFile creates it.
        /// </summary>
        private static string logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"mivolix\ScanSmart\");
        private static string logPath = Path.Combine(logDir, @"DralaNia.log");


        /// <summary>
        /// クライアント側からサーバーを直接参照するために使用するクラス
        /// </summary>
        private class Handler : MarshalByRefObject
        {
            /// <summary>
            /// クライアント側から呼ばれるメソッドの一つ
            /// 直接 UI スレッドの Dispatcher を呼び出す
            /// </summary>
            public void Handle(string[] args)
            {
                // When nothing is subscribed, the forwarded arguments are dropped.
                // Dispatcher.Invoke is synchronous, so the remote caller's Handle call returns
                // only after the subscribers have run.
                if (ArgsReceived != null)
                {
                    // UIスレッドで動作するようにしないと、InvalidOperationException が発生している。
                    Current.Dispatcher.Invoke(ArgsReceived, new object[] { args });
                }
            }

            public override object InitializeLifetimeService()
            {
                // Returning null gives the marshalled object an unlimited remoting lease, so the
                // published Handler stays reachable for the life of the process instead of
                // expiring after the default lease time.
                return null;
            }
        }

        private static bool IsAustralia{
            get
            {
                // A match from any one of three sources is enough: the UI culture's LCID, the
                // current RegionInfo's GeoId, or the user's nation geo ID from GetUserGeoID.
                // Example: a UI culture with LCID 3081 returns true even when the region settings
                // differ.
                RegionInfo mRegion = RegionInfo.CurrentRegion;
                CultureInfo mCulture = CultureInfo.CurrentUICulture;
                int geoId = GetUserGeoID(GEOCLASS_NATION);
                if (mCulture.LCID == 3081 || mRegion.GeoId == 12 || geoId == 12)
                {
                    return true;
                }
                return false;
            }
        }
        private static bool IsNewZealand
        {
            get
            {
                // Same three-way check as IsAustralia, against this property's own LCID and GeoId
                // values.
                RegionInfo mRegion = RegionInfo.CurrentRegion;
                CultureInfo mCulture = CultureInfo.CurrentUICulture;
                int geoId = GetUserGeoID(GEOCLASS_NATION);
                if (mCulture.LCID == 5129 || mRegion.GeoId == 183 || geoId == 183)
                {
                    return true;
                }
                return false;
            }

        }

        /// <summary>
        /// Registered through LicenseUpdateHandler.SetHandler in RunNewApp. It reloads the settings
        /// and awaits the license state refresh, then makes WPF re-query every command's
        /// CanExecute. Because it is async void, its exceptions are not returned to the caller.
        /// </summary>
        private static async void LicenseUpdateLocalHandler(object sender, EventArgs e)
        {
            DocumentCaptureCore.AppGlobalSettings.LoadFromXmlFile();
            await ScanManager.LicenseManager.Instance.UpdateActivateState();
            // ライセンス状態が更新されたのにＵＩが更新されないことがあるのでとりあえず
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            return;
        }

        [DllImport("kernel32.dll")]
        private static extern int GetUserGeoID(int geoId);
        /// <summary>
        /// Geo class passed to GetUserGeoID so that it returns the user's nation-level location.
        /// </summary>
        private const int GEOCLASS_NATION = 16;

        private static bool IsApplicationRunable()
        {
            // Each step has its own try, so a failure while loading settings or refreshing the
            // license still lets the flag be read. If reading the flag also throws, the result
            // stays false and Main exits. Wait() blocks because Main is synchronous.
            bool ret = false;
            // 最低限ライセンスがインストールされている必要がある
            try
            {
                DocumentCaptureCore.AppGlobalSettings.LoadFromXmlFile();
                ScanManager.LicenseManager.Instance.UpdateActivateState().Wait();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
            try
            {
                ret = ScanManager.LicenseManager.Instance.IsReceiptFunctionAvailable;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
            return ret;
        }

        static void OutputException()
        {
            try
            {
                // FirstChanceException fires for every exception as soon as it is thrown,
                // including ones caught later, so the log also records handled exceptions.
                // Environment.StackTrace is the stack of this handler on the throwing thread, not
                // the exception's own trace.
                AppDomain.CurrentDomain.FirstChanceException +=
                (object o, FirstChanceExceptionEventArgs e) =>
                {
                    var procedureName = e.Exception.TargetSite?.Name;
                    var message = e.Exception.Message;
                    //メソッド外で発生した場合はnullになります
                    var logMessage = $"例外が{procedureName}で発生。プログラムは継続します。\r\nエラーメッセージ：{message}";
                    File.AppendAllText(logPath, logMessage + Environment.StackTrace.ToString() + Environment.NewLine + Environment.NewLine);
                };
            }
            catch { }
        }

        public static void WriteLogToFile(string message)
        {
            try
            {
                // Skipped silently when the log folder is missing; any write error is swallowed.
                if (Directory.Exists(logDir))
                {
                    File.AppendAllText(logPath, message + Environment.NewLine);
                }
            }
            catch
            {
            }
        }

        public static void WriteLogToFile(string format, params object[] args)
        {
            try
            {
                if (Directory.Exists(logDir))
                {
                    // Replaces only plain {0}, {1} … tokens with each argument's ToString();
                    // tokens with format specifiers stay as written. Example: "Saved {0} of {1}"
                    // with 3 and 5 writes "Saved 3 of 5". A null argument throws inside the try,
                    // so nothing is written.
                    for (int i = 0; i < args.Length; i++)
                    {
                        format = format.Replace("{" + i.ToString() + "}", args[i].ToString());
                    }
                    File.AppendAllText(logPath, format + Environment.NewLine);
                }
            }
            catch { }
        }

        [STAThread]
        public static void Main(string[] args)
        {
            if (Directory.Exists(logDir))
            {
                OutputException();
            }

            // The license check runs before the single-instance check, so a second launch also
            // exits here when the function is unavailable.
            if (!IsApplicationRunable())
            {
                Trace.WriteLine("Application is not a viable configuration");
                return;
            }

            // 2重起動している場合はハンドラを取得出来るはずなので対象のアプリケーションに起動引数を送る
            using (var semaphore = new Semaphore(1, 1, ApplicationId, out var isSingle))
            {
                // isSingle is the semaphore's createdNew result and is true only for the process
                // that created the named semaphore. The using block keeps the semaphore alive
                // while RunNewApp runs the app, so every launch during that time takes the other
                // branch. The semaphore's count is never waited on.
                if (isSingle)
                {
                    RunNewApp(args);
                }
                else
                {
                    SendArgsToRunning(args);
                }
            }
        }

        public static void RunNewApp(string[] args)
        {
            // Makes UI resources follow the formatting culture.
            CultureInfo.CurrentUICulture = CultureInfo.CurrentCulture;
            // リモーティングチャネルを開始する
            ChannelServices.RegisterChannel(new IpcServerChannel(ApplicationId), true);
            // Published under "Handler" on the channel whose port name is ApplicationId, which is
            // the same address that SendArgsToRunning builds.
            RemotingServices.Marshal(new Handler(), HandlerName, typeof(Handler));
            // The local callback is set before the license handler is published, so a remote call
            // that arrives right after marshalling already finds it.
            LicenseUpdater.LicenseUpdateHandler.SetHandler(LicenseUpdateLocalHandler);
            RemotingServices.Marshal(new LicenseUpdater.LicenseUpdateHandler(), LicenseHandlerName, typeof(LicenseUpdater.LicenseUpdateHandler));

            // メインイベントを開始する
            Args = args;
            try
            {
                AppGlobalSettings.LoadFromXmlFile();
            }
            catch (Exception) { }
            // Args was set before the App exists, so startup code can read it. Run blocks until
            // the application shuts down.
            var app = new App();
            app.InitializeComponent();
            app.Run();
            try
            {
                // Runs after the window loop ends: settings are saved and the license callback is
                // removed, and failures here are ignored.
                AppGlobalSettings.SaveToXmlFile();
                LicenseUpdater.LicenseUpdateHandler.RemoveHandler();
            }
            catch (Exception) { }
        }



        /// <summary>
        /// Called only when another instance holds the semaphore. The URL combines the server's
        /// channel port name with the marshalled URI, so Handle runs inside the first process and
        /// this process then leaves Main.
        /// </summary>
        public static void SendArgsToRunning(string[] args)
        {
            // リモーティングチャネルを開始する
            ChannelServices.RegisterChannel(new IpcClientChannel(), true);

            // サーバー側の Handler 型のインスタンスを作り
            // Handle メソッドを呼び出し、起動引数を渡す
            (Activator.GetObject(typeof(Handler), $"ipc://{ApplicationId}/{HandlerName}") as Handler).Handle(args);
        }
    }
}
