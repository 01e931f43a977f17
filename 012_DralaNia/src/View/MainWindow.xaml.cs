using DralaNia.ViewModel;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace DralaNia.View
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow
    {
        private HwndSource hwndSource;
        const int WM_SYSCOMMAND = 0x112;
        const int ABOUT_MENU = 100;

        [DllImport("user32.dll")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, int bRevert);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern int AppendMenu(
            IntPtr hMenu, int Flagsw, int IDNewItem, string lpNewItem);

        private IntPtr hwndSourceHook(
            IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // handled is left false and zero is returned, so every message, including this one,
            // still goes on to default processing.
            if (msg == WM_SYSCOMMAND && wParam.ToInt32() == ABOUT_MENU)
            {
                new AboutWindow { Owner = this }.ShowDialog();
            }
            return IntPtr.Zero;
        }

        private MainViewModel ViewModel
        {
            get
            {
                return DataContext as MainViewModel;
            }
            set
            {
                DataContext = value;
            }
        }

        /// <summary>
        /// Wires the view model's callbacks to this window and to the preview control. Returns
        /// false when there is no view model or its Initialize call fails.
        /// </summary>
        private async Task<bool> InitializeViewModel()
        {
            if (ViewModel == null)
            {
                return false;
            }
            if (!await ViewModel.Initialize(false))
            {
                return false;
            }

            ViewModel.ViewModeChanged += this.ViewModeChanged;
            ViewModel.IsExportMenuOpened = IsExportMenuOpened;
            ViewModel.IsExportMenuClosed = IsExportMenuClosed;
            ViewModel.OpenExportMenu = OpenExportMenu;
            ViewModel.CloseExportMenu = CloseExportMenu;
            ViewModel.ImageSourceChanged += imagePreview.OnUpdateImageSource;
            ViewModel.PreviewControl = () => { return imagePreview; };

            // The handlers check ViewModel each time because OnClosed sets it to null while
            // preview events may still arrive.
            imagePreview.SizeChanged += (s, pe) =>
            {
                if (ViewModel != null)
                {
                    ViewModel.PreviewCtrl_SizeChanged(s, pe);
                }
            };

            imagePreview.RotationChanged += (s, pe) =>
            {
                if (ViewModel != null)
                {
                    ViewModel.RotateionChanged((Rotation)pe.NewValue);
                }
            };

            imagePreview.RemovePageImageClicked += (s, pe) =>
                {
                    if (ViewModel != null)
                    {
                        ViewModel.RemovePageImage((PreviewControl.IImagePreviewItem)pe.NewValue);
                    }
                };
            return true;
        }

        public MainWindow()
        {
            InitializeComponent();
            // Command-line arguments received while the app is running bring this window forward
            // and import the given folder.
            App.ArgsReceived += this.ArgsReceivedEvent;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            if (hwndSource != null)
            {
                hwndSource.AddHook(new HwndSourceHook(this.hwndSourceHook));
            }

            // This adds an About item to the system menu. Selecting it sends WM_SYSCOMMAND with
            // wParam 100, which hwndSourceHook handles.
            AppendMenu(GetSystemMenu(
                new WindowInteropHelper(this).Handle, 0), 0, ABOUT_MENU, DralaNia.Properties.Resources.Menu_About);

            // The reset runs before RestorationWindowSize. This way, deleting the app data folder
            // happens before the saved sizes are read.
            if (App.Args != null && CommandParser.IsReset(App.Args))
            {
                this.ResetSettings();
            }
            RestorationWindowSize(true);
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (await InitializeViewModel())
            {
                ActivateWindow();
                // The automatic import at startup happens only in the Australia or New Zealand
                // region, and only when the global setting is checked. It runs before any folder
                // given on the command line is imported.
                if (AppGlobalSettings.Instance.IsChecked && IsAustralia)
                {
                    var model = ViewModel;
                    if (model != null)
                    {
                        await model.Import();
                    }
                }
                if (App.Args != null)
                {
                    await ImportCommandLine(App.Args);
                }
            }
            else
            {
                // If the view model is missing or fails to initialize, the application shuts down.
                App.Current.Shutdown();
            }
        }

        /// <summary>
        /// The view model is terminated before the window size is saved. This runs on every closing
        /// attempt.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            var model = ViewModel;
            if (model != null)
            {
                model.Terminate();
            }
            RestorationWindowSize(false);
        }

        protected override void OnClosed(EventArgs e)
        {
            ViewModel = null;
            base.OnClosed(e);
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            AppGlobalSettings.Instance.IsMaximized = this.WindowState == System.Windows.WindowState.Maximized;
        }

        private void ActivateWindow()
        {
            if (this.WindowState == System.Windows.WindowState.Minimized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
            // Setting Topmost on and then off brings the window to the front without leaving it
            // topmost.
            this.Topmost = true;
            this.Topmost = false;
            this.Activate();
        }

        private void RestorationWindowSize(bool isRestore)
        {
            if (isRestore)
            {
                // ウィンドウサイズ
                if (AppGlobalSettings.Instance.IsMaximized)
                {
                    this.WindowState = WindowState.Maximized;
                }
                else
                {
                    // The saved size is restored only when both width and height exceed 100;
                    // otherwise the window keeps its XAML default size.
                    if (AppGlobalSettings.Instance.WindowWidth > ABOUT_MENU && AppGlobalSettings.Instance.WindowHeight > ABOUT_MENU)
                    {
                        var rect = new Rect()
                        {
                            X = AppGlobalSettings.Instance.WindowLeft,
                            Y = AppGlobalSettings.Instance.WindowTop,
                            Width = AppGlobalSettings.Instance.WindowWidth,
                            Height = AppGlobalSettings.Instance.WindowHeight,
                        };
                        Rect rectScreen = new Rect
                        {
                            X = SystemParameters.VirtualScreenLeft,
                            Y = SystemParameters.VirtualScreenTop,
                            Width = SystemParameters.VirtualScreenWidth,
                            Height = SystemParameters.VirtualScreenHeight,
                        };
                        // If the saved rectangle lies wholly outside the virtual screen (for
                        // example, a monitor that has since been removed), it is centred on the
                        // primary screen. Example: a 1920x1080 primary screen and an 800x600
                        // window give left 560, top 240.
                        if (Rect.Intersect(rect, rectScreen) == Rect.Empty)
                        {
                            rect.X = (SystemParameters.PrimaryScreenWidth - rect.Width) / 2;
                            rect.Y = (SystemParameters.PrimaryScreenHeight - rect.Height) / 2;
                        }
                        this.Left = rect.Left;
                        this.Top = rect.Top;
                        this.Width = rect.Width;
                        this.Height = rect.Height;
                    }
                }

                if (AppGlobalSettings.Instance.ImagePreviewWidth != 0)
                {
                    // Column 2 is the image preview column in dataViewArea.
                    this.dataViewArea.ColumnDefinitions.ElementAt(2).Width = new GridLength(AppGlobalSettings.Instance.ImagePreviewWidth, GridUnitType.Pixel);
                }
            }
            else
            {
                // Position and size are saved only in the Normal state. This keeps a maximized or
                // minimized window from overwriting the last normal bounds. The maximized flag is
                // kept separately by Window_StateChanged.
                if (this.WindowState == System.Windows.WindowState.Normal)
                {
                    AppGlobalSettings.Instance.WindowLeft = (int)(Left);
                    AppGlobalSettings.Instance.WindowTop = (int)(Top);
                    AppGlobalSettings.Instance.WindowWidth = (int)(this.ActualWidth);
                    AppGlobalSettings.Instance.WindowHeight = (int)(this.ActualHeight);
                }
                // This is saved in every window state. Restore skips a stored width of 0, so the
                // XAML default of 300 stays in effect.
                AppGlobalSettings.Instance.ImagePreviewWidth = imagePreview.ActualWidth;
            }
        }

        private void ResetSettings()
        {
            try
            {
                if (Directory.Exists(SpecialPath.AppDataFolder))
                {
                    Directory.Delete(SpecialPath.AppDataFolder, true);
                }
            }
            catch (Exception)
            {
                // 今のところ削除の失敗を無視する
            }
        }

        /// <summary>
        /// 引数を受信した時
        /// </summary>
        /// <param name="args"></param>
        private async void ArgsReceivedEvent(String[] args)
        {
            this.ActivateWindow();
            await this.ImportCommandLine(args);
        }

        private async Task ImportCommandLine(String[] args)
        {
            // Nothing is imported unless the receipt licence is available. An empty or missing
            // folder argument also does nothing.
            if (!ScanManager.LicenseManager.Instance.IsReceiptAvailable)
            {
                return;
            }
            string folder = CommandParser.GetFolder(args);
            var type = CommandParser.GetImportType(args);
            if (!String.IsNullOrEmpty(folder))
            {
                var model = ViewModel;
                if (model != null)
                {
                    await model.ImportFolder(folder, type);
                }
            }
            return;
        }

        private void ViewModeChanged(object sender, EventArgs e)
        {
              
            if (ViewModel == null)
            {
                return;
            }

            // 右ペインを動かす
            if (ViewModel.ViewMode == MainViewModel.ViewModeType.MainView)
            {
                // FillBehavior.Stop drops the animated value when the animation ends. The
                // Completed handler then sets the final width as a local value so the pane stays
                // at that size.
                DoubleAnimation da = new DoubleAnimation
                {
                    From = 450,
                    To = 25,
                    Duration = TimeSpan.FromSeconds(0.2),
                    DecelerationRatio = 0.7,
                    FillBehavior = FillBehavior.Stop,
                };
                da.Completed += (s, e2) =>
                {
                    this.enterEditButtonArea.Width = da.To.Value;
                };
                this.enterEditButtonArea.BeginAnimation(WidthProperty, da);
            }
            else
            {
                DoubleAnimation da = new DoubleAnimation
                {
                    From = 25,
                    To = 450,
                    Duration = TimeSpan.FromSeconds(0.2),
                    DecelerationRatio = 0.7,
                    FillBehavior = FillBehavior.Stop,
                };
                da.Completed += (s, e2) =>
                {
                    this.receiptEditView.Width = da.To.Value;
                };
                this.receiptEditView.BeginAnimation(WidthProperty, da);
            }

        }

        public bool IsExportMenuOpened()
        {
            return this.exportMenuPanel.Visibility == Visibility.Visible;
        }

        public bool IsExportMenuClosed()
        {
            return this.exportMenuPanel.Visibility != Visibility.Visible;
        }

        public void OpenExportMenu()
        {
            if (IsExportMenuClosed())
            {
                this.exportMenuPanel.Visibility = Visibility.Visible;

                ThicknessAnimation ta = new ThicknessAnimation();
                ta.Duration = TimeSpan.FromSeconds(0.2);
                ta.DecelerationRatio = 0.7;
                ta.To = new Thickness(0.0, 0.0, 0.0, 0.0);

                // The region chooses which of the two export menus is shown. Only the panel is
                // hidden on close, so the chosen menu stays visible inside it.
                if (App.IsAustraliaRegion || App.IsNewZealandRegion)
                {
                    this.exportMenuView_AU.BeginAnimation(MarginProperty, null);
                    // The margin starts at half the grid height on the top and bottom, so the menu
                    // animates open from the vertical centre. Clearing any running animation first
                    // lets the new starting margin take effect.
                    this.exportMenuView_AU.Margin = new Thickness(0.0, this.parentGrid.ActualHeight / 2, 0.0, this.parentGrid.ActualHeight / 2);
                    this.exportMenuView_AU.Visibility = Visibility.Visible;
                    this.exportMenuView_AU.BeginAnimation(MarginProperty, ta);
                }
                else
                {
                    this.exportMenuView.BeginAnimation(MarginProperty, null);
                    this.exportMenuView.Margin = new Thickness(0.0, this.parentGrid.ActualHeight / 2, 0.0, this.parentGrid.ActualHeight / 2);
                    this.exportMenuView.Visibility = Visibility.Visible;
                    this.exportMenuView.BeginAnimation(MarginProperty, ta);
                }
            }
        }

        public void CloseExportMenu()
        {
            if (IsExportMenuOpened())
            {
                // Hidden, rather than Collapsed, keeps the panel's layout space.
                this.exportMenuPanel.Visibility = Visibility.Hidden;
            }
        }

        public bool IsAustralia => App.IsAustraliaRegion || App.IsNewZealandRegion;
    }

}
