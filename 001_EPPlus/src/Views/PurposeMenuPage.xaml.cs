/*
 * Builds the purpose menu page and reacts to printer changes. On first load it may show the
 * information dialog, offer a template download, offer an app update and delete temp files, in
 * that order, and only then builds the menu list. Each menu entry is enabled when the current
 * printer supports at least one of its paper sizes. That check runs again whenever a printer
 * change is accepted in the combo box. MenuData raises change notifications for IsEnabled and
 * ToolTip, so the bound tiles refresh when that check changes them.
 */
using EPPlus.Data;
using EPPlus.Properties;
using EPPlus.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Cursors = System.Windows.Input.Cursors;
using EPPlus.Port;
using EPPlus.UI;
using ToolTip = System.Windows.Controls.ToolTip;
using EPPlus.Dialog;

namespace EPPlus.Views
{
    /// <summary>
    /// PurposeMenuPage.xaml の相互作用ロジック
    /// </summary>
    public partial class PurposeMenuPage : PageBase, INotifyPropertyChanged
    {
        #region Members

        //プロパティ名を変更しても追従できるように、毎回インスタンスを生成しない
        private static readonly PropertyChangedEventArgs MenuDatasChangedEventArgs = new PropertyChangedEventArgs(nameof(MenuDatas));

        /// <summary>
        /// Backing field for MenuDatas. It stays null until Page_FirstLoaded assigns the list built
        /// by CreateMenuDatas.
        /// </summary>
        private ObservableCollection<MenuData> _menuDatas;

        //印刷マネージャー
        public PrintManager PrintManager { get; } = PrintManager.GetInstance();

        //ログ
        private LogUtil _logUtil = LogUtil.GetInstance();

        // プロパティ変更通知イベント
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Constructors

        public PurposeMenuPage()
        {
            InitializeComponent();
            // The page is its own binding source, so XAML can bind to MenuDatas, PrintManager and
            // GallaryButtonVisibility.
            this.DataContext = this;
            // Must follow InitializeComponent, because PrinterComboBox exists only once the XAML
            // has loaded.
            InitializePrinterComboBox();
        }

        #region Methods
        /// <summary>
        /// メニュー項目表示
        /// </summary>
        private void UpdateMenuVisibility()
        {
            // Walks the current menu list and sets each entry's enabled state and tooltip from the
            // printer's paper-size support.
            foreach (MenuData data in this.MenuDatas)
            {
                // The photo and free-layout entries are built without paper sizes, so they are
                // skipped here and keep IsEnabled at its default of true.
                if (data.PaperSizeIds == null || !data.PaperSizeIds.Any()) continue;
                // One supported size is enough. For example, an entry with sizes {A, B} on a
                // printer that supports only B is enabled and its tooltip is cleared.
                if (data.PaperSizeIds.Any(size => PrintManager.IsSupportedPaperSize(size, 0)))
                {
                    data.IsEnabled = true;
                    data.ToolTip = null;
                }
                else
                {
                    data.IsEnabled = false;
                    // A new ToolTip instance is created each time, so the setter always sees a new
                    // reference and raises PropertyChanged.
                    data.ToolTip = new ToolTip { Content = Properties.Resources.IDS_CANNOT_PRINT };
                }
            }
        }

        /// <summary>
        /// プリンターのコンボボックス初期化
        /// </summary>
        private void InitializePrinterComboBox()
        {
            // Fills the combo box from the printer list held by PrintManager and selects the
            // stored printer type.
            this.PrinterComboBox.ItemsSource = PrintManager.PrinterTypes;
            this.PrinterComboBox.SelectedValue = PrintManager.PrinterTypeValue;
        }

