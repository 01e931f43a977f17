/*
 * Backs a dialog that starts a trial for the last selected scanner. OK asks LicenseManager to
 * start it and closes with true only on error code 0. Any other code, or Cancel, closes with
 * false.
 */
using DocumentCaptureCore;
using System.Windows;

namespace ScanManager.View
{
    /// <summary>
    /// トライアル期間開始
    /// </summary>
    public partial class StartTrialReceiptManager : Window
    {
        public StartTrialReceiptManager()
        {
            InitializeComponent();
        }

        private async void OK_Button_Click_1(object sender, RoutedEventArgs e)
        {
            ReceiptLicense license = new ReceiptLicense(AppGlobalSettings.Instance.LastSelectedScannerDSName, AppGlobalSettings.Instance.LastSelectedScannerSerialNumber);
            int errorCode = await LicenseManager.Instance.StartTrial(license);
            if (errorCode == 0)
            {
                DialogResult = true;
            }
            else
            {
                DialogResult = false;
            }
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
