/*
 * Lets the user walk a tree of stamp categories and pick a stamp. On first load the root id "" is
 * pushed onto the category view's stack and the root categories are listed. Picking a category
 * with sub-categories pushes its id and lists them, while picking any other category loads its
 * stamps into StampListBox. Going back pops the stack and lists the sub-categories of the id now
 * on top. _categories is set together with the listed level, so the category view's SelectedIndex
 * indexes it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EPPlus.Data;

namespace EPPlus.UI
{
    /// <summary>
    /// The stamp panel of the editor: the stamp categories, the stamps of the chosen category and a
    /// text box for a QR code. Picking a stamp sets SelectedFile and calls OnSelected.
    /// </summary>
    public partial class StampSettingsControl : UserControl
    {
        /// <summary>
        /// May stay null; it is called only when a stamp is actually selected.
        /// </summary>
        public Action OnSelected;

        public StampFile SelectedFile
        {
            get { return StampListBox.SelectedItem as StampFile; }
        }

        /// <summary>
        /// Stays null until the first Loaded, which makes it the flag that keeps a later Loaded
        /// from resetting the navigation.
        /// </summary>
        private StampCategoryManager _stampCategoryManager;
        private ObservableCollection<StampCategoryData> _categories;

        public StampSettingsControl()
        {
            InitializeComponent();

            StampCategoryView.CategoryChanged += StampCategoryView_CategoryChanged;
            StampCategoryView.CategoryBacked += StampCategoryView_CategoryBacked;
            Loaded += StampSettingsControl_Loaded;
        }

        /// <summary>
        /// The stamp catalogue is read when the panel is first shown.
        /// </summary>
        private void StampSettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_stampCategoryManager == null)
            {
                _stampCategoryManager = StampCategoryManager.GetInstance();
                // With one entry on the stack, the category view keeps its back button hidden.
                StampCategoryView.PushStack("");
                ShowCategories(_stampCategoryManager.GetRootCategories());
            }
        }

        /// <summary>
        /// Shows one level of categories and the stamps of its first category, unless that one
        /// holds sub-categories.
        /// </summary>
        private void ShowCategories(ObservableCollection<StampCategoryData> categories)
        {
            _categories = categories;
            StampCategoryView.ItemsSource = categories;
            StampCategoryView.ScrollToTop();
            // Clears the stamps of the level shown before.
            StampListBox.ItemsSource = null;
            if (categories.Any() && !categories.First().HasSubCategories)
            {
                // Setting SelectedIndex through the category view raises no CategoryChanged, so
                // the stamps are loaded here directly.
                StampCategoryView.SelectedIndex = 0;
                ShowStamps(categories.First());
            }
        }

        private void ShowStamps(StampCategoryData category)
        {
            // A fresh StampFileCollection replaces any earlier one each time the category is
            // shown.
            category.StampFiles = new StampFileCollection(category.CategoryId);
            StampListBox.ItemsSource = category.StampFiles;
        }

        private void StampCategoryView_CategoryChanged(object sender, RoutedEventArgs e)
        {
            int index = StampCategoryView.SelectedIndex;
            // SelectedIndex is -1 when nothing is selected.
            if (index < 0 || index >= _categories.Count)
            {
                return;
            }
            StampCategoryData category = _categories[index];
            if (category.HasSubCategories)
            {
                StampCategoryView.PushStack(category.CategoryId);
                StampCategoryView.ParentCategoryName = category.CategoryName;
                ShowCategories(_stampCategoryManager.GetSubCategories(category.CategoryId));
            }
            else
            {
                ShowStamps(category);
            }
        }

        private void StampCategoryView_CategoryBacked(object sender, RoutedEventArgs e)
        {
            StampCategoryView.PopStack();
            // Example: with the stack "", A, the pop removes A and the peek gives "", so the root
            // level is listed again through GetSubCategories.
            string parentId = StampCategoryView.PeekStack();
            StampCategoryView.ParentCategoryName = _stampCategoryManager.GetCategoryName(parentId);
            ShowCategories(_stampCategoryManager.GetSubCategories(parentId));
        }

        private void StampListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Replacing or clearing ItemsSource also raises SelectionChanged with SelectedFile
            // null, so only a real pick reaches OnSelected.
            if (SelectedFile != null)
            {
                OnSelected?.Invoke();
            }
        }
    }
}
