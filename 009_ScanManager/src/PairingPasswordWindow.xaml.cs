/*
 * Prompts for a pairing password, showing a description from resources and a bindable flag for
 * caching the password in memory. OK and Cancel set the dialog result that the caller reads.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ScanManager
{
    /// <summary>
    /// PairingPasswordWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PairingPasswordWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// パスワード説明文
        /// </summary>
        public string PasswordDescription
        {
            get
            {
                // The resource text holds literal backslash-n pairs, which are turned into real
                // line breaks here.
                return ScanManager.Properties.Resources.PAIRING_PASSWORD_DESCRIPTION.Replace(@"\n", Environment.NewLine);
            }
        }

        /// <summary>
        /// パスワードをメモリにキャッシュするか
        /// </summary>
        public bool isCachePassword = false;
        public bool IsCachePassword {
            get
            {
                return isCachePassword;
            }
            set
            {
                isCachePassword = value;
                // Every assignment raises the notification, even when the value does not change.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsCachePassword"));
            }
        }

        public PairingPasswordWindow()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);

            this.DataContext = this;

            // Focus is requested in the constructor, before the window is shown.
            this.passwordTextBox.Focus();
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
