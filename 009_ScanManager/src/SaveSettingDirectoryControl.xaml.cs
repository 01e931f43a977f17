/*
 * Code-behind for a folder-picking control that writes the chosen folder path into its
 * SaveSettingsControlViewModel, from either a folder browser dialog or the directory combo box. It
 * also records which combo entry the mouse is over.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using ScanManager.Properties;
using System;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ScanManager
{
    /// <summary>
    /// SaveSettingDirectoryControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SaveSettingDirectoryControl : UserControl
    {
        /// <summary>
        /// The setter replaces the model and the DataContext together, so the XAML bindings and the
        /// handlers here use the same instance.
        /// </summary>
        public SaveSettingsControlViewModel ViewModel
        {
            get
            {
                return viewModel;
            }
            set
            {
                viewModel = value;
                DataContext = viewModel;
            }
        }
        SaveSettingsControlViewModel viewModel = new SaveSettingsControlViewModel();

        public SaveSettingDirectoryControl()
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// The target folder changes only when the dialog returns OK; cancelling leaves it as it
        /// was.
        /// </summary>
        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            using (CommonOpenFileDialog ofd = new CommonOpenFileDialog())
            {
                ofd.IsFolderPicker = true;
                if (ofd.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    ViewModel.TargetFolder = ofd.FileName;
                }
            }
        }

        /// <summary>
        /// Fires on every mouse move over an entry, so the hovered item follows the pointer while
        /// the list is open.
        /// </summary>
        private void ComboBoxItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var comboItem = (sender as ComboBoxItem);
            if (comboItem != null)
            {
                var dirItem = comboItem.Content as SaveSettingsControlViewModel.DirectoryFileComboItem;
                if (dirItem != null)
                {
                    viewModel.DirectoryHoveringComboItem = dirItem;
                }
            }
        }

        /// <summary>
        /// Opens the drop-down list as soon as the combo box receives focus.
        /// </summary>
        private void ComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as ComboBox).IsDropDownOpen = true;
        }

        private void DirCombo_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Uses the selected item's ToString as the folder path; clearing the selection leaves the
        /// target folder unchanged.
        /// </summary>
        private void DirCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DirCombo.SelectedItem != null)
            {
                ViewModel.TargetFolder = DirCombo.SelectedItem.ToString();
            }
        }

        private void DirCombo_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void DirCombo_DropDownClosed(object sender, EventArgs e)
        {
            // リストのホバリングアイテムをリセット
            ViewModel.DirectoryHoveringComboItem = ViewModel.SelectedDirectoryComboItem;
        }
    }
}
