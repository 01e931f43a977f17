using System.Windows;

namespace ScanManager
{
    /// <summary>
    /// FileNameConfirmationWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class FileNameConfirmationWindow : Window
    {
        public FileNameConfirmationWindow()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            // The XAML binds the three flags to this window's own properties.
            this.DataContext = this;
        }

        /// <summary>
        /// File overwroting confirmation or not
        /// </summary>
        public bool OverwriteFile { get; set; }
        public bool CancelSaving { get; set; }
        /// <summary>
        /// Counter starts selected; the radio buttons share a group, so checking one clears the
        /// others through the two-way bindings.
        /// </summary>
        public bool AddCounter { get; set; } = true;
        public bool ShowOverwriteFile { get; set; } = true;
        
        /// <summary>
        /// ok is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window; it is only allowed when the window was
            // opened with ShowDialog.
            this.DialogResult = true;
        }
    }

}
