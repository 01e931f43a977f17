/*
 * Binds the QuickBooks settings page. Online sign-in state and company name come from the
 * QuickBooksConfig singleton, and the desktop company file path comes from AppGlobalSettings. The
 * constructor loads the QuickBooks config from its XML file before setting DataContext, so the
 * first bindings read loaded values. Login and logout go through a QBUploadController and then
 * raise change events for IsLogin and CompanyName, because those properties have no backing fields
 * of their own.
 */
using DralaNia.QuickBooks;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;

namespace DralaNia.View
{
    /// <summary>
    /// AppSetting_QuickbooksCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class AppSetting_QuickbooksCtrl : AppSetting_BaseTabCtrl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string QBO_Connect_IconPath
        {
            get
            {
                return "../../../../Resources/" + DralaNia.Properties.Resources.QBO_Connect_IconName;
            }
        }
        /// <summary>
        /// Signed in means the access token is non-empty. The setter ignores writes.
        /// </summary>
        public bool IsLogin
        {
            get
            {
                return !String.IsNullOrEmpty(QuickBooksConfig.Instance.AccessToken);
            }
            set
            {
                // Nothing.
            }
        }

        /// <summary>
        /// Writes go straight into the global settings, and the change event lets the bound display
        /// update.
        /// </summary>
        public string FileName
        {
            get
            {
                return AppGlobalSettings.Instance.QBCompanyFile;
            }
            set
            {
                AppGlobalSettings.Instance.QBCompanyFile = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileName"));
            }
        }

        /// <summary>
        /// Read live from the config; the setter ignores writes.
        /// </summary>
        public string CompanyName
        {
            get
            {
                return QuickBooksConfig.Instance.CompName;
            }
            set
            {
                // Nothing.
            }
        }

        public AppSetting_QuickbooksCtrl()
        {
            InitializeComponent();
            LoadSetting();
            DataContext = this;
        }

        internal void LoadSetting()
        {
            // Load QuickBooks option.
            QuickBooksConfig.LoadFromXmlFile();
        }

        //Login and logout QB Online function event.
        private void LoginOnlineButtonClick(object sender, RoutedEventArgs e)
        {
            // The controller is disposed right after the call. The events afterwards make the
            // bindings re-read the token and company name.
            using (var qboController = new QBUploadController())
            {
                qboController.Login();

                // Refresh display.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsLogin"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CompanyName"));
            }
        }

        private void LogoutOnlineButtonClick(object sender, RoutedEventArgs e)
        {
            using (var qboController = new QBUploadController())
            {
                qboController.Logout();

                // Refresh display.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsLogin"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CompanyName"));
            }
        }

        private void BrowsCompFileClick(object sender, RoutedEventArgs e)
        {
            // The dialog opens on the current path and does not validate file names.
            var fileOpenDlg = new Microsoft.Win32.OpenFileDialog()
            {
                FilterIndex = 1,
                DefaultExt = ".qbw",
                Filter = "QuickBooks Files (*.QBW)|*.qbw",
                ValidateNames = false,
                Multiselect = false,
            };

            fileOpenDlg.FileName = FileName;

            //Show dialog.
            Nullable<bool> dlgResult = fileOpenDlg.ShowDialog();
            // If the dialog is cancelled, the stored path stays unchanged.
            if (dlgResult == true)
            {
                //Update company file name of display for user.
                FileName = fileOpenDlg.FileName;
            }
        }

        /// <summary>
        /// True when either the Australia or the New Zealand region flag is set.
        /// </summary>
        public bool IsAustralia
        {
            get
            {
                return (App.IsAustraliaRegion == true) || (App.IsNewZealandRegion == true);
            }
        }
    }
}
