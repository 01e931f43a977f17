/*
 * Runs the WPF application's startup sequence. App_Startup parses command-line switches into the
 * shared AppConfig singleton, hands the arguments to an already running instance when one exists,
 * and runs the prerequisite checks, any of which can end startup with an error dialog. Outside
 * silent mode, it shows a splash window while PrepareStartup initializes printing, update checks
 * and the address database on a background task, then shows MainWindow. Exception hooks are
 * attached only when "/log" is given.
 */
using System;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Ink;
using EPPlus.Dialog;
using EPPlus.Util;
using EPPlus.Data;
using System.IO;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Threading;
using System.Runtime.ExceptionServices;
using System.Collections.Generic;
using System.Threading.Tasks;
using EPPlus.Views;
using Microsoft.Win32;
using System.Diagnostics;
using System.Security.Principal;
using System.CodeDom;
using System.Windows.Threading;

namespace EPPlus
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Captured when the type is initialized, before any startup work, and later passed to
        /// WriteSystemInfo.
        /// </summary>
        private static string _startUpTime = DateTime.Now.ToString("yyyy/MM/dd/HH:mm:ss:ffff", CultureInfo.InvariantCulture);
        /// <summary>
        /// Switch names are matched against the argument after lower-casing with the invariant
        /// culture, so these constants must stay lower-case to be matched.
        /// </summary>
        private const string SilentModeParameter = "/s";
        private const string EditModeParameter = "/dat:";
        private const string SettingParameter = "/set:";
        private const string LogOnParameter = "/log";
        private const string NonExParameter = "/nonex";
        private const string DebugPrintParameter = "/debugprint";
        /// <summary>書き込み禁止状態での起動を表します。</summary>
        public const string UnableArchiveMode = "/ua";
        /// <summary>
        /// Static and reassigned from GetInstance inside the exception handlers below.
        /// </summary>
        private static LogUtil _logUtil = LogUtil.GetInstance();
        public SplashWindow Splash { get; private set; }
        /// <summary>スプラッシュウィンドウの最低表示時間</summary>
        private static readonly int SplashDurationMS = 1000;
        /// <summary>パスの最大長（Windows8.1以前がこの値。Windows10以降は制限を解除可能）</summary>
        private static readonly int MAX_PATH = 260;

        /// <summary>
        /// Runs once per process before the first use of App. If IsUpgraded is false, values from a
        /// previous settings version are migrated with Upgrade, and the flag is saved so the
        /// migration is not repeated.
        /// </summary>
        static App()
        {
            if (!EPPlus.Properties.Settings.Default.IsUpgraded)
            {
                EPPlus.Properties.Settings.Default.Upgrade();
                EPPlus.Properties.Settings.Default.IsUpgraded = true;
                EPPlus.Properties.Settings.Default.Save();
            }
        }

        public App()
        {
            // Both handlers are attached in the instance constructor, so they are in place before
            // Application raises Startup.
            Startup += App_Startup;
            Exit += App_Exit;
        }

        private void App_Startup(object sender, StartupEventArgs e)
        {
            // AppConfig is a singleton, so the values PerseArgs writes are the ones read below
            // through the same instance.
            var config = AppConfig.GetInstance();
            // スレッドの初期カルチャにOSのカルチャを設定
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture;

            // スタートアップパラメータ解析
            if (!PerseArgs(e.Args))
            {
                Shutdown();
                return;
            }

            // PerseArgs runs first, so "/log" has already decided whether this call has any
            // effect.
            _logUtil.I("S");

            // Silent runs skip the single-instance check entirely, so several silent processes may
            // run side by side. When Initialize returns false, another instance already exists.
            if ((AppConfig.LaunchMode.SilentMode != config.AppLaunchMode) && !SingleInstanceAppChecker.Initialize())
            {
                if (AppConfig.LaunchMode.EditMode == config.AppLaunchMode)
                {
                    // In edit mode, the running instance receives the data path, plus the "/ua"
                    // flag when it was given. In any other mode it receives null.
                    CommandLineArgsNotifier.Send(config.IsUnableArchiveMode ? new[] { config.EtdxPath, UnableArchiveMode } : new[] { config.EtdxPath });
                }
                else
                {
                    CommandLineArgsNotifier.Send(null);
                }

                // 2重起動の場合はエラーメッセージを表示せず、Singletonの実行中インスタンスにパラメーターを通知し終了する
                Shutdown();
                return;
            }

            // EPPlus動作可能チェック
            if (!CheckLaunchable())
            {
                MessageBoxUtil.ShowError(EPPlus.Properties.Resources.IDS_E05);
                Shutdown();
                return;
            } // EPPlus動作可能チェック

            // プリンタドライバー存在チェック
            _logUtil.I("PrintManager.IsInstalledPrinterDriver().S");

            // 条件判定用返値
            Boolean isExists = false;

            // An exception from the driver query gets its own message (IDS_E06), separate from the
            // "no driver" case (IDS_E02).
            try
            {
                if (!PrintManager.IsInstalledPrinterDriver(ref isExists))
                {
                    MessageBoxUtil.ShowError(EPPlus.Properties.Resources.IDS_E02);
                    Shutdown();
                    return;
                }
            }
            catch (Exception)
            {
                MessageBoxUtil.ShowError(EPPlus.Properties.Resources.IDS_E06);
                Shutdown();
                return;
            }

            // A second printer check follows: if AllSimpleDriver returns true, startup stops with
            // IDS_E03.
            if (PrintManager.AllSimpleDriver())
            {
                MessageBoxUtil.ShowError(EPPlus.Properties.Resources.IDS_E03);
                Shutdown();
                return;
            }
            _logUtil.I("PrintManager.IsInstalledPrinterDriver().E");

            _logUtil.I("ScreenUtil.CheckScreenSize().S");
            // スクリーンサイズチェック
            if (!ScreenUtil.CheckScreenSize())
            {
                MessageBoxUtil.ShowError(EPPlus.Properties.Resources.IDS_E04);
                Shutdown();
                return;
            } // スクリーンサイズチェック
            _logUtil.I("ScreenUtil.CheckScreenSize().E");

            // デバッグファイルがなく、日本以外の地域の場合はテンプレート自動更新確認をしない
            if (!File.Exists(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), AppConfig.EPPlusDebugFileName))
                && RegionInfo.CurrentRegion.TwoLetterISORegionName != "JP")
            {
                // Turning this flag off here makes PrepareStartup skip both update checks. It
                // stays on only if the debug file exists in the common documents folder or the
                // region code is "JP".
                AppConfig.GetInstance().ConfirmsTemplateUpdateOnLaunch = false;
            }

            try
            {
                // Writes the boot date as year;month;day in the current user's registry hive. Any
                // failure, such as a denied key, is ignored so that startup continues.
                using (var d = Registry.CurrentUser.CreateSubKey(@"Software\MIVOLIX\Software Updater\Control\PhotoPlus"))
                {
                    d.SetValue(@"LastBootDate", DateTime.Now.ToString(@"yyyy;MM;dd", CultureInfo.InvariantCulture));
                }
            }
            catch(Exception)
            {
            }

            // MainWindow is constructed before the splash appears but shown only after preparation
            // finishes.
            var startupWin = new MainWindow();

            if (config.AppLaunchMode != AppConfig.LaunchMode.SilentMode)
            {
                _logUtil.I("SplashWindow().S");

                _logUtil.I("SplashWindow new.S");
                Splash = new SplashWindow();
                _logUtil.I("SplashWindow new.E");
                // 非同期処理実行中はインジケーターの表示
                _logUtil.I("SplashWindow show.S");
                Splash.Show();
                _logUtil.I("SplashWindow show.E");

                // スプラッシュウィンドウ表示中に非同期処理の完了まで待つ
                var prepareCompleted = new ManualResetEvent(false);
                // タスクが終わるまでスプラッシュウィンドウを表示する
                Task<Task> task = TaskUtil.Run<Task>(async () =>
                {
                    _logUtil.I("PrepareStartup()S");
                    try
                    {
                        await PrepareStartup();
                    }
                    finally
                    {
                        prepareCompleted.Set();
                    }
                    _logUtil.I("PrepareStartup()E");
                });

                // UI Thread は止める
                _logUtil.I("Splash-Progress.S");
                // Runs on the UI thread: 100 steps of SplashDurationMS / 100 = 10 ms each, taking
                // the progress value from 1 to 100. This keeps the splash up for at least about
                // one second, whatever the background work does.
                for (int i = 0; i < 100; i++)
                {
                    Splash.ProgressValue = i + 1;
                    Thread.Sleep(SplashDurationMS / 100);
                }
                _logUtil.I("Splash-Progress.E");

                _logUtil.I("Wait.PrepareStartup.S");
                prepareCompleted.WaitOne();
                _logUtil.I("Wait.PrepareStartup.E");

                // task.Result is the Task returned by the async lambda. If an exception escaped
                // PrepareStartup, startup is aborted by throwing here, after prepareCompleted has
                // been released.
                if (task.Result.Status == TaskStatus.Faulted)
                    throw new Exception();

                Splash.Close();
            }
            else
            {
                _logUtil.I("Initialize - PrintManager.S");
                // Silent mode only initializes PrintManager. It skips the font probe, the update
                // checks and the address database step in PrepareStartup.
                PrintManager.GetInstance();
                _logUtil.I("Initialize - PrintManager.E");
            }

            startupWin.Show();

            _logUtil.I("E");
        }

        /// <summary>
        /// Returns false as soon as an argument yields no switch name or names a file that does not
        /// exist, and App_Startup then shuts down. Arguments are applied in order, and exceptions
        /// inside the switch are swallowed per argument.
        /// </summary>
        private bool PerseArgs(string[] args)
        {
            bool isHandleException = true;
            bool isLogging = false;
            AppConfig config = AppConfig.GetInstance();

            foreach (var arg in args)
            {
                // path stays empty for ordinary switches, so the File.Exists test only applies to
                // "/set:" values and template paths.
                string path = "";
                string parameterName = SplitArgString(arg, ref path);
                if (string.IsNullOrEmpty(parameterName) || (!string.IsNullOrEmpty(path) && !File.Exists(path)))
                {
                    return false;
                }

                try
                {
                    string s = parameterName.ToLower(CultureInfo.InvariantCulture);
                    switch (s)
                    {
                        case SilentModeParameter:
                            config.AppLaunchMode = AppConfig.LaunchMode.SilentMode;
                            break;
                        case EditModeParameter:
                            // A template path never overrides silent mode, so "/s" combined with a
                            // template path stays silent. The path is stored either way.
                            if (config.AppLaunchMode != AppConfig.LaunchMode.SilentMode)
                            {
                                config.AppLaunchMode = AppConfig.LaunchMode.EditMode;
                            }

                            config.EtdxPath = path;
                            break;
                        case SettingParameter:
                            config.SettingsDataPath = path;
                            break;
                        case LogOnParameter:
                            isLogging = true;
                            break;
                        case NonExParameter:
                            isHandleException = false;
                            break;
                        case DebugPrintParameter:
                            config.IsDebugPrint = true;
                            break;
                        case UnableArchiveMode:
                            config.IsUnableArchiveMode = true;
                            break;
                        default:
                            // Any argument that is neither a known switch nor a template file
                            // lands here. A path that GetFullPath rejects throws and is swallowed
                            // by the catch below.
                            string fileName = System.IO.Path.GetFullPath(parameterName);
                            if (Path.GetExtension(fileName) == "." + AppConfig.TemplateFileNameExtension && fileName.Length >= MAX_PATH)
                            {
                                MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A01);
                            }
                            break;
                    }
                }
                catch
                {
                }
            }

            // The log is enabled only after all arguments are read, so rejected arguments leave no
            // log. The three exception hooks also require that "/nonex" was absent.
            if (isLogging)
            {
                _logUtil.IsEnabled = true;
                _logUtil.WriteSystemInfo(_startUpTime);
                if (isHandleException)
                {
                    AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                    DispatcherUnhandledException += App_DispatcherUnhandledException;
                    AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException;
                }
            }

            return true;
        }
        /// <summary>
        /// Splits "/set:&lt;path&gt;" at its first colon. For example, "/set:C:\a.dat" gives the
        /// switch "/set:" and the path "C:\a.dat". Any other argument is returned whole as its own
        /// switch name.
        /// </summary>
        private string SplitArgString(string arg, ref string path)
        {
            string parameterName = arg;
            if (arg.StartsWith(SettingParameter, StringComparison.OrdinalIgnoreCase))
            {
                var lastIndexOfColon = arg.IndexOf(':');
                parameterName = arg.Substring(0, lastIndexOfColon + 1);
                path = arg.Substring(lastIndexOfColon + 1);
                // A bare "/set:" sets both outputs to null, which PerseArgs treats as an invalid
                // argument.
                if ("" == path)
                {
                    parameterName = null;
                    path = null;
                }
            }

            // This check runs last and overrides the split above. An argument whose extension is
            // the template extension always becomes the edit-mode switch, with the whole argument
            // as the path.
            if (Path.GetExtension(arg) == "." + AppConfig.TemplateFileNameExtension)
            {
                parameterName = EditModeParameter;
                path = arg;
            }
            return parameterName;
        }

        /// <summary>
        /// Runs on the background task started by App_Startup and always returns true. Most of its
        /// steps catch and record their own exceptions, so a failed font probe, update check or
        /// database step does not stop startup.
        /// </summary>
        private async Task<bool> PrepareStartup()
        {
            _logUtil.I("S");

            _logUtil.I("TategakiText.AvailableFonts.S");
            try
            {
                // Reading AvailableFonts here makes the font work happen while the splash is
                // showing. The value itself is discarded.
                var temp = Tategaki.TategakiText.AvailableFonts;
            }
            catch(Exception ex)
            {
                 _logUtil.I("e.Message: " + ex.Message);
                 _logUtil.I("e.StackTrace: " + ex.StackTrace);
            }
            _logUtil.I("TategakiText.AvailableFonts.E");

            _logUtil.I("Initialize - PrintManager.S");
            PrintManager.GetInstance();
            _logUtil.I("Initialize - PrintManager.E");

            UpdateInfoManager updateInfoManager = UpdateInfoManager.GetInstance();
            if (AppConfig.GetInstance().ConfirmsTemplateUpdateOnLaunch)
            {
                try
                {
                    // UpdatePostcodeCheck runs only if UpdateCheck completed without throwing.
                    // Every exception from either call is swallowed, including types not listed
                    // here.
                    await updateInfoManager.UpdateCheck();
                    await updateInfoManager.UpdatePostcodeCheck();
                }
                catch (UpdateInfoManager.NetworkDisableException )
                {
                }
                catch (UpdateInfoManager.ConnectServerException )
                {
                }
                catch (UpdateInfoManager.FailedDownloadFileException )
                {
                }
                catch (UpdateInfoManager.ParseJsonException)
                {
                }
                catch (UpdateInfoManager.UpdateInfoJsonVersionUnmatchException)
                {
                }
                catch { }
            }

            // 住所録データ（アドレスコンテキスト2）はDB生成時のみ一度データを取得する。
            try
            {
                // Addresses are copied from the old database only when its file exists and the
                // AddressContext2 file does not, which means the copy happens once. In every other
                // case the new database is only initialized.
                if (File.Exists(AddressContext.DATA_SOURCE_PATH) && !File.Exists(AddressContext2.DATA_SOURCE_PATH))
                {
                    using (var oldContext = AddressContext.Create())
                    {
                        oldContext.Database.Initialize(false);
                        using (var newContext = AddressContext2.Create())
                        {
                            newContext.Database.Initialize(false);
                            newContext.AddAddresses(oldContext.Addresses);
                            newContext.SaveChanges();
                        }
                    }
                }
                else
                {
                    using (var newContext = AddressContext2.Create())
                    {
                        newContext.Database.Initialize(false);
                    }
                }

            }
            catch(Exception ex)
            {
                _logUtil.I("e.Message: " + ex.Message);
                _logUtil.I("e.StackTrace: " + ex.StackTrace);
            }
            _logUtil.I("E");

            return true;
        }
        private void App_Exit(object sender, ExitEventArgs e)
        {
            // Releases what SingleInstanceAppChecker.Initialize took, so that a later launch can
            // become the running instance.
            SingleInstanceAppChecker.Release();
        }

        private bool CheckLaunchable()
        {
            _logUtil.I("S");
            // Each of these file names must exist in the directory that holds the executing
            // assembly.
            var files = new[] {
                    "DotNetZip.dll",
                    "E_DGE321.dll",
                    "MivolixPrint.dll",
                    "jpeg.dll",
                    "libtiff.dll",
                    "Microsoft.Expression.Drawing.dll",
                    "Newtonsoft.Json.dll",
                    "PicClr.dll",
                    "PICSDK3W32.dll",
                    "WaterTrans.TypeLoader.dll",
                    "zlib.dll"
            };

            string sDllPath = Assembly.GetExecutingAssembly().Location;
            sDllPath = Path.GetDirectoryName(sDllPath);
            foreach (var file in files)
            {
                // The first missing file returns false, and App_Startup then reports IDS_E05.
                if (!File.Exists(System.IO.Path.Combine(sDllPath, file)))
                {
                    return false;
                }
            }
            _logUtil.I("E");
            return true;
        }

        /// <summary>
        /// 自プロセスと同名の他のプロセスの数を取得します。
        /// </summary>
        /// <returns></returns>
        private int GetPreviousProcess()
        {

            using (Process me = Process.GetCurrentProcess())
            {
                // Matches by process name and excludes the current process by Id, so an instance
                // running alone gets 0.
                return Process.GetProcessesByName(me.ProcessName).Count(delegate (Process process)
                {
                    return (process.Id != me.Id);
                });
            }
        }

        /// <summary>
        /// First-chance exceptions are raised for every thrown exception, including ones that are
        /// caught later. The text is captured immediately, but filtering and writing are queued to
        /// the UI dispatcher with BeginInvoke.
        /// </summary>
        private void CurrentDomain_FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            // Substrings of localized messages for file-in-use, input format, unsupported codec
            // stream, stream busy and closed file exceptions. Any exception text containing one of
            // them is not written.
            List<string> ignoreList = new List<string>()
            {
                "System.IO.IOException: 別のプロセスで使用されているため、プロセスはファイル",
                "System.FormatException: 入力文字列の形式が正しくありません。",
                "System.IO.FileFormatException: このコーデックでは、提供された種類のストリームを処理できません。",
                "System.InvalidOperationException: ストリームは現在、ストリームに対する前の操作で使用中です。",
                "System.ObjectDisposedException: 閉じているファイルにはアクセスできません。"
            };

            string exceptionMessage = e.Exception.ToString();


            Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (string ignore in ignoreList)
                {
                    if (exceptionMessage.Contains(ignore))
                    {
                        return;
                    }

                }
                _logUtil = LogUtil.GetInstance();
                _logUtil.E("【CurrentDomain_FirstChanceException】" + exceptionMessage);
            }));

        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // e.Handled is not set, so WPF's normal handling of the unhandled exception goes
            // ahead, and the write only happens later through the dispatcher queue.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _logUtil = LogUtil.GetInstance();
                _logUtil.E("【App_DispatcherUnhandledException】" + e.Exception.ToString());
            }));
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _logUtil = LogUtil.GetInstance();
                // ExceptionObject is cast directly to Exception before being written.
                Exception exception = (Exception)e.ExceptionObject;
                _logUtil.E("【CurrentDomain_UnhandledException】" + exception.ToString());
            }));
        }
    }
}
