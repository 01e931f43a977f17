/*
 * Hosts the app's page navigation and handles its window-level commands: system buttons, page
 * changes, settings, help, opening files and the about box. At construction, the launch mode in
 * the shared AppConfig singleton picks the first page and the Loaded handler. Silent mode shows no
 * page: it prints directly and closes the window. Other modes listen for arguments sent by later
 * launches and switch to the editing page for a supported file. Before leaving the editor,
 * handlers ask ProjectManager whether unsaved work may be discarded, and the window clears the
 * back stack before jumps that Back must not undo.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using System.IO;
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.Port;
using EPPlus.Properties;
using EPPlus.Util;
using Microsoft.Win32;
using SystemCommands = EPPlus.Port.SystemCommands;

namespace EPPlus.Views
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : NavigationWindow
    {
        private GoogleAnalyticsManager _googleAnalyticsManager = GoogleAnalyticsManager.GetInstance();

        /// <summary>
        /// Exposes the shared configuration singleton, so instance code and AppConfig.GetInstance()
        /// work on the same object.
        /// </summary>
        public AppConfig AppConfig { get; } = AppConfig.GetInstance();

        /// <summary>
        /// InitializeComponent must run before Initialize, because Initialize navigates and adds
        /// command bindings to the loaded window; the "S" and "E" log calls mark the start and end
        /// of construction.
        /// </summary>
        public MainWindow()
        {
            _logUtil.I("S");

            InitializeComponent();

            Initialize();

            _logUtil.I("E");
        }

        private void Initialize()
        {

            AppConfig appConfig = AppConfig.GetInstance();
            // An edit-mode launch whose file has an unsupported paper size falls back to normal
            // mode, so the window opens on the home page instead of the editor.
            if (appConfig.AppLaunchMode == AppConfig.LaunchMode.EditMode && 
               !ProjectManager.IsSupportedPaperSize(appConfig.EtdxPath))
            {
                // サイズが対応していないので、ホーム
                appConfig.AppLaunchMode = AppConfig.LaunchMode.NormalMode;
            }

            // Silent mode navigates nowhere, because MainWindow_SilentLoaded builds its own
            // editing page only to print and then closes the window; the other two modes share the
            // interactive Loaded handler.
            switch (appConfig.AppLaunchMode)
            {
                case AppConfig.LaunchMode.NormalMode:
                    Navigate(new PurposeMenuPage());
                    Loaded += MainWindow_Loaded;
                    break;
                case AppConfig.LaunchMode.EditMode:
                    Navigate(new EditContentPage());
                    Loaded += MainWindow_Loaded;
                    break;
                case AppConfig.LaunchMode.SilentMode:
                    Loaded += MainWindow_SilentLoaded;
                    break;
            }

            // Closing is hooked in every mode, so the current page can veto the close and the
            // cache directory is deleted on exit.
            Closing += MainWindow_Closing;

            // Only interactive launches start the server that receives arguments forwarded by
            // another launch.
            if (appConfig.AppLaunchMode != AppConfig.LaunchMode.SilentMode)
            {
                CommandLineArgsNotifier.CreateServer();
                CommandLineArgsNotifier.ArgsReceived += (object _, CommandLineEventArgs args) =>
                {
                    // The received-arguments event is marshalled to the UI thread with
                    // BeginInvoke, because the handler activates the window and navigates.
                    this.Dispatcher.BeginInvoke(
                        (Action)delegate
                        {
                            Activate();

                            if (args.Params != null)
                            {
                                // The first forwarded argument is taken as the file path and
                                // stored before the paper-size check, which reads it back through
                                // appConfig.
                                AppConfig.GetInstance().EtdxPath = args.Params[0];
                                var page = Content as PageBase;
                                if (ProjectManager.IsSupportedPaperSize(appConfig.EtdxPath)) 
                                {
                                    // If the editor is showing and the user declines to discard
                                    // unsaved work, the forwarded file is not opened, though its
                                    // path stays stored.
                                    if (page?.GetType() == typeof(EditContentPage) &&
                                        !ProjectManager.GetInstance().CheckUnsavedData())
                                    {
                                        return;
                                    }

                                    appConfig.AppLaunchMode = AppConfig.LaunchMode.EditMode;
                                    // The archive restriction is set when any argument equals
                                    // "/ua" after culture-invariant lowercasing; e.g. arguments
                                    // {path, "/UA"} give true and {path} gives false.
                                    appConfig.IsUnableArchiveMode = (args.Params.FirstOrDefault(o=>o.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("/ua")) != null);

                                    // History is cleared before entering the editor, so Back
                                    // cannot return to pages from before the forwarded file.
                                    RemoveBackStack();
                                    ForceNavigation_EditContentPage();
                                }
                            }
                        });
                };
            }

            // Binding the built-in refresh, back, forward and home commands to a no-op handler
            // marks them handled, so the navigation window's own shortcuts cannot move through the
            // journal behind the app's navigation commands.
            CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, DoNothing));
            CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseBack, DoNothing));
            CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseForward, DoNothing));
            CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseHome, DoNothing));

            // メインウィンドウのバックグラウンドスレッドで ディスプレイの設定が変わったことを通知する
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

        }

        /// <summary>
        /// 何もしない
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoNothing(object sender, ExecutedRoutedEventArgs e)
        {

        }

        /// <summary>
        /// Runs once the window handle exists: interactive launches restore the stored placement,
        /// while silent launches start minimized so the direct print shows no window.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            if (AppConfig.GetInstance().AppLaunchMode != AppConfig.LaunchMode.SilentMode)
            {
                WindowPlacement.Restore(this);
            }
            else
            {
                WindowState = WindowState.Minimized;
            }
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");

            // The project store is sized with the editor's page limit before any page loads
            // template data.
            ProjectManager.GetInstance().Initialize(EditContentPage.MAX_EDITCONTENTPAGE);

            // Usage-survey consent is settled on the first launch only: a registry value already
            // present decides it (1 enables, any other value disables), otherwise the user is
            // asked; recording the launch afterwards keeps this from repeating.
            if (AppConfig.IsFirstLaunch())
            {
                var isEnabledCXGAValue = GoogleAnalytics.GetCXGARegistryValue();
                if (isEnabledCXGAValue == null)
                {
                    ShowUseSurveyConfimationDialog();
                }
                else
                {
                    AppConfig.IsUseSurveyValid = (isEnabledCXGAValue == 1);
                }

                AppConfig.SetFirstLaunch();
            }

            _logUtil.I("E");
        }

        private void MainWindow_SilentLoaded(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");

            AppConfig appConfig = AppConfig.GetInstance();
            ProjectManager projectManager = ProjectManager.GetInstance();

            // Hides the taskbar entry so the silent print run leaves no visible trace of the
            // window.
            ShowInTaskbar = false;

            projectManager.Initialize(EditContentPage.MAX_EDITCONTENTPAGE);
            // Print settings are loaded only if the template loaded, because && stops at the first
            // false; a fresh, never-shown editing page does the printing only when both succeed.
            if (projectManager.LoadSelectedTemplateData(appConfig.EtdxPath, "") &&
                PrintManager.GetInstance().LoadSettingsData(appConfig.SettingsDataPath))
            {
                var editPage = new EditContentPage();
                editPage.StartDirectPrint();
            }

            // The window is closed whether or not printing happened.
            SystemCommands.CloseWindow(this);
            _logUtil.I("E");
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var page = Content as PageBase;
            // A page returning false from Closing cancels the close before placement is stored or
            // the cache is deleted.
            if (page != null && !page.Closing())
            {
                e.Cancel = true;
                return;
            }

            if (AppConfig.GetInstance().AppLaunchMode != AppConfig.LaunchMode.SilentMode)
            {
                WindowPlacement.Store(this);
            }

            // The cache directory is deleted only once the close can no longer be cancelled here.
            ProjectManager.GetInstance().DeleteCacheDir();
        }

        // ディスプレイの設定が変わったとき呼ばれる
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            int width, height;
            // スクリーンのサイズを取得(Windows DPI)
            ScreenUtil.GetScreenSize(this, out width, out height);

            // スクリーンのDpi値を取得
            int dpiX, dpiY;
            ScreenUtil.GetScreenDpi(this, out dpiX, out dpiY);

            // Converts the screen size to 96-dpi units; e.g. a 3840-pixel width at 192 dpi gives
            // 3840 × 96 / 192 = 1920, so a window 2000 wide no longer fits.
            width = (int)(width * (96.0 / dpiX));
            height = (int)(height * (96.0 / dpiX));

            // Window Size を縮小する
            if (width < Width)
            {
                // A window wider than the screen is shrunk to its minimum width rather than to the
                // screen width.
                Width = MinWidth;
            }
            if (height < Height)
            {
                Height = MinHeight;
            }

            //Left値を 0 に設定する
            if (width < MinWidth)
            {
                // When even the minimum width exceeds the screen, the window is moved to the left
                // edge.
                Left = 0;
            }

            //Top値を 0 に設定する
            if (height < MinHeight)
            {
                // Likewise, a screen shorter than the minimum height moves the window to the top
                // edge.
                Top = 0;
            }

            // 画面サイズ確認
            if (!ScreenUtil.CheckScreenSize(this))
            {
                // 最小化を解除する
                if (WindowState == WindowState.Minimized)
                {
                    // If the screen is still too small, a minimized window is restored before the
                    // alert is shown, and a maximized one is returned to normal after the alert
                    // closes.
                    WindowState = WindowState.Normal;
                }
                //画面サイズエラーのダイアログ表示
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A15);

                //最大化を解除する
                if (WindowState == WindowState.Maximized)
                {
                    WindowState = WindowState.Normal;
                }
            }
        }

        /// <summary>
        /// アクセス解析利用許諾確認ダイアログ表示
        /// </summary>
        private void ShowUseSurveyConfimationDialog()
        {
            var dialog = new UseSurveyConfirmationDialog();
            dialog.ShowDialog();

            // Consent is true only when the dialog closes with DialogResult true; closing it any
            // other way counts as declined.
            AppConfig.IsUseSurveyValid = (dialog.DialogResult == true);
        }

        #region ############################ Command ############################

        #region ========================== System ==========================

        /// <summary>
        /// Systemのコマンドを実行してよいかどうか
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SystemCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Every system command bound to this handler is always enabled.
            e.CanExecute = true;
        }

        /// <summary>
        /// ウィンドウを最小化する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SystemCommand_MinimizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        /// <summary>
        /// ウィンドウを復元する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SystemCommand_RestoreWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }

        /// <summary>
        /// ウィンドウを最大化する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SystemCommand_MaximizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        /// <summary>
        /// ウィンドウを閉じる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SystemCommand_CloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        #endregion ========================== System ==========================

        #region ========================== Navigation ==========================

        /// <summary>
        /// Home画面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NavigationCommand_PurposeMenuPage(object sender, ExecutedRoutedEventArgs e)
        {
            // EditContentPageからHomeへ戻る場合は未保存状態をチェック
            if ((Content as EditContentPage != null) &&
                (ProjectManager.GetInstance().CheckUnsavedData() == false))
            {
                // Leaving the editor is abandoned when the user keeps unsaved work; other pages go
                // home without a check.
                return;
            }
            // Going home clears history and selected images, and resets the archive restriction so
            // a later entry into the editor starts unrestricted unless it is set again.
            RemoveBackStack();
            SelectedImageItems.GetInstance().Clear();
            //ループ完了（他で明示的に指定しなければ、HomeからEditContentPageへはExeFS経由で遷移できない）
            AppConfig.GetInstance().IsUnableArchiveMode = false;
            Navigate((new PurposeMenuPage()));
        }

        /// <summary>
        /// レイアウト選択画面へ遷移
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NavigationCommand_SelectLayoutPage(object sender, ExecutedRoutedEventArgs e)
        {
            var page = new SelectLayoutPage();
            // A string parameter filters the layouts by paper size; any other parameter leaves the
            // page unfiltered.
            if (e.Parameter is string)
            {
                // PaperSize Filter
                page.Filter(e.Parameter as string);
            }
            Navigate((page));
        }

        /// <summary>
        /// 編集画面へ・編集が終わり印刷領域調整画面からの遷移に対応する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NavigationCommand_EditContentPage(object sender, ExecutedRoutedEventArgs e)
        {
            Navigate(new EditContentPage());
        }

        /// <summary>
        /// EditContentPageへの遷移、遷移前チェック一切なし。
        /// Windows_Loadedから起動状態等により遷移させる場合を想定。
        /// </summary>
        internal void ForceNavigation_EditContentPage()
        {
            // The argument handler has already done its own unsaved-data check before calling
            // this, so nothing is checked here.
            Navigate(new EditContentPage());
        }
        /// <summary>
        /// Homeから遷移
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void NavigationCommand_HomeToEditContentPage(object sender, ExecutedRoutedEventArgs e)
        {
            // Yields to the dispatcher for 100 ms before showing the wait cursor; the cursor is
            // reset on both the failure and the success path.
            await TaskUtil.Delay(100);
            Mouse.OverrideCursor = Cursors.Wait;

            var projectManager = ProjectManager.GetInstance();
            projectManager.Initialize(EditContentPage.MAX_EDITCONTENTPAGE);
            // The template is loaded with the command parameter as its path; on failure the window
            // stays where it is.
            if (!(projectManager.LoadSelectedTemplateForAutoPhotoLayout(e.Parameter as string, "")))
            {
                Mouse.OverrideCursor = null;
                return;
            }

            Mouse.OverrideCursor = null;
            // A null target raises the command on the element with keyboard focus, and the null
            // parameter opens the layout page unfiltered.
            NavigationSelectLayoutPageCommand.Execute(null, null);
        }

        /// <summary>
        /// 戻る
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NavigationCommand_Back(object sender, ExecutedRoutedEventArgs e)
        {
            // 「編集ページ」に遷移している場合だけ、未保存状態のチェックを行う
            if ((NavigationService.Content as EditContentPage != null) &&
                (ProjectManager.GetInstance().CheckUnsavedData() == false))
            {
                return;
            }
            //明示的に戻った場合、後続はArchiveモード可とする
            AppConfig.GetInstance().IsUnableArchiveMode = false;
            // What Back does depends on how the template was loaded. From the layout page it
            // returns one journal step. After opening a saved file it clears history and goes
            // home. Any other mode navigates nowhere.
            var type = ProjectManager.GetInstance().LoadMode;
            switch (type)
            {
                case ProjectManager.LoadTemplateMode.FromSelectLayoutPage:
                    // BackStack lists the most recent entry first, so this is the page GoBack will
                    // show; selected images are cleared only when that page is the home menu.
                    if (BackStack.Cast<JournalEntry>().First().Name == "PurposeMenuPage")
                    {
                        SelectedImageItems.GetInstance().Clear();
                    }

                    GoBack();
                    break;
                case ProjectManager.LoadTemplateMode.FromEdit_OpenEtd:
                case ProjectManager.LoadTemplateMode.OpenEfds:
                    RemoveBackStack();
                    SelectedImageItems.GetInstance().Clear();
                    Navigate(new PurposeMenuPage());
                    break;
            }

            // A full garbage collection runs after every Back, including when no navigation
            // happened.
            GC.Collect();
        }

        private void NavigationCommand_Home(object sender, ExecutedRoutedEventArgs e)
        {
            // This Home command clears history and opens the file-selection page with no
            // unsaved-data check.
            RemoveBackStack();
            Navigate(new SelectFilePage());
            GC.Collect();
        }

        private void RemoveBackStack()
        {
            // The entries are counted first and removed afterwards, so the collection being
            // enumerated does not change; each RemoveBackEntry drops the most recent entry.
            int count = 0;
            foreach (object i in BackStack)
            {
                count++;
            }

            for (; count > 0; count--)
            {
                RemoveBackEntry();
            }
        }

        #endregion ========================== Navigation ==========================

        #region ========================== Execute ==========================

        /// <summary>
        /// EPPlusToolの起動
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteCommand_SnapPrint(object sender, ExecutedRoutedEventArgs e)
        {
            _logUtil.I("S");

            // Starts the executable named by AppConfig.EPToolFileName from this assembly's folder
            // with the "/c" option; a null process or any exception is only logged.
            try
            {
                // オプションを指定して起動する
                var process = System.Diagnostics.Process.Start(
                    Path.Combine(
                        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                        AppConfig.EPToolFileName),
                    "/c");

                if (process == null)
                {
                    _logUtil.I("Could not launch EPPlusTool.exe.");
                }
            }
            catch (Exception exception)
            {
                _logUtil.I(exception.ToString());
            }

            _logUtil.I("E");
        }

        private void ToolBarCommand_Settings(object sender, ExecutedRoutedEventArgs e)
        {
            var dialog = new SettingDialog { Owner = this };
            // Only an accepted dialog changes anything, and only while the editor is showing.
            if (dialog.ShowDialog() == true)
            {
                if (Content is EditContentPage editContent)
                {
                    // A5 270掛け問題対応
                    if (ProjectManager.GetInstance().TemplateDataManager.CurrentPaperSizeID == "A5")
                    {
                        // For A5 templates the print clip is recomputed and its sides are swapped
                        // when the editor's current clip is landscape; e.g. a print clip 400 wide
                        // by 600 high becomes 600 by 400. The clip-edge geometry is then rebuilt
                        // from the same rectangle.
                        var printManager = PrintManager.GetInstance();
                        printManager.UpdateCanvasSize();
                        var con = printManager.ClipRect;
                        if (editContent.EditViewControl.CanvasRectInfo.ClipRect.Width > editContent.EditViewControl.CanvasRectInfo.ClipRect.Height)
                        {
                            con.Width = printManager.ClipRect.Height;
                            con.Height = printManager.ClipRect.Width;
                        }
                        editContent.EditViewControl.CanvasRectInfo.ClipRect = con;
                        System.Windows.Media.RectangleGeometry clipEdge = new System.Windows.Media.RectangleGeometry();
                        clipEdge.Rect = con;
                        System.Windows.Media.GeometryGroup c = new System.Windows.Media.GeometryGroup();
                        c.Children.Add(clipEdge);
                        editContent.EditViewControl.CanvasRectInfo.ClipEdge = c;
                    }

                    // The date overlay shows only when the setting is on and the current page
                    // supports image dates.
                    editContent.EditViewControl.ShowDateTimeView = 
                        (AppConfig.IsShowPhotoFrameDateTime && editContent.IsImageDateTimeSupported);
                }
            }
        }

        /// <summary>
        /// ヘルプ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToolBarCommand_Help(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens the help address from AppConfig through Process.Start.
            System.Diagnostics.Process.Start(AppConfig.GetMivolixHelpUri());
        }
        #endregion ========================== Execute ==========================

        #region ========================== Menu ==========================

        /// <summary>
        /// ファイルを開く
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void FileMenuCommand_Open(object sender, ExecutedRoutedEventArgs e)
        {
            _logUtil.I("FileMenuCommand_Open = S");
            // EditContentPageから遷移する場合は未保存状態をチェック
            if ((NavigationService.Content as EditContentPage != null) &&
                (ProjectManager.GetInstance().CheckUnsavedData() == false))
            {
                // Leaving the editor is abandoned when the user keeps unsaved work.
                return;
            }

            string path = AppConfig.GetDefaultSaveDir();

            var dialog = new OpenFileDialog();
            dialog.Title = Properties.Resources.IDS_OPENFILE_DLG_TITLE;
            // Builds the filter's last pair from the template extension; e.g. extension ext gives
            // "(*.ext)|*.ext", appended to the localized filter prefix.
            string etdExtension = "(*." + AppConfig.TemplateFileNameExtension + ")|*." + AppConfig.TemplateFileNameExtension;
            dialog.Filter = Properties.Resources.IDS_OPENFILE_DLG_FILTER + etdExtension;
            dialog.InitialDirectory = path;

            if (dialog.ShowDialog() == true)
            {
                // Once a file is chosen, the archive restriction is cleared and the file's folder
                // becomes the next default directory.
                AppConfig.GetInstance().IsUnableArchiveMode = false;
                AppConfig.SetDefaultSaveDir(Path.GetDirectoryName(dialog.FileName));
                // カーソルを変更する
                Mouse.OverrideCursor = Cursors.Wait;
                // プリンタードライバーが有効かどうか確認する。
                if (!PrintManager.GetInstance().IsPrintDriverEnabled(null))
                {
                    // Without an enabled printer driver the file is not opened; each early return
                    // resets the wait cursor first.
                    MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A12);
                    Mouse.OverrideCursor = null;
                    _logUtil.I(Properties.Resources.IDS_A12 + "【retrun】");
                    return;
                }

                // ダイアログを閉じる描写が終わるまで待つ。
                await TaskUtil.Delay(100);

                // サイズが対応していない場合は戻る。
                if (!(ProjectManager.IsSupportedPaperSize(dialog.FileName)))
                {
                    Mouse.OverrideCursor = null;
                    return;
                }

                // ここでPreLoad
                var preLoadSucceeded = ProjectManager.GetInstance().PreLoadSavedTemplateData(dialog.FileName);

                // カーソルを戻す。
                Mouse.OverrideCursor = null;

                // Only a successful preload opens the layout page, marked as opened from a file;
                // otherwise the window stays on its current page.
                if (preLoadSucceeded)
                {
                    var page = new SelectLayoutPage();
                    page.IsFileOpened = true;
                    Navigate(page);
                }
            }

            _logUtil.I("FileMenuCommand_Open = E");
        }

        /// <summary>
        /// バージョン情報
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void FileMenuCommand_About(object sender, ExecutedRoutedEventArgs e)
        {
            _logUtil.I("S");
            // Owned by this window and shown modally, so the handler waits until the about box
            // closes.
            var aboutDialog = new AboutDialog { Owner = this };
            aboutDialog.ShowDialog();
            _logUtil.I("E");
        }

        private void NavigationPurposeMenuPageCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The home command is disabled while the home page is already showing.
            e.CanExecute = !(Content is PurposeMenuPage);
        }

        #endregion ========================== Menu ==========================

        /// <summary>
        /// Homeに戻るコマンド
        /// </summary>
        public static RoutedCommand NavigationPurposeMenuPageCommand = new RoutedCommand();

        /// <summary>
        /// レイアウト選択へのコマンド
        /// </summary>
        public static RoutedCommand NavigationSelectLayoutPageCommand = new RoutedCommand();

        /// <summary>
        /// 編集重ねのコマンド
        /// </summary>
        public static RoutedCommand NavigationEditContentPageCommand = new RoutedCommand();

        /// <summary>
        /// HomeからEditContentPageへ
        /// </summary>
        public static RoutedCommand NavigationHomeToEditContentPageCommand = new RoutedCommand();

        /// <summary>
        /// 戻るボタンコマンド
        /// </summary>
        public static RoutedCommand NavigationBackCommand = new RoutedCommand();

        /// <summary>
        /// Homeボタンコマンド
        /// </summary>
        public static RoutedCommand NavigationHomeCommand = new RoutedCommand();

        /// <summary>
        /// スナッププリント
        /// </summary>
        public static RoutedCommand ExecuteSnapPrintCommand = new RoutedCommand();

        /// <summary>
        /// 設定ボタンコマンド
        /// </summary>
        public static RoutedCommand SettingsCommand = new RoutedCommand();

        /// <summary>
        /// ヘルプボタンコマンド
        /// </summary>
        public static RoutedCommand HelpCommand = new RoutedCommand();

        /// <summary>
        /// ファイルを開くコマンド
        /// </summary>
        public static RoutedCommand OpenCommand = new RoutedCommand();

        /// <summary>
        /// バージョン情報コマンド
        /// </summary>
        public static RoutedCommand AboutCommand = new RoutedCommand();

        /// <summary>
        /// Static initializers run before any instance is built, so this logger is ready for the
        /// constructor's first call even though it is declared last.
        /// </summary>
        private static LogUtil _logUtil = LogUtil.GetInstance();

        #endregion ########################## Command ##########################

    }
}
