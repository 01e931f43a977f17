using System.IO;
using System.Windows;
using EPPlus.Data;
using EPPlus.UI;
using EPPlus.Util;
using Microsoft.Win32;

namespace EPPlus.Views
{
    /// <summary>
    /// Start of a photo print: the user picks the photos (kept in SelectedImageItems), and Next
    /// lays them out on the photo print template.
    /// </summary>
    public partial class SelectFilePage : PageBase
    {
        public SelectFilePage()
        {
            InitializeComponent();
            ImageSelectView.AddImageButton.Click += (sender, e) => SelectImageFiles(ImageSelectView);
            ImageSelectView.CloseButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Lets the user pick photo files and adds them to the selected images; the folder is
        /// remembered for the next time.
        /// </summary>
        internal static void SelectImageFiles(ImageSelectView imageSelectView)
        {
            var dlg = new OpenFileDialog
            {
                Title = Properties.Resources.IDS_IMAGE_SELECTION,
                Filter = Properties.Resources.IDS_IMAGE_FILE + AppConfig.PhotoFrameFileExtFilter,
                InitialDirectory = AppConfig.GetDefaultPhotoDialogDir(),
                Multiselect = true,
            };
            if (dlg.ShowDialog() == true)
            {
                foreach (string fileName in dlg.FileNames)
                {
                    imageSelectView.AddListBoxImage(fileName);
                }
                Properties.Settings.Default.PhotoDialogDir = Path.GetDirectoryName(dlg.FileName);
                Properties.Settings.Default.Save();
                imageSelectView.ScrollIntoEndView();
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.NavigationHomeToEditContentPageCommand.Execute(TemplateCategoryManager.GetPhotoPrintTemplatePath(), this);
        }
    }
}