        /// <summary>
        /// Orders the menu as photo, then each root category that has templates, then free layout
        /// inserted at index 2. For example, photo, catA, catB becomes photo, catA, free, catB. If
        /// no category has templates, the list holds one item and Insert(2) throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static ObservableCollection<MenuData> CreateMenuDatas()
        {
            var categoryManager = TemplateCategoryManager.GetInstance();
            var categories = categoryManager.GetRootCategories();

            var result = new ObservableCollection<MenuData>();

            // 写真
            result.Add(new MenuData
            {
                Text = Properties.Resources.IDS_PHOTO,
                Command = MainWindow.NavigationHomeToEditContentPageCommand,
                CommandParameter = TemplateCategoryManager.GetPhotoPrintTemplatePath(),
                Thumbnail = new BitmapImage(new Uri("pack://application:,,,/Resources/img_photo.png")),
            });

            foreach (var category in categories)
            {
                var categoryContents = new List<TemplateContentInfo>();
                // A category with subcategories pools the templates of all its subcategories;
                // otherwise its own templates are used.
                if (category.HasSubCategories)
                {
                    var subCategories = categoryManager.GetSubCategories(category.CategoryId);
                    foreach (var subCategory in subCategories)
                    {
                        categoryContents.AddRange(categoryManager
                            .TemplateCategories
                            .GetTemplatesContentInfo(subCategory.CategoryId));
                    }
                }
                else
                {
                    categoryContents.AddRange(categoryManager
                        .TemplateCategories
                        .GetTemplatesContentInfo(category.CategoryId));
                }

                // Categories that end up with no templates are left out of the menu.
                if (categoryContents != null && categoryContents.Any())
                {
                    // Flattens every template's paper sizes and removes duplicates. The query is
                    // deferred, so UpdateMenuVisibility re-enumerates the captured list each time
                    // it runs.
                    var paperSizeIds = categoryContents
                        .SelectMany(info => info.paperSizeIds)
                        .Distinct();
                    result.Add(new MenuData(category, paperSizeIds));
                }
            }

            // 自由レイアウト
            result.Insert(2, new MenuData
            {
                Text = Properties.Resources.IDS_FREE_LAYOUT,
                Command = MainWindow.NavigationHomeToEditContentPageCommand,
                CommandParameter = TemplateCategoryManager.GetPhotoPrintEmptyTemplatePath(),
                Thumbnail = new BitmapImage(new Uri("pack://application:,,,/Resources/img_free.png")),
            });

            return result;
        }
        #endregion

