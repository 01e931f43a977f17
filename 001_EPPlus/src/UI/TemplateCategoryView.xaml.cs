using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// The category list of one level of the category tree. The owner keeps the path of category
    /// ids on this view's stack (the root is ""), fills ItemsSource with the level's categories and
    /// answers CategoryChanged (the user picked a category) and CategoryBacked (the user went back
    /// to the parent level).
    /// </summary>
    public partial class TemplateCategoryView : UserControl
    {
        public static readonly DependencyProperty ParentCategoryNameProperty =
            DependencyProperty.Register("ParentCategoryName", typeof(string), typeof(TemplateCategoryView), new FrameworkPropertyMetadata(null));

        public string ParentCategoryName
        {
            get { return (string)GetValue(ParentCategoryNameProperty); }
            set { SetValue(ParentCategoryNameProperty, value); }
        }

        public event RoutedEventHandler CategoryChanged;
        public event RoutedEventHandler CategoryBacked;

        private readonly Stack<string> _categoryIdStack = new Stack<string>();

        // Selections made through ItemsSource and SelectedIndex are the owner's own and raise no
        // CategoryChanged; only the user's picks do.
        private bool _isSettingSelection;

        public TemplateCategoryView()
        {
            InitializeComponent();
        }

        public IEnumerable ItemsSource
        {
            get { return CategoryListBox.ItemsSource; }
            set
            {
                _isSettingSelection = true;
                CategoryListBox.ItemsSource = value;
                _isSettingSelection = false;
            }
        }

        public int SelectedIndex
        {
            get { return CategoryListBox.SelectedIndex; }
            set
            {
                _isSettingSelection = true;
                CategoryListBox.SelectedIndex = value;
                _isSettingSelection = false;
            }
        }

        public void PushStack(string categoryId)
        {
            _categoryIdStack.Push(categoryId);
            UpdateBackButton();
        }

        public string PopStack()
        {
            string categoryId = _categoryIdStack.Pop();
            UpdateBackButton();
            return categoryId;
        }

        public string PeekStack()
        {
            return _categoryIdStack.Peek();
        }

        public void ScrollToTop()
        {
            VisualUtil.FindVisualChild<ScrollViewer>(CategoryListBox)?.ScrollToTop();
        }

        /// <summary>
        /// The back button shows only below the root level.
        /// </summary>
        private void UpdateBackButton()
        {
            BackButton.Visibility = (_categoryIdStack.Count > 1) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void CategoryListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isSettingSelection && e.AddedItems.Count > 0)
            {
                CategoryChanged?.Invoke(this, new RoutedEventArgs());
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            CategoryBacked?.Invoke(this, new RoutedEventArgs());
        }
    }
}
