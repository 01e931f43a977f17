/*
 * Backs a modal dialog that collects text for a QR code. The window binds to itself, and QrText
 * holds the edited value. OK is allowed only while that text is non-empty and ends the dialog with
 * DialogResult true, while the close command just closes it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

namespace EPPlus.Dialog
{
    /// <summary>
    /// Interaction logic for QrCodeDialog.xaml
    /// </summary>
    public partial class QrCodeDialog : Window , INotifyPropertyChanged
    {
        private string _qrText;
        public QrCodeDialog()
        {
            InitializeComponent();
            // Binding to the window itself lets the XAML reach QrText without a separate view
            // model.
            DataContext = this;
        }

        public string QrText
        {
            get { return _qrText; }
            set
            {
                if (_qrText != value)
                {
                    _qrText = value;
                    PropertyChanged?.Invoke(this, QrTextChangedEventArgs);
                }
            }
        }
        static readonly PropertyChangedEventArgs QrTextChangedEventArgs = new PropertyChangedEventArgs(nameof(QrText));



        public event PropertyChangedEventHandler PropertyChanged;


        private void OkCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting DialogResult passes acceptance back to the caller of ShowDialog; the close
            // command below leaves it unset.
            DialogResult = true;
            Close();
        }

        private void OkCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Both null and "" disable OK; text made only of spaces still counts as present.
            e.CanExecute = !string.IsNullOrEmpty(QrText);
        }

        private void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}