        #endregion
        public ObservableCollection<MenuData> MenuDatas
        {
            get { return _menuDatas; }
            set
            {
                // PropertyChanged is raised only when a different list reference is assigned,
                // using the shared cached args.
                if (_menuDatas != value)
                {
                    _menuDatas = value;
                    PropertyChanged?.Invoke(this, MenuDatasChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Runs the startup dialog sequence, then builds the menu. It is async void, so the caller
        /// does not wait for it.
        /// </summary>
        protected async override void Page_FirstLoaded(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");
            base.Page_FirstLoaded(sender, e);

            // ビューが出るまで時間遅延
            await TaskUtil.Delay(1);

            // お知らせダイアログ
            if (IsConnect() && AppRegistry.IsInformationFirstLaunch() &&
                RegionInfo.CurrentRegion.TwoLetterISORegionName == "JP")
            {
                // Owner makes the dialog modal over the main window.
                var informationDialog = new InformationDialog {Owner = GetOwnerWindow()};
                informationDialog.ShowDialog();

                //お知らせダイアログを開くのはアプリケーション1回起動につき1回
                AppRegistry.UpdateInformationVersion();
            }

            // The template confirmation appears when either download flag is set and the config
            // enables confirm-on-launch.
            var updateInfoManager = UpdateInfoManager.GetInstance();
            // テンプレート更新
            if ((updateInfoManager.NeedsDownload && AppConfig.GetInstance().ConfirmsTemplateUpdateOnLaunch) ||
                (updateInfoManager.IsNeedsDownload && AppConfig.GetInstance().ConfirmsTemplateUpdateOnLaunch))
            {
                // 確認ダイアログ表示
                var confirmDownloadDialog = new TemplateDLConfirmationDialog
                {
                    Owner = GetOwnerWindow(),
                    Message1 = String.Format(Properties.Resources.IDS_CONFIRM_DOWNLOAD_LATEST_TEMPLATES, updateInfoManager.GetUpdateCategoriesTotalSize()),
                    Message2 = updateInfoManager.GetUpdateCategoriesMessage()
                };
                confirmDownloadDialog.ShowDialog();
                // DialogResult is true only on confirmation; false or null skips the download.
                if (confirmDownloadDialog.DialogResult == true)
                {
                    // The progress dialog runs ExecDownloadAsync and shows its progress.
                    new CommonProgressDialog(ExecDownloadAsync)
                    {
                        Owner = GetOwnerWindow(),
                        Message = Properties.Resources.IDS_TEMPLATES_LIST_UPDATING
                    }.ShowDialog();
                }
            }

            // These flags are reset whether or not the user accepted the download.
            updateInfoManager.InitNeedDownloadCategoriesFlag();
            updateInfoManager.InitNeedDownloadPostcodeFlag();
            //アプリケーションのバージョンが正しいものかどうか
            if ((updateInfoManager.IsServerUpdateInfoJsonVersionUnsupported
                 && updateInfoManager.IsAppUpdateUrlCached)
                ||
                (updateInfoManager.IsServerUpdatePostcodeJsonVersionUnsupported
                 && updateInfoManager.IsAppUpdateUrlCached))
            {
                // Shown when either the update-info or postcode JSON version is unsupported and an
                // update URL is cached.
                var confirmUpdateDialog = new ApplicationDLConfirmationDialog
                {
                    Owner = GetOwnerWindow(),
                    Message1 = Properties.Resources.IDS_CONFIRM_UPDATE_APPLICATION
                };
                confirmUpdateDialog.ShowDialog();
                if (confirmUpdateDialog.DialogResult == true)
                {
                    string updateUri = null;
                    if (updateInfoManager.IsAppUpdateUrlCached)
                    {
                        updateUri = updateInfoManager.AppUpdateUri.AbsoluteUri;
                    }
                    if (updateInfoManager.IsAppUpdateUrlCached)
                    {
                        updateUri = updateInfoManager.AppUpdateUri.AbsoluteUri;
                    }
                    // Opens the cached update URL through the shell's default handler.
                    Process.Start(updateUri);
                }
            }

            updateInfoManager.InitNeedUpdateAppFlag();

            //ダウンロードしたファイルを削除します
            updateInfoManager.InitNeedUpdateAppFlag();
            updateInfoManager.DeleteTempFile();

            updateInfoManager.DeleteTempFile();

            // The menu is built after the dialogs above have closed, so it reads the category
            // manager after any download.
            this.MenuDatas = CreateMenuDatas();
            // Must run after the assignment, because it iterates MenuDatas.
            UpdateMenuVisibility();
            _logUtil.I("E");
        }

        /// <summary>
        /// Sends a synchronous HEAD request for the information URL plus the app version. It
        /// returns false on any exception, for example a network failure or an error status raised
        /// as WebException.
        /// </summary>
        private bool IsConnect()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(InformationDialog.INFORMSTION_URL + GetAppVersion());
                request.Method = "HEAD";
                // Disposes the response; reaching this line means the server answered
                // successfully.
                using (request.GetResponse()) return true;
            }
            catch
            {
                return false;
            }
        }
        
        private static string GetAppVersion()
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return $"{versionInfo.FileMajorPart}.{versionInfo.FileMinorPart}";
        }

        /// <summary>
        /// Downloads content, then postcodes, then refreshes both JSON files. Both kinds of
        /// cancellation return false with only a log entry. Any other error also shows an alert
        /// before returning false.
        /// </summary>
        private async Task<bool> ExecDownloadAsync(EPPlus.Port.IProgress<CommonProgressDialog.ProgressInfo> progress, CancellationToken cancellationToken)
        {
            var updateInfoManager = UpdateInfoManager.GetInstance();

            try
            {
                // A token cancelled before the start skips both downloads.
                cancellationToken.ThrowIfCancellationRequested();

                await updateInfoManager.DownloadUpdateContentAsync(progress, cancellationToken);

                await updateInfoManager.DownloadUpdatePostcodeAsync(progress, cancellationToken);

                updateInfoManager.RefreshUpdateInfoJson();
                updateInfoManager.RefreshUpdatePostcodeJson();
            }
            catch (OperationCanceledException e)
            {
                _logUtil.I(e.ToString());

                return false;
            }
            catch (UpdateInfoManager.DownloadCancelException e)
            {
                _logUtil.I(e.ToString());

                return false;
            }
            catch (Exception e)
            {
                _logUtil.I(e.ToString());

                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A25);

                return false;
            }
            finally
            {
                // ダウンロード完了後約3秒後に更新要求フラグをOFFにする
                await TaskUtil.Run(async () =>
                {
                    await TaskUtil.Delay(3000);
                    updateInfoManager.InitNeedDownloadCategoriesFlag();
                });
            }

            // Reached only when both downloads and both refreshes succeed.
            return true;
        }

        private void PrinterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every exit path below resets the wait cursor.
            Mouse.OverrideCursor = Cursors.Wait;

            // Null when no item was added; that null is passed on to the checks below.
            string printerType = e.AddedItems.Cast<PrintManager.PrinterType>().FirstOrDefault()?.Name;

