/*
 * Shows the background pattern categories from the shared category manager and, for the chosen
 * category, the pattern files it builds, so the user can pick, add or delete a pattern. Choosing a
 * category in BackgroundCategoryView runs CategoryView_CategoryChanged, which loads the pattern
 * list through UpdateBgPatternListBox. Choosing a pattern sets SelectedFile, whose change callback
 * updates IsSelected and raises SelectedFilePropertyChanged. _currentCategoryIndex records which
 * category's patterns are bound, so selecting that category again does not reload it unless a
 * caller forces the reload. IsDeletePatternEnabled and ScaleSliderVisibility are computed and have
 * no storage, so each handler that can change them raises PropertyChanged itself.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.Util;
using Microsoft.Win32;

namespace EPPlus.UI
{
    public partial class BackgroundPatternSettingsControl : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.EventHandler SelectedFilePropertyChanged;

        /// <summary>
        /// The setter is private, so only this control changes the selection: through list
        /// selection, Cancel, Delete and Reset. Outside code reads the value or binds to it.
        /// </summary>
        public static readonly DependencyProperty SelectedFileProperty =
            DependencyProperty.Register("SelectedFile", typeof(BackgroundPatternBase), typeof(BackgroundPatternSettingsControl),
            new UIPropertyMetadata(null, OnSelectedFilePropertyChanged));
        public BackgroundPatternBase SelectedFile
        {
            get { return (BackgroundPatternBase)GetValue(SelectedFileProperty); }
            private set { SetValue(SelectedFileProperty, value); }
        }

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(BackgroundPatternSettingsControl),
            new UIPropertyMetadata(false));
        private bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// The dependency property system calls this only when the value really changes. Setting
        /// null while the value is already null therefore raises no event.
        /// </summary>
        private static void OnSelectedFilePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            BackgroundPatternSettingsControl browserPane = obj as BackgroundPatternSettingsControl;
            BackgroundPatternBase selectedFile = (BackgroundPatternBase)e.NewValue;
            // IsSelected always mirrors whether a pattern is held.
            browserPane.IsSelected = (selectedFile != null);
            browserPane.SelectedFilePropertyChanged?.Invoke(browserPane, new EventArgs());

            browserPane.PropertyChanged?.Invoke(browserPane, IsDeletePatternEnabledChangedEventArgs);
        }

        public static readonly DependencyProperty ZoomScaleIndexProperty =
            DependencyProperty.Register("ZoomScaleIndex", typeof(int), typeof(BackgroundPatternSettingsControl),
            new UIPropertyMetadata(0, OnZoomScaleIndexChanged));

        /// <summary>
        /// The argument objects are built once and reused for every notification.
        /// </summary>
        private static readonly System.ComponentModel.PropertyChangedEventArgs ScaleSliderVisibilityChangedEventArgs
            = new System.ComponentModel.PropertyChangedEventArgs("ScaleSliderVisibility");
        private static readonly System.ComponentModel.PropertyChangedEventArgs IsDeletePatternEnabledChangedEventArgs
            = new System.ComponentModel.PropertyChangedEventArgs("IsDeletePatternEnabled");

        /// <summary>
        /// Collapsed only while the first category is selected. Before BackgroundCategoryView
        /// exists, the ?. yields null, null == 0 is false, and the result is Visible.
        /// </summary>
        public System.Windows.Visibility ScaleSliderVisibility
        {
            get
            {
                if (BackgroundCategoryView?.SelectedIndex == 0)
                {
                    return System.Windows.Visibility.Collapsed;
                }
                return System.Windows.Visibility.Visible;
            }
        }

        private int ZoomScaleIndex
        {
            get { return (int)GetValue(ZoomScaleIndexProperty); }
            set { SetValue(ZoomScaleIndexProperty, value); }
        }

        private static void OnZoomScaleIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        private EPPlus.Data.BackgroundPatternCategoryManager _bgPatternCategoryManager;

        /// <summary>
        /// True whenever the pattern list has a selected row. It has no change notification of its
        /// own.
        /// </summary>
        public bool IsDeletePatternEnabled
        {
            get { return BgPatternListBox.SelectedIndex != -1; }
        }

        public static readonly DependencyProperty IsOriginalPatternSelectedProperty =
            DependencyProperty.Register("IsOriginalPatternSelected", typeof(bool), typeof(BackgroundPatternSettingsControl),
            new UIPropertyMetadata(false));
        private bool IsOriginalPatternSelected
        {
            get { return (bool)GetValue(IsOriginalPatternSelectedProperty); }
            set { SetValue(IsOriginalPatternSelectedProperty, value); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The constructor replaces this empty collection with the manager's root categories.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<BackgroundPatternCategoryData> _categoriesListCollection
            = new System.Collections.ObjectModel.ObservableCollection<BackgroundPatternCategoryData>();

        /// <summary>
        /// -1 means that no category's patterns are bound yet.
        /// </summary>
        private int _currentCategoryIndex = -1;
        private LogUtil _logUtil = LogUtil.GetInstance();

        /// <summary>
        /// SelectionChanged is wired only after ItemsSource is set. The initial load comes from the
        /// Loaded handler instead.
        /// </summary>
        public BackgroundPatternSettingsControl()
        {
            InitializeComponent();

            _bgPatternCategoryManager = BackgroundPatternCategoryManager.GetInstance();

            _categoriesListCollection = _bgPatternCategoryManager.GetRootCategories();
            BackgroundCategoryView.ItemsSource = _categoriesListCollection;
            BackgroundCategoryView.SelectionChanged += CategoryView_CategoryChanged;
        }

        private void CategoryView_CategoryChanged(object sender, RoutedEventArgs e)
        {
            // With no categories the progress panel is hidden and the method returns early, so the
            // scale and delete-state updates below are skipped.
            if (_categoriesListCollection.Count <= 0)
            {
                ProgressPenel.Visibility = Visibility.Hidden;
                return;
            }
            else
            {
                int categoryNum = ((ListBox)sender).SelectedIndex;

                // Nothing is selected. If the first category has subcategories, the pattern list
                // is left empty. Otherwise category 0 is force-loaded and then selected, and
                // setting SelectedIndex raises SelectionChanged again.
                if (categoryNum < 0)
                {
                    if (_categoriesListCollection.Count >= 0
                        && _categoriesListCollection.ElementAt(0).HasSubCategories)
                    {
                        BgPatternListBox.ItemsSource = null;
                        ProgressPenel.Visibility = Visibility.Hidden;
                        BackgroundCategoryView.SelectedIndex = -1;
                        _currentCategoryIndex = -1;
                    }
                    else
                    {
                        UpdateBgPatternListBox(0, true);
                        BackgroundCategoryView.SelectedIndex = 0;
                        _currentCategoryIndex = 0;
                    }
                }
                else
                {
                    EPPlus.Data.BackgroundPatternCategoryData patternCategoty = _categoriesListCollection.ElementAt(categoryNum);
                    // Not forced, so choosing the category that is already bound leaves the list
                    // as it is.
                    UpdateBgPatternListBox(categoryNum, false);
                }
            }

            // 拡大縮小の可否
            EPPlus.Data.BackgroundPatternCategoryData currentData = _categoriesListCollection.ElementAt(BackgroundCategoryView.SelectedIndex);
            // Only categories of type Original set this flag.
            if (currentData.Type == Data.BackgroundPatternCategoryData.PatternType.Original)
            {
                IsOriginalPatternSelected = true;
            }
            else
            {
                IsOriginalPatternSelected = false;
            }
            this.PropertyChanged?.Invoke(this, ScaleSliderVisibilityChangedEventArgs);
            this.PropertyChanged?.Invoke(this, IsDeletePatternEnabledChangedEventArgs);
        }

        /// <summary>
        /// Returns false and does nothing when categoryNum is already bound, unless updateForcibly
        /// is set. The callers ignore the return value.
        /// </summary>
        private bool UpdateBgPatternListBox(int categoryNum, bool updateForcibly)
        {
            if (!updateForcibly && categoryNum == _currentCategoryIndex)
            {
                return false;
            }
            // The list is unbound before the category's collection is rebuilt, so it never shows a
            // stale collection.
            BgPatternListBox.ItemsSource = null;

            _currentCategoryIndex = categoryNum;
            ResetListBoxScrollPos();

            Data.BackgroundPatternCategoryData currentCategory;

            currentCategory = _categoriesListCollection.ElementAt(categoryNum);
            ProgressPenel.Visibility = Visibility.Visible;
            // The pattern collection is rebuilt from the category's type and id on every load and
            // stored on the category object.
            currentCategory.BgPatternFiles = Data.BackgroundPatternCollection.Create(currentCategory.Type, currentCategory.CategoryId);
            // Stores the view's selected index, not categoryNum. When called from the no-selection
            // path before row 0 is selected, this is still -1, so the caller sets 0 afterward.
            _currentCategoryIndex = BackgroundCategoryView.SelectedIndex;
            ProgressPenel.Visibility = Visibility.Hidden;
            BgPatternListBox.ItemsSource = currentCategory.BgPatternFiles;

            return true;
        }

        private void ResetListBoxScrollPos()
        {
            // The ScrollViewer inside the ListBox template is null until that template exists, so
            // the ?. skips the call in that case.
            ScrollViewer findedContent = VisualUtil.FindVisualChild<ScrollViewer>(BgPatternListBox);
            findedContent?.ScrollToHome();
        }

        /// <summary>
        /// A double-click runs the Open action with null arguments.
        /// </summary>
        private void BgPatternListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenButton_Click(null, null);
        }

        private void BgPatternListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a non-null item updates SelectedFile. Clearing the list selection keeps the
            // previously held pattern and only disables delete.
            Data.BackgroundPatternBase backgroundFile = (sender as System.Windows.Controls.ListBox).SelectedItem as BackgroundPatternBase;
            if (backgroundFile != null)
            {
                SelectedFile = backgroundFile;
            }

            this.PropertyChanged?.Invoke(this, IsDeletePatternEnabledChangedEventArgs);
        }

        private void BgPatternListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.CorrectScrollPosition(BgPatternListBox);
        }

        /// <summary>
        /// Public so that other list boxes can get the same step. It does nothing when no
        /// ScrollViewer is found.
        /// </summary>
        public void CorrectScrollPosition(ListBox listbox)
        {
            ScrollViewer findedContent = VisualUtil.FindVisualChild<ScrollViewer>(listbox);
            if (findedContent != null)
            {
                findedContent.ScrollToVerticalOffset(findedContent.VerticalOffset);
            }
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Clears SelectedFile, but the row stays selected in the list.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedFile = null;
            this.PropertyChanged?.Invoke(this, IsDeletePatternEnabledChangedEventArgs);
        }

        private void AddPatternButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = EPPlus.Properties.Resources.IDS_IMAGE_SELECTION;
            openFileDialog.Filter = EPPlus.Properties.Resources.IDS_IMAGE_FILE
                + AppConfig.AdditionalPhotoFileExtFilter;
            openFileDialog.InitialDirectory = AppConfig.GetDefaultPhotoDialogDir();
            // ShowDialog returns a bool?, and only true continues. A canceled dialog goes straight
            // to the notification at the end.
            bool? result = openFileDialog.ShowDialog();
            if (result == true)
            {
                // Remembers the chosen folder as the starting folder for the next dialog.
                AppConfig.SetDefaultPhotoDialogDir(System.IO.Path.GetDirectoryName(openFileDialog.FileName));

                string destinationDirPath = System.IO.Path.Combine(
                        Data.UpdateInfoManager.GetInstance().TemplatesBaseDir,
                        AppConfig.CustomDataDirName,
                        AppConfig.CustomBackgroundDirName);

                // GetFileName strips the source folder, so the copy goes straight into the custom
                // background folder under its own name.
                string sourceFilename = System.IO.Path.GetFileName(openFileDialog.FileName);
                string destinationPath = System.IO.Path.Combine(
                        Data.UpdateInfoManager.GetInstance().TemplatesBaseDir,
                        AppConfig.CustomDataDirName,
                        AppConfig.CustomBackgroundDirName,
                        sourceFilename);

                // Each failure in this block throws: the path check, an image the size check
                // rejects, or a copy that fails. A file that already exists with the same name
                // makes File.Copy throw. The catch only logs, and the list is not reloaded.
                try
                {
                    // 指定されたディレクトリ外のファイルを変更することはできません。
                    if (!destinationPath.StartsWith(destinationDirPath, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Exception();
                    };

                    // 互換性のある背景パターンかチェック
                    Size refSize, documentSize;
                    // When the size check fails, the user sees an alert first. The throw then
                    // skips the copy.
                    if (!ImageUtil.GetImageSize(openFileDialog.FileName, 0, out refSize, out documentSize))
                    {
                        MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A14);
                        throw new Exception();
                    }

                    // ファイル移設
                    System.IO.File.Copy(openFileDialog.FileName, destinationPath);

                    // Forced, because the same category is bound but its folder has changed.
                    int index = BackgroundCategoryView.SelectedIndex;
                    // リストビュー更新
                    UpdateBgPatternListBox(index, true);
                }
                catch (Exception ex)
                {
                    _logUtil.I(ex.ToString());
                }
            }

            this.PropertyChanged?.Invoke(this, IsDeletePatternEnabledChangedEventArgs);
        }

        /// <summary>
        /// Only OriginalBackgroundPattern items can be deleted. For any other item the method
        /// returns early without raising a notification.
        /// </summary>
        private void DeletePatternButton_Click(object sender, RoutedEventArgs e)
        {
            // ファイルパスを生成 (フルパス)
            Data.OriginalBackgroundPattern backgroundFile = SelectedFile as Data.OriginalBackgroundPattern;
            if (backgroundFile == null)
            {
                return;
            }

            string dirPath = System.IO.Path.Combine(
                    Data.UpdateInfoManager.GetInstance().TemplatesBaseDir,
                    AppConfig.CustomDataDirName,
                    AppConfig.CustomBackgroundDirName);

            // If BgPatternFilePath is rooted, Path.Combine returns it unchanged. The prefix check
            // below then rejects it, because it does not start with dirPath.
            string filePath = System.IO.Path.Combine(
                    Data.UpdateInfoManager.GetInstance().TemplatesBaseDir,
                    AppConfig.CustomDataDirName,
                    AppConfig.CustomBackgroundDirName,
                    backgroundFile.BgPatternFilePath);

            try
            {
                // 指定されたディレクトリ外のファイルを変更することはできません。
                if (!filePath.StartsWith(dirPath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception();
                };

                // ファイル削除
                System.IO.File.Delete(filePath);
                // Cleared before the reload, so SelectedFile never refers to the deleted file.
                SelectedFile = null;

                int index = BackgroundCategoryView.SelectedIndex;
                // リストビュー更新
                UpdateBgPatternListBox(index, true);

            }
            catch (Exception ex)
            {
                _logUtil.I(ex.ToString());
            }

            this.PropertyChanged?.Invoke(this, IsDeletePatternEnabledChangedEventArgs);
        }

        private void BackgroundPatternSettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
            CategoryView_CategoryChanged(BackgroundCategoryView, null);
        }

        /// <summary>
        /// Setting IsSelected and raising SelectedFilePropertyChanged again covers the case where
        /// SelectedFile was already null. In that case the change callback does not run, yet
        /// listeners are still notified.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            this.SelectedFile = null;
            this.IsSelected = false;
            BgPatternListBox.SelectedIndex = -1;
            this.SelectedFilePropertyChanged?.Invoke(this, new EventArgs());
            this.PropertyChanged?.Invoke(this, IsDeletePatternEnabledChangedEventArgs);
        }

        /// <summary>
        /// Clears only the list row, and only when the held pattern is an original one.
        /// SelectedFile itself keeps its value.
        /// </summary>
        public void UnselectOriginalBackgroundPattern()
        {
            if (this.SelectedFile is EPPlus.Data.OriginalBackgroundPattern)
            {
                BgPatternListBox.SelectedIndex = -1;
                this.PropertyChanged?.Invoke(this, IsDeletePatternEnabledChangedEventArgs);
            }
        }

        /// <summary>
        /// Marks every key as handled at the preview stage, so no key press reaches the lists or
        /// buttons inside this control.
        /// </summary>
        private void BackgroundPatternSettingsControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// Picks the item template for the pattern list from the scale index that ScaledListBoxBehavior
    /// stores on the enclosing ListBox.
    /// </summary>
    internal class BgPatternItemTemplateSelector : ScaledItemTemplateSelector
    {
        public DataTemplate[] SolidColorTemplates { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            System.Windows.Controls.ListBox view
                = VisualUtil.FindVisualParent<System.Windows.Controls.ListBox>(container);
            if (view != null)
            {
                int index = ScaledListBoxBehavior.GetScaleIndex(view);
                // Clamps the index to the template array. For example, with 3 templates, 5 becomes
                // 2 and -1 becomes 0.
                index = index < 0 ? 0 : (index >= Templates.Length ? Templates.Length - 1 : index);

                // An exact type match: solid color items always use the first solid color
                // template, whatever the scale index.
                if (item.GetType() == typeof(EPPlus.Data.SolidColorBackgroundPattern))
                {
                    return SolidColorTemplates.First();
                }

                return Templates[index];
            }
            // No enclosing ListBox was found, so no template is chosen.
            return null;
        }
    }
}
