/*
 * Lets the user pick a correction mode for one photo and previews the result. Each combo box
 * change writes the mode into Result, has ApfManager render a corrected image into a temp file for
 * this dialog (size argument 1024), and loads that file upright into the preview. The temp file is
 * deleted when the window closes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using EPPlus.Data;
using EPPlus.Util;

namespace EPPlus.Dialog
{
    /// <summary>
    /// Chooses the automatic photo correction of one photo, previewing the photo as the
    /// correction engine gives it back. Result holds the chosen correction when DialogResult is
    /// true.
    /// </summary>
    public partial class ColorCorrectionDialog : Window
    {
        private readonly string _filePath;
        /// <summary>
        /// The GUID gives each dialog its own preview path, so two open dialogs never share a file.
        /// </summary>
        private readonly string _previewPath = Path.Combine(Path.GetTempPath(), "EPPlus_apf_preview_" + Guid.NewGuid() + ".jpg");

        public TemplateApfInfo Result { get; private set; }

        public ColorCorrectionDialog(string filePath, TemplateApfInfo apfInfo)
        {
            InitializeComponent();
            Title = Properties.Resources.IDS_COLOR_CORRECTION;
            _filePath = filePath;
            // Result is a new object built from apfInfo, and the combo box edits this one.
            Result = new TemplateApfInfo(apfInfo);

            ModeComboBox.ItemsSource = Enum.GetValues(typeof(TemplateApfInfo.ModeEnum));
            ModeComboBox.SelectedItem = Result.mode;
            // Any error from the delete is swallowed, including the case of a preview that was
            // never written.
            Closed += (sender, e) => { try { File.Delete(_previewPath); } catch { } };
        }

        private void ModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Result.mode = (TemplateApfInfo.ModeEnum)ModeComboBox.SelectedItem;
            using (var apfManager = new ApfManager(_filePath, Result))
            {
                // The old preview is cleared first, so a failed render leaves the preview empty
                // instead of showing the previous mode.
                PreviewImage.Source = null;
                if (apfManager.IsValid && apfManager.CreateApfImageFileForUI(_previewPath, 1024))
                {
                    ushort orientation = ImageUtil.GetImageOrientation(_previewPath);
                    PreviewImage.Source = ImageUtil.GetBitmapImage(_previewPath, orientation, 1024);
                }
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