            // 対応プリンター判定
            if (!PrintManager.IsPrintDriverEnabled(printerType))
            {
                // When the driver is not enabled, only an alert is shown and the new selection is
                // left in place.
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A12);
                Mouse.OverrideCursor = null;
                return;
            }

            // Reselecting the current printer type changes nothing.
            if (PrintManager.IsPrinterTypeChanged(printerType))
            {
                // シンプルドライバー判定
                if (PrintManager.IsSimpleDriver(printerType))
                {
                    MessageBoxUtil.ShowError(Properties.Resources.IDS_E07);
                    if (PrintManager.PrinterTypeValue != null)
                    {
                        // Reverts the combo box to the previously accepted printer type, when one
                        // exists.
                        this.PrinterComboBox.SelectedValue = PrintManager.PrinterTypeValue;
                    }
                    Mouse.OverrideCursor = null;
                    return;
                }

                // 詳細設定未対応のプリンター用ドライバー
                if (!PrintManager.IsPicSupportedDriver(printerType))
                {
                    // A driver that fails the IsPicSupportedDriver check is rejected in the same
                    // way as a simple driver.
                    MessageBoxUtil.ShowError(Properties.Resources.IDS_E08);
                    if (PrintManager.PrinterTypeValue != null)
                    {
                        this.PrinterComboBox.SelectedValue = PrintManager.PrinterTypeValue;
                    }
                    Mouse.OverrideCursor = null;
                    return;
                }

                // The accepted type is stored in the manager and saved to user settings, then menu
                // enablement is recomputed for the new printer.
                PrintManager.PrinterTypeValue = printerType;
                Settings.Default.PrinterType = printerType;
                Settings.Default.Save();
                UpdateMenuVisibility();
            }

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Visible only when the current region is JP. It is read on each get and raises no change
        /// notification.
        /// </summary>
        public Visibility GallaryButtonVisibility =>
            RegionInfo.CurrentRegion.TwoLetterISORegionName == "JP" ? Visibility.Visible : Visibility.Collapsed;

        private void DisplayGalleryButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens the gallery URI through the shell.
            Process.Start(AppConfig.GetMivolixGalleryUri());
        }
    }

    /// <summary>
    /// One menu tile. Command and CommandParameter define where a click navigates, and PaperSizeIds
    /// decides whether the tile is enabled.
    /// </summary>
    public class MenuData : INotifyPropertyChanged
    {

        #region Constructors

        public MenuData() { }
        /// <summary>
        /// A category tile navigates to layout selection, with the category id as the command
        /// parameter.
        /// </summary>
        public MenuData(TemplateCategoryData category, IEnumerable<string> paperSizeIds)
        {
            this.Text = category.CategoryName;
            this.Thumbnail = category.ImageSource;
            this.Command = MainWindow.NavigationSelectLayoutPageCommand;
            this.CommandParameter = category.CategoryId;
            this.PaperSizeIds = paperSizeIds;
        }

        #endregion
        #region Properties

        public string Text { get; set; }
        public ImageSource Thumbnail { get; set; }
        public System.Windows.Input.ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public IEnumerable<string> PaperSizeIds { get; set; }
        /// <summary>
        /// Defaults to true, so tiles without paper sizes are never disabled.
        /// </summary>
        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                // PropertyChanged is raised only on an actual change, so repeated checks with the
                // same result cause no rebinding.
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    PropertyChanged?.Invoke(this, IsEnabledChangedEventArgs);
                }
            }
        }
        //プロパティ名を変更しても追従できるように、毎回インスタンスを生成しない
        private static readonly PropertyChangedEventArgs IsEnabledChangedEventArgs =
            new PropertyChangedEventArgs(nameof(IsEnabled));

        private ToolTip _toopTip;

        /// <summary>
        /// Set by UpdateMenuVisibility: a message while the tile is disabled, null once it is
        /// enabled again.
        /// </summary>
        public ToolTip ToolTip
        {
            get { return _toopTip; }
            set
            {
                if (_toopTip != value)
                {
                    _toopTip = value;
                    PropertyChanged?.Invoke(this, ToolTipChangedEventArgs);
                }
            }
        }
        //プロパティ名を変更しても追従できるように、毎回インスタンスを生成しない

        private static readonly PropertyChangedEventArgs ToolTipChangedEventArgs = new PropertyChangedEventArgs(nameof(ToolTip));
        #endregion
        // プロパティ変更通知イベント
        public event PropertyChangedEventHandler PropertyChanged;

    }
}
