/*
 * Shows the MYOB connection settings tab and drives login and logout for two targets. The first is
 * MYOB online, reached through an access token and a company file list held in MyObConfig. The
 * second is AppGlobalSettings, which holds the desktop AccountRight company file. The control is
 * its own DataContext, so XAML bindings read IsLogin, IsLogin_AccountRight, CompanyName,
 * SelectedCompany and CompanyName_Desktop, and the handlers raise PropertyChanged after each
 * change. LoadSetting runs from the constructor; it restores or clears the saved online selection,
 * then checks the desktop install before keeping or wiping the desktop settings.
 */
using DralaNia.MYOB;
using DralaNia.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
namespace DralaNia.View
{
    /// <summary>
    /// AppSetting_MyobCtrl.xaml の相互作用ロジック
    /// </summary>
    public partial class AppSetting_MyobCtrl : AppSetting_BaseTabCtrl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Filled from the config singleton when the control is built, before LoadSetting reads the
        /// XML file, so it holds whatever list the singleton had then; LoadSetting and login
        /// replace it through CompanyName.
        /// </summary>
        List<MyObUploadHelper.CompanyInfo> companyName = MyObConfig.Instance.CompanyNameList;
        private string companyName_Desktop;
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Not created in this class; the online login handler dereferences it, so a
        /// ProgressViewModel must be assigned before that button is used.
        /// </summary>
        public ProgressViewModel _progress;
        public AppSetting_MyobCtrl()
        {
            InitializeComponent();
            LoadSetting();
            DataContext = this;

        }

        /// <summary>
        /// Derived from the token on every read; the empty setter lets two-way bindings attach, and
        /// views refresh only when PropertyChanged names this property.
        /// </summary>
        public bool IsLogin
        {
            get { return !string.IsNullOrEmpty(MyObConfig.Instance.AccessToken); }
            set { }
        }
        /// <summary>
        /// DeleteAccountRightSettings sets the name to an empty string, which this reports as
        /// logged out.
        /// </summary>
        public bool IsLogin_AccountRight
        {
            get { return AppGlobalSettings.Instance.MyobDesktopCompanyName != string.Empty; }
            set { }
        }

