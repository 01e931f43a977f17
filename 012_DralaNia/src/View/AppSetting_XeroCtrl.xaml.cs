/*
 * Shows the Xero connection settings tab and handles login, logout and opening the Xero log file.
 * It is its own DataContext, so XAML binds to IsLogin, LoginStatus, CompanyName, SelectedCompany
 * and Progress. Those values come from the XeroConfig singleton, and the handlers raise
 * PropertyChanged after each change. The constructor loads the saved tenant choice first and only
 * then creates the ProgressViewModel that the login handler needs.
 */
using DralaNia.Xero;
using DralaNia.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace DralaNia.View
{
    /// <summary>
    /// AppSetting_XeroCtrl.xaml の相互作用ロジック
    /// </summary>
    public partial class AppSetting_XeroCtrl : AppSetting_BaseTabCtrl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Holds the config list as it was when the control was built; LoadSetting and login
        /// replace it through CompanyName.
        /// </summary>
        List<XEROUploadHelper.CompanyInfo> companyName = XeroConfig.Instance.CompList;
        public ProgressViewModel _progress;
        /// <summary>
        /// Paths relative to the XAML location, for binding the connect and disconnect button
        /// images.
        /// </summary>
        public string Xero_Connect_IconPath { get { return @"../../../../Resources/xero_connect-blue.png"; } }
        public string Xero_DisConnect_IconPath { get { return @"../../../../Resources/xero_disconnect-blue.png"; } }

        public AppSetting_XeroCtrl()
        {
            InitializeComponent();
            LoadSetting();
            DataContext = this;
            // Progress is created after LoadSetting, so the login handler always finds it set.
            this.Progress = new ProgressViewModel { IsIndeterminateProgress = true, ShowCancelButton = true, ProgressTitle = "processing..." };
        }


        public bool IsLogin
        {
            get { return !string.IsNullOrEmpty(XeroConfig.Instance.AccessToken); }
            set { }
        }

        /// <summary>
        /// Changes only when IsLogin does, so every place that notifies IsLogin notifies this too.
        /// </summary>
        public string LoginStatus
        {
            get { return IsLogin ? DralaNia.Properties.Resources.Text_Connected : DralaNia.Properties.Resources.Text_Disconnected; }
            set { }
        }


        /// <summary>
        /// Load Setting file
        /// </summary>
        internal void LoadSetting()
        {
            try
            {
                XeroConfig.LoadFromXmlFile();
                if (!string.IsNullOrEmpty(XeroConfig.Instance.AccessToken))
                {
                    CompanyName = XeroConfig.Instance.CompList;
                    // The tenant id is saved encrypted and decrypted before it is compared. A
                    // missing match selects the first tenant, and an empty list makes
                    // CompanyName[0] throw. That failure and any load failure are swallowed, which
                    // leaves no selection.
                    var tenant = XeroConfig.DecryptString(XeroConfig.Instance.TenantId);
                    this.SelectedCompany = CompanyName.FirstOrDefault(a => a.TenantID == tenant) ?? CompanyName[0];
                }
            }
            catch (Exception)
            {
            }

            // Raised whether or not loading succeeded, so the status text matches the token after
            // load.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLogin)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoginStatus)))           ;
        }
        public ProgressViewModel Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Progress)));
            }
        }

        private async void LoginOnlineButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Progress.IsBusy = true;
                Progress.IsIndeterminateProgress = true;
                Progress.ProgressTitle = "Processing...";
                Progress.ShowCancelButton = true;


                using (XeroUploadController ctrl = new XeroUploadController())
                {
                    await ctrl.LoginAsync(Progress.CancelToken.Token);
                    CompanyName = XeroConfig.Instance.CompList;
                    // A tenant already chosen is kept; only a first login with at least one tenant
                    // selects the first one.
                    if (this.SelectedCompany == null)
                    {
                        if (CompanyName == null || CompanyName.Count == 0)
                            throw new OperationCanceledException();

                        this.SelectedCompany = CompanyName[0];
                    }

                }
            }
            catch (OperationCanceledException)
            {
                // Covers a user cancel and an empty tenant list. Config is reset and the
                // cancellation token is reset too, since a cancelled token stays cancelled.
                XeroConfig.Instance.ResetSetting();
                this.Progress.ResetCancelToken();
            }
            // Raised on both the success and cancel paths so the status text and list follow the
            // current token.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLogin)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoginStatus)))           ;
            Progress.IsBusy = false;
        }

        private async void LogoutOnlineButtonClick(object sender, RoutedEventArgs e)
        {
            using (XeroUploadController ctrl = new XeroUploadController())
            {
                await ctrl.Logout();
                // Cleared only after the awaited logout completes.
                this.ComboBox_CompanyName.SelectedIndex = -1;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLogin)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoginStatus))) ;

            }

        }

        public bool IsAustralia { get { return App.IsAustraliaRegion || App.IsNewZealandRegion; } }
        private XEROUploadHelper.CompanyInfo selectedCompany;
        public XEROUploadHelper.CompanyInfo SelectedCompany
        {
            get
            {
                return selectedCompany;
            }
            set
            {

                selectedCompany = value;
                // Each assignment encrypts and saves the tenant id straight away, and a null
                // selection passes null to EncryptString.
                XeroConfig.Instance.TenantId = XeroConfig.EncryptString(selectedCompany?.TenantID);
                XeroConfig.SaveToXmlFile();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedCompany)));
            }
        }

        public List<XEROUploadHelper.CompanyInfo> CompanyName
        {
            get
            {
                return companyName;
            }
            set
            {
                this.companyName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName)));
            }
        }


        // For open a log file to log view
        static string logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"mivolix\ScanSmart\");
        //XeroReceipt logging.
        static string logPath = Path.Combine(logDir, "xero.log");
        
        // Link click to open log file.
        private void linkClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute lets Windows open the .log file with its associated program,
                // since it is not an executable.
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = logPath,
                    UseShellExecute = true,
                    CreateNoWindow = true,
                    Verb = "open"
                };
                System.Diagnostics.Process.Start(startInfo);
                e.Handled = true;
                
            }
            catch (Exception x)
            {
                // Failures such as a missing log file are shown in a message box instead of
                // escaping the click handler.
                MessageBox.Show(x.Message);
            }
            return;
        }

    }
}
