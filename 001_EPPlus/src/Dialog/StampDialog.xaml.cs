/*
 * Stamp picker window that walks a tree of categories from StampCategoryManager and lists the
 * stamp files of the chosen leaf category. The category view keeps a stack of category ids.
 * Choosing a category with sub-categories pushes its id and shows its children, and going back
 * pops the stack and shows the children of the id left on top. Whenever the first entry of the new
 * level is a leaf, that entry's stamps are loaded and selected. Selecting a stamp sets
 * SelectedFile, which drives IsSelected; Add and double-click invoke OnSelected, while Open closes
 * with a true result.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using EPPlus.Data;
using EPPlus.UI;
using EPPlus.Util;

namespace EPPlus.Dialog {
    /// <summary>
    /// StampDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class StampDialog : Window {
        /// <summary>
        /// Assign this before the dialog is used: Add and a list double-click invoke it directly.
        /// </summary>
        public Action OnSelected;

        public static readonly DependencyProperty SelectedFileProperty
            = DependencyProperty.Register(
                  "SelectedFile"
                , typeof(StampFile)
                , typeof(StampDialog)
                , new UIPropertyMetadata(null, OnSelectedFilePropertyChanged)
            );
        /// <summary>
        /// The setter is private. Only list selection, a category reload (which resets it to null)
        /// and Cancel change it; every change updates IsSelected through the change callback.
        /// </summary>
        public StampFile SelectedFile
        {
            get { return (StampFile)GetValue(SelectedFileProperty); }
            private set { SetValue(SelectedFileProperty, value); }
        }

        public static readonly DependencyProperty IsSelectedProperty
            = DependencyProperty.Register(
                "IsSelected"
                , typeof(bool)
                , typeof(StampDialog)
                , new UIPropertyMetadata(false)
            );
        /// <summary>
        /// True exactly when SelectedFile is non-null.
        /// </summary>
        private bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        private static void OnSelectedFilePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            StampDialog self = obj as StampDialog;
            StampFile model = (StampFile)e.NewValue;

            self.IsSelected = (model != null);
        }

        public static readonly DependencyProperty ZoomScaleIndexProperty
            = DependencyProperty.Register(
                  "ZoomScaleIndex"
                , typeof(int)
                , typeof(StampDialog)
                , new UIPropertyMetadata(1, OnZoomScaleIndexChanged)
            );
        private int ZoomScaleIndex
        {
            get { return (int)GetValue(ZoomScaleIndexProperty); }
            set { SetValue(ZoomScaleIndexProperty, value); }
        }
        private static void OnZoomScaleIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
        }

        StampCategoryManager _stampCategoryManager;
        /// <summary>
        /// Categories at the current level. When the level changes, this is replaced by a new
        /// collection and the view's ItemsSource is reassigned.
        /// </summary>
        ObservableCollection<StampCategoryData> _categoriesListCollection = new ObservableCollection<StampCategoryData>();
        /// <summary>
        /// Index in _categoriesListCollection whose stamps are shown, or -1 when none are;
        /// UpdateStampListBox compares against it to skip reloading the same category.
        /// </summary>
        int _currentCategoryIndex = -1;


        /// <summary>
        /// Starts at the root categories and pushes an empty id as the bottom of the view's stack;
        /// CategoryBacked later pops this stack and peeks it to find the level to reload.
        /// </summary>
        public StampDialog() {
            InitializeComponent();

            _stampCategoryManager = StampCategoryManager.GetInstance();

            _categoriesListCollection = _stampCategoryManager.GetRootCategories();
            StampCategoryView.ItemsSource = _categoriesListCollection;
            StampCategoryView.PushStack("");

            this.PreviewMouseWheel += TemplateDialog_PreviewMouseWheel;

            StampCategoryView.CategoryChanged += CategoryView_CategoryChanged;
            StampCategoryView.CategoryBacked += CategoryView_CategoryBacked;
        }

        protected override void OnSourceInitialized(EventArgs e) {
            base.OnSourceInitialized(e);

            WindowHelper.RemoveIcon(this);
            WindowHelper.HideMinimizeButton(this);
            WindowHelper.DeleteSystemMenu(this, NativeMethod.Constants.SC_MINIMIZE);
        }

        /// <summary>
        /// With no selection (index below 0), the first entry of the current level decides: if it
        /// has sub-categories the stamp list is cleared, otherwise its stamps load and it becomes
        /// selected. Picking a category with sub-categories descends into it and applies the same
        /// first-entry rule to the new level. Picking a leaf loads its stamps, unless it is the
        /// category already shown.
        /// </summary>
        private async void CategoryView_CategoryChanged(object sender, System.Windows.RoutedEventArgs e) {
            if(_categoriesListCollection.Count <= 0) {
                ProgressPenel.Visibility = Visibility.Collapsed;
                return;
            }

            int selectedIndex = ((StampCategoryView)sender).SelectedIndex;
            if(selectedIndex < 0) {
                if(_categoriesListCollection.Count < 0 ||_categoriesListCollection.ElementAt(0).HasSubCategories) {
                    StampListBox.ItemsSource = null;
                    ProgressPenel.Visibility = Visibility.Collapsed;
                    StampCategoryView.SelectedIndex = -1;
                    _currentCategoryIndex = -1;
                } else {
                    await UpdateStampListBox(0, true);
                    StampCategoryView.SelectedIndex = 0;
                    _currentCategoryIndex = 0;
                }
            } else {
                StampCategoryData selectedCategory = _categoriesListCollection.ElementAt(selectedIndex);
                if (selectedCategory.HasSubCategories) {
                    _categoriesListCollection.Clear();
                    // Pushing this id lets a later back step pop it and return to the level that
                    // contains this category.
                    StampCategoryView.PushStack(selectedCategory.CategoryId);
                    StampCategoryView.ParentCategoryName = selectedCategory.CategoryName;
                    _categoriesListCollection = _stampCategoryManager.GetSubCategories(selectedCategory.CategoryId);
                    StampCategoryView.ItemsSource = _categoriesListCollection;
                    StampCategoryView.ScrollToTop();

                    if(_categoriesListCollection.ElementAt(0).HasSubCategories) {
                        StampListBox.ItemsSource = null;
                        ProgressPenel.Visibility = Visibility.Collapsed;
                        StampCategoryView.SelectedIndex = -1;
                        _currentCategoryIndex = -1;
                    } else {
                        // Forced because _currentCategoryIndex still refers to the previous level,
                        // so index 0 could match it while naming a different category.
                        await UpdateStampListBox(0, true);
                        StampCategoryView.SelectedIndex = 0;
                        _currentCategoryIndex = 0;
                    }
                } else {
                    // Not forced, so picking the category already shown keeps the current list.
                    await UpdateStampListBox(selectedIndex, false);
                }
            }
        }

        /// <summary>
        /// Pops the current level's id, then reloads the children of the id now on top, with that
        /// id's name as the header; e.g. from root, A, B, going back pops B and shows A's children.
        /// The first-entry rule from CategoryChanged then applies.
        /// </summary>
        private async void CategoryView_CategoryBacked(object sender, System.Windows.RoutedEventArgs e) {
            if(_categoriesListCollection.Count <= 0) {
                ProgressPenel.Visibility = Visibility.Collapsed;
                return;
            }

            StampCategoryView.PopStack();
            string parentId = StampCategoryView.PeekStack();
            StampCategoryView.ParentCategoryName = _stampCategoryManager.GetCategoryName(parentId);
            _categoriesListCollection.Clear();
            _categoriesListCollection = _stampCategoryManager.GetSubCategories(parentId);
            StampCategoryView.ItemsSource = _categoriesListCollection;
            StampCategoryView.ScrollToTop();

            if(_categoriesListCollection.ElementAt(0).HasSubCategories) {
                StampListBox.ItemsSource = null;
                ProgressPenel.Visibility = Visibility.Collapsed;
                StampCategoryView.SelectedIndex = -1;
                _currentCategoryIndex = -1;
            } else {
                await UpdateStampListBox(0, true);
                StampCategoryView.SelectedIndex = 0;
                _currentCategoryIndex = 0;
            }
        }

        /// <summary>
        /// Returns false and does nothing when the category is already shown and the call is not
        /// forced. Otherwise it clears the list, the selection and the scroll position, shows the
        /// progress panel and awaits TaskUtil.Delay(100). It then builds a fresh
        /// StampFileCollection for the category, replacing any earlier one, and binds it.
        /// </summary>
        private async Task<bool> UpdateStampListBox(int categoryNum, bool updateForcibly) {
            if(!updateForcibly && (categoryNum == _currentCategoryIndex)) {
                return false;
            }

            StampListBox.ItemsSource = null;

            _currentCategoryIndex = categoryNum;
            SelectedFile = null;

            ResetListBoxScrollPos();

            StampCategoryData categoryData = _categoriesListCollection.ElementAt(categoryNum);

            ProgressPenel.Visibility = Visibility.Visible;
            await TaskUtil.Delay(100);

            categoryData.StampFiles = new StampFileCollection(categoryData.CategoryId);
            // Overwrites the index set above with the view's selection. For forced loads this can
            // still be -1, which the caller corrects by setting both values to 0 after the await.
            _currentCategoryIndex = StampCategoryView.SelectedIndex;

            ProgressPenel.Visibility = Visibility.Collapsed;
            StampListBox.ItemsSource = categoryData.StampFiles;

            return true;
        }


        /// <summary>
        /// A newly loaded category starts at the top instead of at the previous list's offset;
        /// nothing happens if no ScrollViewer is found.
        /// </summary>
        private void ResetListBoxScrollPos() {
            ScrollViewer sv = VisualUtil.FindVisualChild<ScrollViewer>(StampListBox);
            if (sv != null) {
                sv.ScrollToHome();
            }
        }

        /// <summary>
        /// Each Ctrl+wheel event moves ScaleSlider one small step up or down, whatever the size of
        /// the delta. Marking it handled stops the list from also scrolling, while without Ctrl the
        /// wheel behaves normally.
        /// </summary>
        private void TemplateDialog_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) {
                // Increase/Decrease Zoom Level
                if (e.Delta > 0) {
                    Slider.IncreaseSmall.Execute(null, ScaleSlider);
                } else if (e.Delta < 0) {
                    Slider.DecreaseSmall.Execute(null, ScaleSlider);
                }
                e.Handled = true;
            }
        }

        private void StampListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            AddButton_Click(null, null);
        }
        private void StampListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // A null item, from no selection or from a list cleared on reload, makes SelectedFile
            // null and IsSelected false.
            StampFile selectedFile = (sender as ListBox).SelectedItem as StampFile;

            SelectedFile = selectedFile;
        }

        private void StampListBox_SizeChanged(object sender, SizeChangedEventArgs e) {
            CorrectScrollPosition(StampListBox);
        }

        /// <summary>
        /// Does nothing while the list has no ScrollViewer in its visual tree.
        /// </summary>
        public void CorrectScrollPosition(ListBox listbox) {
            ScrollViewer sv = VisualUtil.FindVisualChild<ScrollViewer>(listbox);
            if (sv != null) {
                sv.ScrollToVerticalOffset(sv.VerticalOffset);
            }
        }

        /// <summary>
        /// Without a selection, nothing happens; otherwise the dialog closes with a true result and
        /// SelectedFile is left for the caller to read.
        /// </summary>
        private void OpenButton_Click(object sender, RoutedEventArgs e) {
            if (SelectedFile == null)
                return;

            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Unlike Open, this neither closes the window nor checks SelectedFile.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            OnSelected();
        }

        /// <summary>
        /// Clearing SelectedFile first means a caller reading it after the close sees no stamp;
        /// DialogResult is not set here.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            SelectedFile = null;

            Close();
        }
    }

    class ScaledItemTemplateSelector : DataTemplateSelector {
        public DataTemplate[] Templates { get; set; }
        /// <summary>
        /// Uses the scale index attached to the containing ListBox, clamped to the array bounds:
        /// with three templates, -1 gives Templates[0] and 5 gives Templates[2]. An item outside
        /// any ListBox gets null.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container) {
            ListBox lb = VisualUtil.FindVisualParent<ListBox>(container);
            if (lb != null) {
                int selectedIndex = ScaledListBoxBehavior.GetScaleIndex(lb);
                selectedIndex = ((selectedIndex < 0)
                                ? 0 : ((selectedIndex >= Templates.Length) ? (Templates.Length - 1) : selectedIndex));
                return Templates[selectedIndex];
            }

            return null;
        }
    }
}