        /// <summary>
        /// Load Setting file
        /// </summary>
        internal async void LoadSetting()
        {
            // Called outside the try, so an exception here leaves LoadSetting before any cleanup.
            MyObConfig.LoadFromXmlFile();
            try
            {
                if (!string.IsNullOrEmpty(MyObConfig.Instance.AccessToken))
                {
                    CompanyName = MyObConfig.Instance.CompanyNameList;
                    var tenant = MyObConfig.Instance.CompanyFile_URI;
                    // Picks the company whose URL matches the saved URI, else the first one; with
                    // URLs A and B and a saved B, B is chosen. An empty list makes CompanyName[0]
                    // throw, and the catch below deletes the setting file. Assigning
                    // SelectedCompany also writes the config back to XML.
                    this.SelectedCompany = CompanyName.FirstOrDefault(a => a.CompanyURL == tenant) ?? CompanyName[0];
                }
                else
                {
                    // Delete setting file when not have token.
                    MyObConfig.DeleteSettingFile();
                }
            }
            catch (Exception)
            {
                // Delete setting file when exception.
                MyObConfig.DeleteSettingFile();
            }

            // The desktop check runs after the online block whatever that block did, since the two
            // logins are independent.
            try
            {
                // MyOB account right login
                MyobDesktopUtility MyobDesktop = new MyobDesktopUtility();
                // Without a desktop install, any saved desktop company is wiped so the tab shows
                // no connection.
                if (!await MyobDesktop.IsExistMyobAsync())
                {
                    DeleteAccountRightSettings();
                    return;
                }

                // MYOB AccountRight 2020.2 or 2020.3 but not have SQL Server Compact 3.5
                if (MyobDesktop.IsInstalledRequiredObject("MYOB AccountRight 2020.2") || MyobDesktop.IsInstalledRequiredObject("MYOB AccountRight 2020.3"))
                {
                    // AccountRight 2020.2 and 2020.3 need SQL Server Compact 3.5; without it the
                    // saved desktop settings are cleared.
                    if (!MyobDesktop.IsInstalledRequiredObject("Microsoft SQL Server Compact 3.5"))
                    {
                        DeleteAccountRightSettings();
                        return;
                    }
                }

                // A null name means no desktop company was ever saved, so the settings are reset
                // to empty values.
                if (AppGlobalSettings.Instance.MyobDesktopCompanyName != null)
                {
                    CompanyName_Desktop = AppGlobalSettings.Instance.MyobDesktopCompanyName;

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLogin_AccountRight)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName_Desktop)));
                }
                else
                {
                    DeleteAccountRightSettings();
                }
            }
            catch (Exception)
            {
                DeleteAccountRightSettings();
            }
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

        /// <summary>
        /// Button of connecting MYOB Online company file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void LoginOnlineButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shows an indeterminate busy indicator with a cancel button whose token is passed
                // to LoginAsync.
                Progress.IsBusy = true;
                Progress.IsIndeterminateProgress = true;
                Progress.ProgressTitle = "Processing...";
                Progress.ShowCancelButton = true;


                using (MyobUploadController ctrl = new MyobUploadController())
                {
                    // After LoginAsync returns, the list is read back from
                    // MyObConfig.Instance.CompanyNameList.
                    await ctrl.LoginAsync(Progress.CancelToken.Token);
                    CompanyName = MyObConfig.Instance.CompanyNameList;
                    // An existing selection is kept; only a first login picks the first company.
                    if (this.SelectedCompany == null)
                    {
                        if (CompanyName == null || CompanyName.Count == 0)
                        {
                            // No company files is handled the same as a user cancel, so the catch
                            // below clears the token and setting file.
                            throw new OperationCanceledException();
                        }

                        this.SelectedCompany = CompanyName[0];
                    }

                }
                Progress.IsBusy = false;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLogin)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName)));

            }
            catch (OperationCanceledException)
            {
                // Clearing the token in memory as well makes IsLogin read false, even without the
                // notification.
                MyObConfig.DeleteSettingFile();
                MyObConfig.Instance.AccessToken = string.Empty;
            }
            // Reached on both the success and cancel paths, so the busy overlay is always hidden
            // after those.
            Progress.IsBusy = false;
        }

        private void LogoutOnlineButtonClick(object sender, RoutedEventArgs e)
        {
            MyobUploadController.Logout();

            // Index -1 leaves the combo box with no company shown after logout.
            ComboBox_CompanyName.SelectedIndex = -1;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLogin)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName)));
        }

        private void LogoutOnlineButtonClick_AccountRight(object sender, RoutedEventArgs e)
        {
            // The controller is disposed once logout and the UI refresh are done.
            using (MyobSendController ctrl = new MyobSendController())
            {
                ctrl.Logout();

                TextBox_CompanyName.Text = string.Empty;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLogin_AccountRight)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName_Desktop)));

            }
        }

        /// <summary>
        /// Connect MYOB Account right company file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void LoginButtonClick_AccountRight(object sender, RoutedEventArgs e)
        {
            // Stops before any install check; the connect button stays disabled for the rest of
            // this control's life.
            if (!IsAvailableOS())
            {
                System.Windows.MessageBox.Show("This program does not support the current operating system.",
                DralaNia.Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ConnectButton_AccountRight.IsEnabled = false;
                return;
            }

            MyobDesktopUtility MyobDesktop = new MyobDesktopUtility();
            if (!await MyobDesktop.IsExistMyobAsync())
            {
                System.Windows.MessageBox.Show(DralaNia.Properties.Resources.ErrorMessage_Export_MyobDesktop_NotInstalled,
                    DralaNia.Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ConnectButton_AccountRight.IsEnabled = false;
                return;
            }
            // MYOB AccountRight 2020.2 or 2020.3
            if (MyobDesktop.IsInstalledRequiredObject("MYOB AccountRight 2020.2") || MyobDesktop.IsInstalledRequiredObject("MYOB AccountRight 2020.3"))
            {
                // When SQL Server Compact 3.5 is missing, the handler returns with no dialog and
                // leaves the connect button enabled.
                if (!MyobDesktop.IsInstalledSQLCompact35())
                {
                    ConnectButton_AccountRight.IsEnabled = true;
                    return;
                }
            }

            // ShowDialog blocks until the login window closes; the company name is then read back
            // from AppGlobalSettings, whatever the dialog left there.
            MyobDesktopLoginWindow window = new MyobDesktopLoginWindow();
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();

            CompanyName_Desktop = AppGlobalSettings.Instance.MyobDesktopCompanyName;
            TextBox_CompanyName.Text = CompanyName_Desktop;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLogin_AccountRight)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName_Desktop)));
        }
        public bool IsAustralia { get { return App.IsAustraliaRegion || App.IsNewZealandRegion; } }
        private MyObUploadHelper.CompanyInfo selectedCompany;
        public MyObUploadHelper.CompanyInfo SelectedCompany
        {
            get
            {
                return selectedCompany;
            }
            set
            {
                // Every assignment, null included, writes the URI and old-Essentials flag to
                // MyObConfig and saves the XML file; null stores a null URI and false.
                selectedCompany = value;
                MyObConfig.Instance.CompanyFile_URI = selectedCompany?.CompanyURL;
                MyObConfig.Instance.IsOldEssentials = (SelectedCompany?.IsOldEssentials ?? false);
                MyObConfig.SaveToXmlFile();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedCompany)));
            }
        }

        public List<MyObUploadHelper.CompanyInfo> CompanyName
        {
            get
            {
                return companyName;
            }
            set
            {
                companyName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName)));
            }
        }
        public string CompanyName_Desktop
        {
            get
            {
                return companyName_Desktop;
            }
            set
            {
                companyName_Desktop = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompanyName_Desktop)));
            }
        }
        /// <summary>
        /// Determine whether the operating system is supported (Windows 7 and the 6.x versions below it are not)
        /// </summary>
        /// <returns></returns>
        private bool IsAvailableOS()
        {
            OperatingSystem os = Environment.OSVersion;
            // Rejects only NT versions at or below 6 with minor 0 or 1: 6.1 and 6.0 give false,
            // 6.2 and 6.3 give true, and 10.0 skips the check and gives true.
            if ((os.Platform == PlatformID.Win32NT) && (os.Version.Major <= 6))
            {
                if (os.Version.Minor > 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Delete setting of MYOB Account right.
        /// </summary>
        private void DeleteAccountRightSettings()
        {
            // Seetting of MYOB company file information
            AppGlobalSettings.Instance.MyobDesktopCompanyName = string.Empty;
            // The URI and credentials are blanked with the name so no partial desktop login
            // remains.
            AppGlobalSettings.Instance.MyobDesktopCompanyURI = string.Empty;
            AppGlobalSettings.Instance.MyobDesktop_Username = string.Empty;
            AppGlobalSettings.Instance.MyobDesktop_Password = string.Empty;
        }
    }
}
