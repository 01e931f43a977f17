using System.Windows;
using EPPlus.Views;

namespace EPPlus.Dialog
{
    /// <summary>
    /// Picks the photos for the editor's automatic layout; they are kept in SelectedImageItems
    /// and DialogResult is true on OK.
    /// </summary>
    public partial class SelectFileWindow : Window
    {
        public SelectFileWindow()
        {
            InitializeComponent();
            Title = Properties.Resources.IDS_SELECT_PHOTO;
            ImageSelectView.AddImageButton.Click += (sender, e) => SelectFilePage.SelectImageFiles(ImageSelectView);
            ImageSelectView.CloseButton.Click += (sender, e) => DialogResult = false;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
