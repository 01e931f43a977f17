/*
 * Collects the options for sending to a QuickBooks desktop company file: the file path, the kind
 * of transaction to create and whether to import after sending. All three start from
 * AppGlobalSettings and are written back there only by OK, so Cancel discards any change.
 */
using System.ComponentModel;
using System.Windows;
using DralaNia.Properties;

namespace DralaNia.View
{
    public partial class QBDSendWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Stored in settings as its int value, so the member order decides how saved numbers are
        /// read back.
        /// </summary>
        public enum SendTarget
        {
            Bill_Bill,          // 請求書
            Bill_Credit,        // 貸方請求書  (売掛金)
            WriteCheck,         // 小切手　小口現金
            CreditCardCharge,   // クレジット
        }

        private string _filename;
        private SendTarget expenceTransaction;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Read once when the window is created; this property raises no change notification.
        /// </summary>
        public bool ImportAfterSend { get; set; } = AppGlobalSettings.Instance.QBD_ImportAfterSend;

        public QBDSendWindow()
        {
            InitializeComponent();

            this.FileName = AppGlobalSettings.Instance.QBCompanyFile;
            // A saved number outside the enum range is still cast without error and gives an
            // unnamed value.
            this.TargetExpenceTransaction = (SendTarget)AppGlobalSettings.Instance.QBD_Target;

            // Set after the initial values, so the bindings attach to the already loaded path and
            // target.
            this.DataContext = this;
        }

        public string FileName
        {
            get { return _filename; }
            set
            {
                _filename = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FileName)));
                // CanOpen depends on FileName, so both changes are announced.
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanOpen)));
            }
        }

        public SendTarget TargetExpenceTransaction
        {
            get { return expenceTransaction; }
            set
            {
                expenceTransaction = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TargetExpenceTransaction)));
            }
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();

            // Filters
            dlg.FilterIndex = 1;
            dlg.DefaultExt = ".qbw";
            dlg.Filter = "QuickBooks Files (*.QBW)|*.qbw";

            // Settings
            dlg.ValidateNames = false;
            dlg.Multiselect = false;

            // 指定されたパスのフォルダが存在すれば、指定フォルダでダイアログを出す。
            // 指定されたファイルが存在すれば、そのファイルの状態でダイアログを出す。
            dlg.FileName = this.FileName;

            if (dlg.ShowDialog() == true)
            {
                this.FileName = dlg.FileName;
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            AppGlobalSettings.Instance.QBCompanyFile = this.FileName;
            // Saved as the enum's int value, matching the cast used in the constructor.
            AppGlobalSettings.Instance.QBD_Target = (int)TargetExpenceTransaction;
            AppGlobalSettings.Instance.QBD_ImportAfterSend = this.ImportAfterSend;
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        public bool CanOpen
        {
            get
            {
                // True only for a non-null, non-empty path; null compares as false.
                return this.FileName?.Length > 0;
            }
        }

    }
}
