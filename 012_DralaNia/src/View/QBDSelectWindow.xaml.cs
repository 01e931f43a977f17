/*
 * Lets the user pick a QuickBooks company file (.qbw), starting from the path stored in
 * AppGlobalSettings and writing the chosen path back only when OK is pressed; CanOpen tells the
 * bindings whether a path has been entered.
 */
using System.ComponentModel;
using System.Windows;

namespace DralaNia.View
{
    public partial class QBFileOpenWindow : Window, INotifyPropertyChanged
    {
        private string _filename;

        public event PropertyChangedEventHandler PropertyChanged;


        public QBFileOpenWindow()
        {
            InitializeComponent();

            this.DataContext = this;

            this.FileName = AppGlobalSettings.Instance.QBCompanyFile;
        }

        public string FileName
        {
            get { return _filename; }
            set
            {
                _filename = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FileName)));
                // CanOpen is derived from FileName, so its change is announced here too.
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanOpen)));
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

            // Only a confirmed choice replaces FileName; cancelling keeps the previous path.
            if (dlg.ShowDialog() == true)
            {
                this.FileName = dlg.FileName;
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            AppGlobalSettings.Instance.QBCompanyFile = this.FileName;
            // Setting DialogResult closes a window shown with ShowDialog.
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
                // True only for a non-null, non-empty path; a null FileName gives null, which
                // compares as false.
                return this.FileName?.Length > 0;
            }
        }
    }
}
