/*
 * Backs a dialog that lists scanner licenses and starts a trial on OK. The window is its own
 * DataContext, so LicenseList and GlobalSettingsInst are bound from the XAML. The list starts
 * empty and is replaced once LicenseManager returns, raising PropertyChanged so the view
 * refreshes. OK builds a ReceiptLicense from the last selected scanner's name and serial number,
 * and closes the dialog with true only when StartTrial returns 0. On load the window sends a
 * license-screen event through GoogleAnalytics4Manager and ignores any failure.
 */
using System.Windows;
using System;
using System.Collections.Generic;
using DocumentCaptureCore;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ScanManager.View
{
    /// <summary>
    /// Interaction logic for ReceiptTrialStartCheck.xaml
    /// </summary>
    public partial class ReceiptTrialStartCheck : Window, INotifyPropertyChanged
    {
        private List<ReceiptLicense> _licenseList = new List<ReceiptLicense>();
        public ReceiptTrialStartCheck()
        {
            InitializeComponent();

            this.DataContext = this;

            // The async void call returns to the constructor at its first await, so the window
            // opens with an empty list that is filled later.
            ScannerLicenseListUpdate();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private async void ScannerLicenseListUpdate()
        {
            this.LicenseList = await LicenseManager.Instance.GetScannerLicenseList();
        }

        public AppGlobalSettings GlobalSettingsInst { get { return AppGlobalSettings.Instance; } }

        public List<ReceiptLicense> LicenseList
        {
            get
            {
                return _licenseList;
            }

            set
            {
                _licenseList = value;
                // Raising the change is what makes the binding show the list that arrives after
                // construction.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LicenseList)));
            }
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private async void OK_Button_Click_1(object sender, RoutedEventArgs e)
        {
            ReceiptLicense license = new ReceiptLicense(AppGlobalSettings.Instance.LastSelectedScannerDSName, AppGlobalSettings.Instance.LastSelectedScannerSerialNumber);
            // Zero means success; any other code closes the dialog with false.
            int errorCode = await LicenseManager.Instance.StartTrial(license);
            if(errorCode == 0)
            {
                DialogResult = true;
            }
            else
            {
                DialogResult = false;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Failures while sending analytics are swallowed so they never affect the dialog.
            try
            {
                //Google Analyticsに送る情報を設定
                AnalyticsLicenseInfo sendInfo = new AnalyticsLicenseInfo();
                sendInfo.Model = App.GA_LabelScanner;
                sendInfo.ActionType = GALabel.LICENSE_SHOW_STARTTRIAL;

                //情報を送る
                GoogleAnalytics4Manager googleAnalyticsManager = GoogleAnalytics4Manager.GetInstance();
                googleAnalyticsManager.SendLicense(sendInfo, true);
            }
            catch (Exception)
            {
                //無処理
            }

        }
    }
}
