/*
 * Lets the user browse template categories, pick a template and a paper size, and then opens the
 * edit page. The category views call UpdateTemplateListBox, which fills TemplateBrowser. Picking a
 * template fills PaperSizeComboBox through PrintManager and records the choice in the shared
 * TemplateFileInfo singleton via SetTemplateFileInfo. GoEditContentPageCommand_Executed then asks
 * for paper size and orientation in a dialog and checks the print driver. It either downloads the
 * template with ExecEtdxFileDownloadAsync or loads it into the ProjectManager singleton, then
 * navigates. _currentCategoryIndex must always point into _categoriesListCollection, because most
 * handlers read both.
 */
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.UI;
using EPPlus.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EPPlus.Views
{
    /// <summary>
    /// SelectLayoutPage.xaml の相互作用ロジック
    /// </summary>
    public partial class SelectLayoutPage : PageBase
    {
        /// <summary>
        /// Defaults to 2. The constructor binds it one-way into the template list box's ScaleIndex,
        /// so changing it rescales the thumbnails shown by TemplateBrowser.
        /// </summary>
        public int ZoomScaleIndex
        {
            get { return (int)GetValue(ZoomScaleIndexProperty); }
            set { SetValue(ZoomScaleIndexProperty, value); }
        }
        public static readonly DependencyProperty ZoomScaleIndexProperty =
            DependencyProperty.Register("ZoomScaleIndex", typeof(int), typeof(SelectLayoutPage), new UIPropertyMetadata(2));

        /// <summary>
        /// Assigned once in the constructor from the PrintManager singleton. The private setter
        /// lets bindings read it but not replace it.
        /// </summary>
        public PrintManager PrintManager
        {
            get { return (PrintManager)GetValue(PrintManagerProperty); }
            private set { SetValue(PrintManagerProperty, value); }
        }
        public static readonly DependencyProperty PrintManagerProperty =
            DependencyProperty.Register("PrintManager", typeof(PrintManager), typeof(SelectLayoutPage));

        /// <summary>
        /// Builds a new BitmapImage from the pack resource URI on every read, so each reader gets
        /// its own instance.
        /// </summary>
        public ImageSource PhotoSelectImageSource => new BitmapImage(new Uri(@"pack://application:,,,/Resources/T.png"));

        /// <summary>
        /// Captured from GetOwnerWindow when the page loads.
        /// </summary>
        private Window _ownerWindow;
        private TemplateCategoryManager _templateCategoryManager;

        /// <summary>
        /// Position in _categoriesListCollection of the category whose templates are listed; -1
        /// means none. With -1, PrintManager_UpdatePaperSizeList returns early, and every ElementAt
        /// lookup on this index throws ArgumentOutOfRangeException.
        /// </summary>
        private int _currentCategoryIndex = -1;
        /// <summary>
        /// Category navigation replaces this reference rather than refilling the collection, so
        /// each handler that swaps it must also hand the new object to the view's ItemsSource.
        /// </summary>
        private ObservableCollection<TemplateCategoryData> _categoriesListCollection = new ObservableCollection<TemplateCategoryData>();

        /// <summary>
        /// The handlers DisplayGalleryButton_Click and GoEditContentPageCommand_Executed take
        /// ExecutedRoutedEventArgs, matching these two commands.
        /// </summary>
        public static RoutedCommand DisplayGalleryCommand = new RoutedCommand();
        public static RoutedCommand GoEditContentPageCommand = new RoutedCommand();
        LogUtil _logUtil = LogUtil.GetInstance();
        private void DisplayGalleryButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            // Hands the gallery URI from AppConfig to Process.Start, which opens it with whatever
            // the system associates with that URI.
            System.Diagnostics.Process.Start(AppConfig.GetMivolixGalleryUri());
        }

        /// <summary>
        /// Reads the template path from the TemplateFileInfo singleton and loads its data root. If
        /// no TemplateFile is set, it throws a NullReferenceException.
        /// </summary>
        private TemplateDataRoot GetTemplateDataRoot()
        {
            TemplateFile templateFile = TemplateFileInfo.GetInstance().TemplateFile;

            TemplateDataRoot templateData = TemplateDataManager.GetTemplateDataRoot(templateFile.TemplateFilePath);

            return templateData;
        }

        private void GoEditContentPageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Item1 is the paper size id and Item2 the orientation id. It stays null when the
            // dialog is cancelled.
            Tuple<string, int> paperSizeAndOrientation = null;
            string[] supportedPaperModels = TemplateBrowser.SelectedFile.TemplateSize.ToArray();
            // Requires a listed category; with _currentCategoryIndex at -1 this ElementAt throws
            // before any dialog opens.
            TemplateCategoryData categoryData = _categoriesListCollection.ElementAt(_currentCategoryIndex);
            // The category's Function code picks the dialog preset. For "LA" with one of the three
            // listed ids, the preset is portrait with the orientation buttons visible. For "DC"
            // and "DL", it is portrait with the buttons hidden. Every other case passes null, so
            // the dialog shows the orientation already stored in TemplateFileInfo, with the
            // buttons hidden.
            switch (categoryData.Function)
            {
                case "LA":
                    if (categoryData.CategoryId == "LA_SP" || categoryData.CategoryId == "LA_FL" || categoryData.CategoryId == "LA_PL")
                        paperSizeAndOrientation = SelectPaperSizeAndOrientation(supportedPaperModels, true, TemplateBrowser.SelectedFile.ThumbnailPath);
                    else
                        paperSizeAndOrientation = SelectPaperSizeAndOrientation(supportedPaperModels, null, TemplateBrowser.SelectedFile.ThumbnailPath, isOrientationEnabled: true, isOrientationVisible: false);
                        break;
                case "DC":
                case "DL":
                    paperSizeAndOrientation = SelectPaperSizeAndOrientation(supportedPaperModels, true, TemplateBrowser.SelectedFile.ThumbnailPath, isOrientationEnabled: true, isOrientationVisible: false);
                    break;
                default:
                    paperSizeAndOrientation = SelectPaperSizeAndOrientation(supportedPaperModels, null, TemplateBrowser.SelectedFile.ThumbnailPath, isOrientationEnabled: true, isOrientationVisible: false);
                    break;
            }

            // Cancelling the dialog returns here, leaving TemplateFileInfo unchanged.
            if (paperSizeAndOrientation == null) return;
            TemplateFileInfo templateFileInfo = TemplateFileInfo.GetInstance();
            templateFileInfo.TemplateFile.PaperSizeId = paperSizeAndOrientation.Item1;
            templateFileInfo.TemplateFile.OrientationId = paperSizeAndOrientation.Item2;
            // Stops when TemplateFileInfo reports no selection; the cursor has not been changed
            // yet, so nothing needs undoing.
            if (!templateFileInfo.IsSelected) return;
            // Every exit path below this point resets Mouse.OverrideCursor before returning, so
            // the wait cursor never sticks.
            Mouse.OverrideCursor = Cursors.Wait;
            //
            // プリンタドライバが対応しているか
            //
            if (!PrintManager.IsPrintDriverEnabled())
            {
                ClearSelectedInfo();
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A12);
                Mouse.OverrideCursor = null;
                return;
            }
            ProjectManager projectManager = ProjectManager.GetInstance();
            // Resets ProjectManager to the page limit before loading, so the load below fills a
            // fresh project.
            projectManager.Initialize(EditContentPage.MAX_EDITCONTENTPAGE);
            // A template not yet downloaded goes through the modal progress dialog, whose callback
            // downloads it and also loads it with LoadSelectedTemplateData. The cursor is cleared
            // first so the dialog shows a normal pointer; a false dialog result aborts.
            if (templateFileInfo.TemplateFile.IsDownloaded == false)
            {
                Mouse.OverrideCursor = null;
                if (new CommonProgressDialog(ExecEtdxFileDownloadAsync) { Owner = GetOwnerWindow(), Message = Properties.Resources.IDS_TEMPLATES_DOWNLOADING }.ShowDialog() == false)
                {
                    return;
                }
            }
            else if (!projectManager.LoadSelectedTemplateData(templateFileInfo.TemplateFile.TemplateFilePath, templateFileInfo.TemplateFile.PaperSizeId))
            {
                Mouse.OverrideCursor = null;
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A04);
                _logUtil.W(Properties.Resources.IDS_A04);
                return;
            }

            if (projectManager.TemplateDataManager.IsPAFunction())
            {
                // PAの場合、MaxPageは∞
                projectManager.MaxPage = int.MaxValue;
            }

            // Orientation id 1 is treated as landscape, as in SelectLayoutPage_Loaded. Every
            // project enumerated from the manager is switched off vertical.
            if (templateFileInfo.TemplateFile.OrientationId == 1) // Landscape
            {
                foreach (var tmpPrj in projectManager)
                {
                    tmpPrj.TemplateDataManager.IsVertical = false;
                }

            }

            // The cast with ?. means navigation only happens when the owner is a MainWindow.
            Mouse.OverrideCursor = null;
            (GetOwnerWindow() as MainWindow)?.ForceNavigation_EditContentPage();
        }

        /// <summary>
        /// Callback for CommonProgressDialog. It waits 200 ms, makes sure the download base URI is
        /// known, then downloads, copies and loads the template in a retry loop. It returns true
        /// when the loop exits by break. It returns false after any caught exception, which the
        /// dialog's false result passes back to GoEditContentPageCommand_Executed.
        /// </summary>
        async private Task<bool> ExecEtdxFileDownloadAsync(Port.IProgress<CommonProgressDialog.ProgressInfo> progress, CancellationToken cancellationToken)
        {
            await Util.TaskUtil.Delay(200);
            var updateInfoManager = UpdateInfoManager.GetInstance();

            // Forwards WebClient percentages to the dialog. The same handler is attached to the
            // fresh WebClient created on each attempt.
            var progressChangedEventHandler = new System.Net.DownloadProgressChangedEventHandler((s, e) => { progress.Report(new CommonProgressDialog.ProgressInfo(e.ProgressPercentage, true)); });

            try
            {
                // The base URI is fetched only once and then cached. A failed fetch becomes
                // ConnectServerException, which the catch below turns into the cannot-connect
                // alert and a false result.
                if (!updateInfoManager.IsTemplatesDownloadUriCached)
                {
                    if (!await updateInfoManager.GetTemplatesDownloadUri())
                    {
                        throw new UpdateInfoManager.ConnectServerException();
                    }
                }
                // Cancelling before the download starts lands in the OperationCanceledException
                // catch, which only logs and returns false.
                if (cancellationToken.IsCancellationRequested) { cancellationToken.ThrowIfCancellationRequested(); }
                

                var selectedTemplate = TemplateBrowser.SelectedFile;
                // The remote path and the local path share the same four segments: GroupName,
                // TemplatesDirName, CategoryId, TemplateFile. For example, group "G", category "C"
                // and file "F" give G/<TemplatesDirName>/C/F under both roots. As with any
                // relative Uri, the base keeps its last segment only if it ends with a slash.
                var webURI = new Uri(updateInfoManager.TemplatesDownloadUri, selectedTemplate.GroupName + "/" + AppConfig.TemplatesDirName + "/" + selectedTemplate.CategoryId + "/" + selectedTemplate.TemplateFile);
                // The temp name is a yyyyMMdd_HHmmss_ timestamp, a new GUID and the template
                // extension, so attempts never write to the same file.
                var tempPath = System.IO.Path.Combine(updateInfoManager.TempUpdateInfoDirPath, DateTime.Now.ToString("yyyyMMdd_HHmmss_")+Guid.NewGuid()+"."+AppConfig.TemplateFileNameExtension);
                var filePath = System.IO.Path.Combine(updateInfoManager.LocalBaseDir, selectedTemplate.GroupName, AppConfig.TemplatesDirName, selectedTemplate.CategoryId, selectedTemplate.TemplateFile);
                // Repeats until load succeeds, the user picks Cancel, or the prompt returns
                // something other than Yes or Cancel. Yes deletes the local copy first, because
                // File.Copy below does not overwrite and would otherwise fail on the next pass.
                while (true)
                {
                    try
                    {
                        // The registration links the token to CancelAsync, and disposing it
                        // unlinks it after each attempt. A cancelled download throws into the
                        // catch, where ThrowIfCancellationRequested turns it into
                        // OperationCanceledException.
                        using (var webClient = new Util.WebClientWithTimeout(30000))
                        using (var registration = cancellationToken.Register(() => webClient.CancelAsync()))
                        {
                            webClient.DownloadProgressChanged += progressChangedEventHandler;
                            await webClient.DownloadFileTaskAsync(webURI, tempPath);
                        }

                        // 一時ファイルをlocalへ移動
                        // 失敗した場合、例外発行してキャンセル扱い
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));
                        // If the target already exists, Copy throws an IOException, which the
                        // catch turns into the retry prompt.
                        System.IO.File.Copy(tempPath, filePath);

                        // PaperSizeId may be null, in which case an empty string is passed to the
                        // loader.
                        var tFileId = TemplateFileInfo.GetInstance().TemplateFile?.PaperSizeId;
                        // A failed load after a successful copy asks the user to retry or cancel,
                        // just like a download failure.
                        if (filePath == null || ProjectManager.GetInstance().LoadSelectedTemplateData(filePath, tFileId ?? "") == false)
                        {
                            var res = MessageBoxUtil.ShowConfirmation(Properties.Resources.IDS_TEMPLATES_DOWNLOAD_FAILED, Properties.Resources.IDS_RETRY, Properties.Resources.IDS_CANCEL);
                            if (res == MessageBoxResult.Cancel)
                            {
                                throw new UpdateInfoManager.DownloadCancelException();
                            }
                            else if (res == MessageBoxResult.Yes)
                            {
                                System.IO.File.Delete(filePath);
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            // Marks the browser's selected entry as downloaded, so the next
                            // GoEditContentPageCommand_Executed takes the local-load branch.
                            TemplateBrowser.SelectedFile.IsDownloaded = true;
                            break;
                        }
                    }
                    catch
                    {
                        // Once cancellation has been requested, any failure ends as
                        // OperationCanceledException, with no retry prompt.
                        cancellationToken.ThrowIfCancellationRequested();
                        var res = MessageBoxUtil.ShowConfirmation(Properties.Resources.IDS_TEMPLATES_DOWNLOAD_FAILED, Properties.Resources.IDS_RETRY, Properties.Resources.IDS_CANCEL);
                        if (res == MessageBoxResult.Cancel)
                        {
                            throw new UpdateInfoManager.DownloadCancelException();
                        }
                        else if (res == MessageBoxResult.Yes)
                        {
                            System.IO.File.Delete(filePath);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                // Reached on every break, including the break taken when the prompt returns
                // neither Yes nor Cancel.
                return true;
            }
            catch (OperationCanceledException cancel)
            {
                _logUtil.I(cancel.ToString());
            }
            catch (UpdateInfoManager.DownloadCancelException ddc)
            {
                _logUtil.I(ddc.ToString());
            }
            catch (UpdateInfoManager.NetworkDisableException nde)
            {
                _logUtil.I(nde.ToString());
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_CANNOT_CONNECT_INTERNET);
            }
            catch (UpdateInfoManager.ConnectServerException cse)
            {
                _logUtil.I(cse.ToString());
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_CANNOT_CONNECT_INTERNET);
            }
            catch (Exception e)
            {
                // Any other exception is only logged; the method then returns false.
                _logUtil.I(e.ToString());
            }
            finally
            {
                // Temp cleanup runs after a 1 second delay on another task. Because it is awaited
                // inside finally, the result reaches the dialog only after cleanup finishes.
                await Util.TaskUtil.Run(async () => { await Util.TaskUtil.Delay(1000); updateInfoManager.DeleteTempFile(); });
            }
            return false;
        }

        /// <summary>
        /// 枚数指定ができるかどうか
        /// 枚数指定ができるのはディスクレーベルのみ
        /// </summary>
        /// <returns></returns>
        private int DiskLabelCategoryIndex
        {
            // Returns the index of the first category whose Function is "DL", or -1 when the
            // collection is null or has no such entry. PrintManager_UpdatePaperSizeList compares
            // it with _currentCategoryIndex to choose the first argument of
            // GetEnabledMediaCategories.
            get
            {
                if (_categoriesListCollection == null)
                {
                    return -1;
                }

                foreach (var category in _categoriesListCollection)
                {
                    if (category.Function == "DL")
                    {
                        return _categoriesListCollection.IndexOf(category);
                    }
                }

                return -1;
            }
        }

        #region Initialize

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SelectLayoutPage()
        {
            // Like the other methods here, the constructor logs "S" on entry and "E" on exit
            // through the shared LogUtil. Some early returns skip the "E".
            _logUtil.I("S");
            InitializeComponent();
            Loaded += SelectLayoutPage_Loaded;
            Unloaded += SelectLayoutPage_Unloaded;

            // Must be set before any handler that calls PrintManager can run.
            PrintManager = PrintManager.GetInstance();

            TemplateBrowser.SelectedTemplateChanged += TemplateBrowser_SelectedTemplateChanged;
            PaperSizeComboBox.SelectionChanged += PaperSizeComboBox_SelectionChanged;

            // ListBox の ScaleIndex と ScaleSlider の Value を バインディング
            // ScrollLock での Scale変更後に TemplateListBox2 へ再ロードできるよう Sourceを指定
            TemplateBrowser.TemplateListBox.SetBinding(ScaledListBoxBehavior.ScaleIndexProperty, new Binding() { Source = this, Path = new PropertyPath(ZoomScaleIndexProperty), Mode = BindingMode.OneWay });

            // Until the page loads, SelectedValue reads each item's Value; SelectLayoutPage_Loaded
            // switches the path to MediaId.
            PaperSizeComboBox.SelectedValuePath = "Value";
            PaperSizeComboBox.DisplayMemberPath = "Name";

            _templateCategoryManager = TemplateCategoryManager.GetInstance();

            // Initialize Category view
            _categoriesListCollection = _templateCategoryManager.GetRootCategories();
            // Pushes the empty id as the bottom of the category stack, so
            // CategoryView_CategoryBacked can pop a child and peek "" to get back to the root
            // level.
            TemplateCategoryView.PushStack("");

            // マウスホイールで拡大縮小
            PreviewMouseWheel += TemplateDialog_PreviewMouseWheel;
            TemplateCategoryView.CategoryChanged += CategoryView_CategoryChanged;
            SubCategoryView.SelectionChanged += SubCategoryView_SelectionChanged;
            TemplateCategoryView.CategoryBacked += CategoryView_CategoryBacked;

            NotSupportedPaperSizeAlertButton.Click += NotSupportedPaperSizeAlertButton_Click;
            _logUtil.I("E");
        }

        private async void SubCategoryView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _logUtil.I("S");
            // With no categories, it only hides the progress panel.
            if (_categoriesListCollection.Count <= 0)
            {
                ProgressPenel.Visibility = Visibility.Hidden;
                return;
            }

            var catchangedListbox = sender as ListBox;
            int index = catchangedListbox.SelectedIndex;
            // Moving to a different category clears the template chosen in the browser, so a stale
            // selection cannot drive the paper list.
            if (index != _currentCategoryIndex)
            {
                TemplateBrowser.ClearSelectedFile();
            }
            // A negative selection forces a reload of the first category and selects it in the
            // view.
            if (index < 0)
            {
                await UpdateTemplateListBox(0, true);
                SubCategoryView.SelectedIndex = 0;
                _currentCategoryIndex = 0;
            }
            else
            {
                await UpdateTemplateListBox(index);
            }

            _logUtil.I("E");
        }

        private async void CategoryView_CategoryChanged(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");
            // With no categories, it only hides the progress panel.
            if (_categoriesListCollection.Count <= 0)
            {
                ProgressPenel.Visibility = Visibility.Hidden;
                return;
            }

            int index = ((TemplateCategoryView)sender).SelectedIndex;
            if (index != _currentCategoryIndex)
            {
                TemplateBrowser.ClearSelectedFile();
            }
            // With no selection, it checks the first category. If that category has subcategories,
            // nothing is selected and the browser is emptied; otherwise its templates are
            // force-loaded and it is selected.
            if (index < 0)
            {
                if (_categoriesListCollection.Count < 0 || _categoriesListCollection.ElementAt(0).HasSubCategories)
                {
                    TemplateBrowser.ItemsSource = null;
                    ProgressPenel.Visibility = Visibility.Hidden;

                    TemplateCategoryView.SelectedIndex = -1;
                    _currentCategoryIndex = -1;
                }
                else
                {
                    await UpdateTemplateListBox(0, true);
                    TemplateCategoryView.SelectedIndex = 0;
                    _currentCategoryIndex = 0;
                }
            }
            else
            {
                TemplateCategoryData data = _categoriesListCollection.ElementAt(index);

                // Drilling down pushes the id onto the stack for CategoryView_CategoryBacked and
                // swaps the list to the children. The first child then decides, in the same way as
                // at the root, whether templates are shown.
                if (data.HasSubCategories)
                {
                    // Empties the old collection object itself, not just the field's reference,
                    // before the field points at the subcategories.
                    _categoriesListCollection.Clear();

                    TemplateCategoryView.PushStack(data.CategoryId);
                    TemplateCategoryView.ParentCategoryName = data.CategoryName;

                    _categoriesListCollection = _templateCategoryManager.GetSubCategories(data.CategoryId);

                    TemplateCategoryView.ItemsSource = _categoriesListCollection;
                    TemplateCategoryView.ScrollToTop();

                    // ElementAt(0) throws if GetSubCategories returns an empty collection.
                    TemplateCategoryData subData = _categoriesListCollection.ElementAt(0);
                    if (subData.HasSubCategories)
                    {
                        TemplateBrowser.ItemsSource = null;
                        ProgressPenel.Visibility = Visibility.Hidden;

                        TemplateCategoryView.SelectedIndex = -1;
                        _currentCategoryIndex = -1;
                    }
                    else
                    {
                        await UpdateTemplateListBox(0, true);
                        TemplateCategoryView.SelectedIndex = 0;
                        _currentCategoryIndex = 0;
                    }
                }
                else
                {
                    await UpdateTemplateListBox(index);
                }
            }

            _logUtil.I("E");
        }

        private async void CategoryView_CategoryBacked(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");
            if (_categoriesListCollection.Count <= 0)
            {
                ProgressPenel.Visibility = Visibility.Hidden;
                return;
            }

            // Backs to parent category.
            TemplateBrowser.ClearSelectedFile();
            // Pops the current level and peeks its parent; the parent's name and children become
            // the new list.
            TemplateCategoryView.PopStack();
            string pId = TemplateCategoryView.PeekStack();
            TemplateCategoryView.ParentCategoryName = _templateCategoryManager.GetCategoryName(pId);
            _categoriesListCollection.Clear();
            _categoriesListCollection = _templateCategoryManager.GetSubCategories(pId);
            TemplateCategoryView.ItemsSource = _categoriesListCollection;
            TemplateCategoryView.ScrollToTop();

            // The first sibling decides the view. If it has subcategories, nothing is selected;
            // otherwise its templates are force-loaded.
            TemplateCategoryData data = _categoriesListCollection.ElementAt(0);
            if (data.HasSubCategories)
            {
                TemplateBrowser.ItemsSource = null;
                ProgressPenel.Visibility = Visibility.Hidden;

                TemplateCategoryView.SelectedIndex = -1;
                _currentCategoryIndex = -1;
            }
            else
            {
                await UpdateTemplateListBox(0, true);
                TemplateCategoryView.SelectedIndex = 0;
                _currentCategoryIndex = 0;
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// TemplateListBox の 更新
        /// </summary>
        /// <param name="categoryNum">カテゴリ番号</param>
        /// <param name="updateForcibly">カテゴリ番号が同じでも更新</param>
        /// <returns>選択したカテゴリのlistの更新が行われたか</returns>
        async private Task<bool> UpdateTemplateListBox(int categoryNum, bool updateForcibly = false)
        {
            _logUtil.I("S");
            // Returns false without touching the view when the category is unchanged and the
            // caller did not force a reload.
            if (!updateForcibly && categoryNum == _currentCategoryIndex) return false;

            TemplateBrowser.ItemsSource = null;

            // The index set here is overwritten below with SubCategoryView.SelectedIndex. For
            // example, a forced call with 0 while SubCategoryView has no selection leaves -1, so
            // callers that then assign 0 decide the final value.
            _currentCategoryIndex = categoryNum;
            TemplateBrowser.ResetListBoxScrollPos();
            // ProgressPenel.Visibility = Visibility.Visibleにしたのにテンプレートの一覧が更新されないので追加
            TemplateCategoryData data = _categoriesListCollection.ElementAt(categoryNum);
            ProgressPenel.Visibility = Visibility.Visible;
            await TaskUtil.Delay(100);
            // Builds a new TemplateIdCollection from the category id on every call, so the
            // template list is rebuilt rather than reused.
            data.TemplateFiles = new TemplateIdCollection(data.CategoryId);
            _currentCategoryIndex = SubCategoryView.SelectedIndex;
            ProgressPenel.Visibility = Visibility.Hidden;

            TemplateBrowser.ItemsSource = data.TemplateFiles;

            _logUtil.I("E");
            return true;
        }

        /// <summary>
        /// マウスホイールでサムネイルのサイズを拡大縮小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TemplateDialog_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            _logUtil.I("S");
            // Only Ctrl+wheel zooms. A positive delta steps ScaleSlider up, a negative delta steps
            // it down, and a zero delta changes nothing. Marking the event handled stops the list
            // from also scrolling; without Ctrl the wheel passes through.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                if (e.Delta > 0)
                    Slider.IncreaseSmall.Execute(null, ScaleSlider);
                else if (e.Delta < 0)
                    Slider.DecreaseSmall.Execute(null, ScaleSlider);
                e.Handled = true;
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// Load時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectLayoutPage_Loaded(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");
            _ownerWindow = GetOwnerWindow();

            GetFocus();

            // Subscribed on every Loaded and removed on every Unloaded, so showing the page again
            // does not stack handlers.
            PrintManager.SettingValueChanged += PrintManager_SettingValueChanged;

            // Makes SelectedValue the MediaCategory MediaId, which SetTemplateFileInfo checks for
            // null.
            PaperSizeComboBox.SelectedValuePath = "MediaId";
            UpdatePaperSizeList();

            // When ProjectManager already holds a template, the page asks for a paper size where
            // needed and goes straight to EditContentPage without showing the browser.
            if (ProjectManager.GetInstance().IsTemplateLoaded)
            {
                // 最初から読みこみ済みの場合
                var manager = ProjectManager.GetInstance();
                var templateData = manager.TemplateDataManager.DataRoot;
                var templatePapersizeIds = templateData.paperSizeList.Select(data => data.PaperSizeID);
                Tuple<string, int> paperSizeAndOrientation = null;
                // In OnlyPhoto mode, each of the two photo-print templates gets the dialog with
                // its own thumbnail. The first hides the orientation buttons; the second shows
                // them. Any other template id in this mode leaves the result null.
                if (manager.LoadMode == ProjectManager.LoadTemplateMode.OnlyPhoto)
                {
                    if (templateData.id == TemplateCategoryManager.PHOTOPRINT_TEMPLATE_FILENAME_WITHOUT_EXTENSION)
                    {
                        var thumbnailPath = TemplateCategoryManager.GetPhotoPrintTemplateThumbnailPath();
                        paperSizeAndOrientation = SelectPaperSizeAndOrientation(templatePapersizeIds, null, thumbnailPath, isOrientationEnabled: true, isOrientationVisible: false);
                    }
                    else if (templateData.id == TemplateCategoryManager.PHOTOPRINT_TEMPLATE_EMPTY_FILENAME_WITHOUT_EXTENSION)
                    {
                        var thumbnailPath = TemplateCategoryManager.GetPhotoPrintEmptyTemplateThumbnailPath();
                        paperSizeAndOrientation = SelectPaperSizeAndOrientation(templatePapersizeIds, null, thumbnailPath);
                    }

                    // A cancelled dialog, or an unmatched OnlyPhoto template, resets the project
                    // and returns to PurposeMenuPage.
                    if (paperSizeAndOrientation == null)
                    {
                        manager.Initialize(EditContentPage.MAX_EDITCONTENTPAGE);
                        NavigationService.Navigate(new PurposeMenuPage());
                        _logUtil.I("E");
                        return;
                    }
                }

                // A dialog result rebuilds TemplateFile with the chosen size and orientation, then
                // reinitializes and reloads the template for auto photo layout. Without a dialog
                // result, TemplateFile is rebuilt from the loaded data's current paper size and
                // orientation, with no reload.
                if (paperSizeAndOrientation != null)
                {
                    TemplateFileInfo.GetInstance().TemplateFile = new TemplateFile(
                        templateData.id,
                        paperSizeAndOrientation?.Item1,
                        paperSizeAndOrientation?.Item2,
                        manager.TemplateFilePath,
                        null,
                        templateData.thumbnail,
                        true);
                    manager.Initialize(EditContentPage.MAX_EDITCONTENTPAGE);
                    manager.LoadSelectedTemplateForAutoPhotoLayout(manager.TemplateFilePath, paperSizeAndOrientation?.Item1);
                }
                else
                {
                    var templateInfo = TemplateFileInfo.GetInstance();
                    var dataManager = manager.TemplateDataManager;
                    templateInfo.TemplateFile = new TemplateFile(
                        templateData.id,
                        dataManager.CurrentPaperSizeID,
                        dataManager.Data.orientation,
                        manager.TemplateFilePath,
                        null,
                        templateData.thumbnail,
                        true);
                }

                // Item2 is only read in OnlyPhoto mode, where reaching this line means the dialog
                // returned a result, so the tuple is not null here.
                if (manager.LoadMode == ProjectManager.LoadTemplateMode.OnlyPhoto && templateData.id == TemplateCategoryManager.PHOTOPRINT_TEMPLATE_EMPTY_FILENAME_WITHOUT_EXTENSION && paperSizeAndOrientation.Item2 == 1)
                {
                    manager.TemplateDataManager.IsVertical = false;
                }

                // Going back from the edit page is turned off when IsFileOpened was set by whoever
                // created this page.
                var editContentPage = new EditContentPage
                {
                    // ツールパレットの戻るボタンを有効にする機能
                    IsGoBackEnabled = !IsFileOpened
                };
                NavigationService.Navigate(editContentPage);
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// Shows SelectPaperSizeDialog limited to the given paper ids. It returns (paper size id,
        /// orientation id) on OK and null otherwise. On OK it also stores the chosen size value in
        /// PrintManager.MediaCategoryValue, keeping the old value if the dialog's value is null.
        /// </summary>
        private Tuple<string, int> SelectPaperSizeAndOrientation(IEnumerable<string> paperSizeIds, bool? isVertical, string thumbnailPath, bool isOrientationEnabled = true, bool isOrientationVisible = true)
        {
            var selectPaperSizeDialog = new SelectPaperSizeDialog
            {
                Owner = GetOwnerWindow()
            };

            // The thumbnail is set only when the file exists; otherwise the dialog keeps its
            // default image.
            if (System.IO.File.Exists(thumbnailPath))
            {
                selectPaperSizeDialog.ThumbnailBitmap = new BitmapImage(new Uri(thumbnailPath));
            }

            // Passes false as the flag that PrintManager_UpdatePaperSizeList sets true only for
            // the "DL" category.
            var mediaCategories = PrintManager.GetEnabledMediaCategories(false, paperSizeIds.ToArray());
            selectPaperSizeDialog.SetMediaCategories(mediaCategories);
            var info = TemplateFileInfo.GetInstance();
            // A single offered size is preselected. Otherwise the size stored in TemplateFileInfo
            // is preselected, or null when no file is set.
            if (mediaCategories.Count == 1)
            {
                selectPaperSizeDialog.SelectedPaperSizeId = mediaCategories.First().MediaId;
            }
            else
            {
                selectPaperSizeDialog.SelectedPaperSizeId = info?.TemplateFile?.PaperSizeId;
            }
            selectPaperSizeDialog.IsOrientationRadioButtonEnabled = isOrientationEnabled;
            selectPaperSizeDialog.OrientationRadioButtonVisibility = isOrientationVisible ? Visibility.Visible : Visibility.Collapsed;
            // A null isVertical keeps the stored orientation id, or 0 when none is stored. A value
            // sets the portrait check directly.
            if (!isVertical.HasValue)
                selectPaperSizeDialog.SelectedOrientationId = info?.TemplateFile?.OrientationId ?? 0;
            else
                selectPaperSizeDialog.IsVerticalChecked = isVertical ?? true;

            if (selectPaperSizeDialog.ShowDialog() == true)
            {
                PrintManager.MediaCategoryValue = selectPaperSizeDialog.SelectedPaperSizeValue ?? PrintManager.MediaCategoryValue;
                return new Tuple<string, int>(selectPaperSizeDialog.SelectedPaperSizeId, selectPaperSizeDialog.SelectedOrientationId);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// UnLoad時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SelectLayoutPage_Unloaded(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");
            // Mirrors the subscription made in SelectLayoutPage_Loaded.
            PrintManager.SettingValueChanged -= PrintManager_SettingValueChanged;
            _logUtil.I("E");
        }

        internal override void GetFocus()
        {
            _logUtil.I("S");
            base.GetFocus();

            // Clears the focused element recorded in TopBarExpanderButton's focus scope, then
            // moves keyboard focus onto that button.
            FocusManager.SetFocusedElement(TopBarExpanderButton, null);
            Keyboard.Focus(TopBarExpanderButton);
            _logUtil.I("E");
        }
        #endregion

        #region Application JobControls
        protected override void Page_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            _logUtil.I("S");
            base.Page_Navigating(sender, e);
            // Forces Cancel to false after the base handler runs, so navigating away from this
            // page always proceeds.
            e.Cancel = false;
            _logUtil.I("E");
        }
        #endregion

        #region PrintManagerのイベントハンドラ(メディアカテゴリリストの変更を監視)
        /// <summary>
        /// メディアカテゴリリストの変更を監視
        /// </summary>
        private void PrintManager_SettingValueChanged(object sender, PrintManager.ListValueChangedEventArgs e)
        {
            _logUtil.I("S");
            // Only a change to the media category list rebuilds the paper size list; other setting
            // types are ignored.
            switch (e.Type)
            {
                case PrintManager.ListValueType.MediaCategory:
                    UpdatePaperSizeList();
                    break;
                default:
                    break;
            }
            _logUtil.I("E");
        }
        #endregion

        #region TemplateBrowserのイベントハンドラ(コンテンツファイルの変更を監視)
        /// <summary>
        /// コンテンツファイルの変更を監視
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TemplateBrowser_SelectedTemplateChanged(object sender, TemplateBrowser.SelectedTemplateChangedEventArgs e)
        {
            _logUtil.I("S");
            // A null TemplateId means the selection was cleared, so the stored selection and the
            // paper list are cleared too.
            if (e.TemplateId == null)
            {
                ClearSelectedInfo();
                return;
            }
            //
            // プリンタドライバが対応しているか
            //
            if (!PrintManager.IsPrintDriverEnabled())
            {
                ClearSelectedInfo();
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A12);
                return;
            }
            UpdatePaperSizeList(e.TemplateId);
            _logUtil.I("E");
        }
        #endregion

        #region PaperSizeComboBoxのイベントハンドラ(用紙サイズリストの更新)
        /// <summary>
        /// 現在編集中ファイルの用紙サイズリストを更新
        /// </summary>
        private void UpdatePaperSizeList()
        {
            _logUtil.I("S");
            // Uses the template currently selected in the list box; a non-TemplateId or missing
            // item clears the selection.
            UpdatePaperSizeList(TemplateBrowser.TemplateListBox.SelectedItem as TemplateId);
            _logUtil.I("E");
        }

        /// <summary>
        /// 用紙サイズリストの更新
        /// </summary>
        private void UpdatePaperSizeList(TemplateId templateId)
        {
            _logUtil.I("S");
            if (templateId == null)
            {
                ClearSelectedInfo();
                return;
            }

            // Remembers the previously chosen media so it can be kept if the new template still
            // offers it.
            var selected = PaperSizeComboBox.SelectedItem as PrintManager.MediaCategory;

            PrintManager_UpdatePaperSizeList(templateId.TemplateSize.ToArray());

            if (PaperSizeComboBox.Items.Count <= 0)
            {
                ClearSelectedInfo();
                return;
            }
            PaperSizeComboBox.IsEnabled = true;
            // Assumes GetEnabledMediaCategories returns an ObservableCollection of MediaCategory;
            // any other type throws InvalidCastException. With _currentCategoryIndex at -1,
            // ItemsSource is not rebuilt, and the old items are reused.
            var tmplst = (ObservableCollection<PrintManager.MediaCategory>)PaperSizeComboBox.ItemsSource;

            PrintManager.MediaCategory sitem = null;
            if (selected != null)
            {
                sitem = tmplst.FirstOrDefault(x => x.MediaId == selected.MediaId);
            }
            // Choice order: the previous media if it is still listed; then, outside the "JP"
            // region, the "KG" entry if listed; then the first item. For example, a previous id
            // missing from the new list in the JP region ends at index 0.
            if (sitem == null && System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName != "JP")
            {
                //DefaultでKG A4描画できないので、対応機種ならA4を選択状態に表示
                sitem = tmplst.FirstOrDefault(x => x.MediaId == "KG");
            }
            if (sitem != null)
            {
                PaperSizeComboBox.SelectedItem = sitem;
            }
            else
            {
                PaperSizeComboBox.SelectedIndex = 0;
            }

            // UIスレッドのみで実行されるため、ここでは下記チェックで判定するだけでよい
            if (0 <= PaperSizeComboBox.SelectedIndex && templateId != null)
            {
                SetTemplateFileInfo(templateId);
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// 用紙リストの更新(PrintManagerのリストを取得して絞り込む)
        /// </summary>
        private void PrintManager_UpdatePaperSizeList(string[] mediaIds = null)
        {
            _logUtil.I("S");
            // With no listed category, it returns and the combo box keeps its current items.
            if (_currentCategoryIndex < 0)
            {
                return;
            }

            TemplateCategoryData categoryData = _categoriesListCollection.ElementAt(_currentCategoryIndex);

            // The disk-label flag is true only when the current category is the first one whose
            // Function is "DL".
            PaperSizeComboBox.ItemsSource = PrintManager.GetEnabledMediaCategories(_currentCategoryIndex == DiskLabelCategoryIndex, mediaIds);

            _logUtil.I("E");
        }

        /// <summary>
        /// PaperSizeComboBoxのイベントハンドラ(用紙サイズ情報の更新)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PaperSizeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _logUtil.I("S");
            // 下記はUIスレッドで実行されているのでSetTemplateFileInfoは呼ぶだけでよい
            SetTemplateFileInfo();
            _logUtil.I("E");
        }
        #endregion

        #region 用紙リプレイスで使用している共通メソッド群
        /// <summary>
        /// TemplateFileInfoの更新（現在のカテゴリ、テンプレートId、テンプレートファイル、用紙サイズid）
        /// </summary>
        private void SetTemplateFileInfo(TemplateId tId = null)
        {
            _logUtil.I("S");
            if (PaperSizeComboBox.SelectedValue == null)
            {
                return;
            }

            string templateId;
            string templateFile;
            string categoryId;
            string thumbnailPath;
            bool isDownloaded;

            TemplateFileInfo info = TemplateFileInfo.GetInstance();

            if (tId == null)
            {
                if (!info.IsSelected || 
                    PaperSizeComboBox.SelectedValue == null)
                {
                    return;
                }

                templateId = info.TemplateFile.TemplateId;
                // Joins the stored path's directory with the template id. For example, a path D/T1
                // with id T1 gives back D/T1.
                templateFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(info.TemplateFile.TemplateFilePath), templateId);
                categoryId = info.TemplateFile.CategoryId;
                thumbnailPath = info.TemplateFile.ThumbnailPath;
                isDownloaded = info.TemplateFile.IsDownloaded;
            }
            else
            {
                templateId = tId.TemplateFile;
                // For a browser entry, the path is its template directory joined with its file
                // name, which also serves as the template id.
                templateFile = System.IO.Path.Combine(tId.TemplateDirPath, templateId);
                categoryId = tId.CategoryId;
                thumbnailPath = tId.ThumbnailPath;
                isDownloaded = tId.IsDownloaded;
            }
            var templateFilee = new TemplateFile(
                templateId,
                info.TemplateFile?.PaperSizeId,
                info.TemplateFile?.OrientationId,
                templateFile,
                categoryId,
                thumbnailPath,
                isDownloaded);

            info.TemplateFile = templateFilee;

            // This lookup throws ArgumentOutOfRangeException when _currentCategoryIndex is -1,
            // after info has already been replaced.
            TemplateCategoryData categoryData = _categoriesListCollection.ElementAt(_currentCategoryIndex);

            _logUtil.I("E");
        }

        /// <summary>
        /// 現在の選択情報をクリア
        /// </summary>
        private void ClearSelectedInfo()
        {
            _logUtil.I("S");
            TemplateFileInfo info = TemplateFileInfo.GetInstance();
            // Drops the selection, rebuilds the paper list with no id filter, and disables the
            // combo box so no paper size can be picked without a template.
            info.TemplateFile = null;

            PrintManager_UpdatePaperSizeList();
            PaperSizeComboBox.IsEnabled = false;

            _logUtil.I("E");
        }
        #endregion

        public Visibility GallaryButtonVisibility
        {
            get
            {
                // Re-reads the current region on every get. The button is visible only when the
                // two-letter region code is "JP".
                if (System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName == "JP")
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        private void NotSupportedPaperSizeAlertButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A22);
        }
        /// <summary>
        /// 指定したカテゴリのみをListboxに表示する
        /// </summary>
        /// <param name="categoryIds"></param>
        public void Filter(IEnumerable<string> categoryIds)
        {
            // Keeps the categories whose ids appear in categoryIds, in their current collection
            // order. For example, [A, B, C] filtered by {C, A} gives [A, C].
            var filteredCategories = new ObservableCollection<TemplateCategoryData>(_categoriesListCollection.Where(data => {
                return categoryIds.Contains(data.CategoryId);
            }));
            if (filteredCategories.Any())
            {
                var firstCategory = filteredCategories.First();
                // If the first match has subcategories, SubCategoryView shows that match's
                // children instead of the matches. Otherwise it shows the matches and is
                // collapsed.
                if (firstCategory.HasSubCategories)
                {
                    var subFilteredCategories = _templateCategoryManager.GetSubCategories(firstCategory.CategoryId);
                    _categoriesListCollection = subFilteredCategories;
                    SubCategoryView.Visibility = Visibility.Visible;
                }
                else
                {
                    _categoriesListCollection = filteredCategories;
                    SubCategoryView.Visibility = Visibility.Collapsed;
                }

                SubCategoryView.ItemsSource = _categoriesListCollection;
                // Selecting index 0 lets SubCategoryView_SelectionChanged load that category's
                // templates. With no matches, nothing is changed.
                SubCategoryView.SelectedIndex = 0;
            }
        }

        public void Filter(string categoryId)
        {
            Filter(new[] { categoryId });
        }

        /// <summary>
        /// Read when the page loads to decide whether the edit page offers going back.
        /// </summary>
        public bool IsFileOpened { get; set; }
    }
}
