/*
 * The window's controls are loaded from the device settings, the save settings file and this
 * computer's stored name. Scanner changes, computer name changes and the survey choice take effect
 * through their own dialogs as soon as those dialogs close. OK writes the destination options, the
 * device settings (when a scanner is set up), the save settings and the global settings, in that
 * order. Cancel writes none of these.
 */
using DocumentCaptureCore;
using System.Windows;

namespace ScanManager
{
    /// <summary>
    /// The application settings: the scanner and its scan settings, this computer's name for
    /// network scanners, the destinations shown (AppSetting_DestionationCtrl), the file names and
    /// save formats (AppSetting_FilenameCtrl, AppSetting_FileSaveCtrl), image enhancement (AppSetting_EnhanceCtrl) and the usage
    /// survey. OK keeps the changes (true); the scanner is changed at once.
    /// </summary>
    public partial class AppSettingView : Window
    {
        private readonly ScanController scanController;

        /// <param name="canChangeDevice">Another scanner may be chosen (not once pages are scanned with this one).</param>
        public AppSettingView(ScanController scanController, bool canChangeDevice)
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            this.scanController = scanController;
            changeScannerButton.IsEnabled = canChangeDevice;
            // The argument is true only when the device capabilities exist and report no photo
            // mode. A missing controller, project or capabilities gives null, which does not equal
            // false, so without a settings file the photo defaults are used.
            fileSaveSetting.SaveSetting = ActionViewModelBase.CreateSaveSetting(scanController?.ProjectManager?.DevCap?.IsSupportPhotoMode == false);
            // Both controls share one object, so prefix edits made in the file name control are
            // saved by the save at OK.
            fileNameSetting.SaveSetting = fileSaveSetting.SaveSetting;
            computerName.Text = ChangeComputerNameWindow.LoadPCUniqueIdOfThisPC();
            ShowScanner();
        }

        public void SetDestinationSettingTabSelected()
        {
            tabControl.SelectedItem = destinationTab;
        }

        private void ShowScanner()
        {
            var settings = scanController?.ProjectManager?.DevSetting;
            scannerName.Text = string.IsNullOrEmpty(scanController?.DriverName) ? Properties.Resources.DEVICE_NONE : scanController.DriverName;
            // Without device settings the three choices are disabled, and since null equals no
            // type, all three are left unchecked.
            scanTypeAuto.IsEnabled = scanTypeCustom.IsEnabled = scanTypeAdvanced.IsEnabled = settings != null;
            scanTypeAuto.IsChecked = settings?.SelectedSettingType == DeviceSettings.ScanSettingType.TYPE_RECOMMEND;
            scanTypeCustom.IsChecked = settings?.SelectedSettingType == DeviceSettings.ScanSettingType.TYPE_CUSTOM;
            scanTypeAdvanced.IsChecked = settings?.SelectedSettingType == DeviceSettings.ScanSettingType.TYPE_ACVANCED;
        }

        private void ChangeScannerButton_Click(object sender, RoutedEventArgs e)
        {
            // ShowScanner then rereads the driver name and the settings, which may now belong to
            // another scanner.
            scanController.ShowDeviceSelecter(null, this, scanController.DriverName, AppGlobalSettings.Instance.LastSelectedScannerAddress, true);
            ShowScanner();
        }

        private void ChangeComputerNameButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ChangeComputerNameWindow { Owner = this };
            if (dialog.ShowDialog() == true)
            {
                computerName.Text = ChangeComputerNameWindow.LoadPCUniqueIdOfThisPC();
            }
        }

        private void UseSurveyButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new UseSurveyConfirmationDialog { Owner = this };
            // Any result other than true, such as Cancel or closing the dialog, turns the survey
            // permission off.
            GoogleAnalytics4Manager.GetInstance().SetPermissionGA(dialog.ShowDialog() == true);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            destinationSetting.SaveActionOptions();
            var settings = scanController?.ProjectManager?.DevSetting;
            if (settings != null)
            {
                // When neither custom nor advanced is checked, including when nothing is checked
                // at all, the recommended type is stored.
                var type = scanTypeCustom.IsChecked == true ? DeviceSettings.ScanSettingType.TYPE_CUSTOM
                    : scanTypeAdvanced.IsChecked == true ? DeviceSettings.ScanSettingType.TYPE_ACVANCED
                    : DeviceSettings.ScanSettingType.TYPE_RECOMMEND;
                if (settings.SelectedSettingType != type)
                {
                    settings.SelectedSettingType = type;
                }
                // The device settings file is written even when the type is unchanged.
                settings.SaveToXmlFile();
            }
            fileSaveSetting.SaveSetting.Save(ApplicationUtility.GetSaveSettingPath());
            AppGlobalSettings.SaveToXmlFile();
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
