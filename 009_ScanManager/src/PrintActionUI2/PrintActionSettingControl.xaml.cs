using Mivolix.Action.Print;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PrintActionUI2
{
    /// <summary>
    /// The print destination's settings: the printer (the default printer at first), the number
    /// of copies and whether the copies are asked for before printing. They are kept in Action,
    /// which the print view prints with and saves.
    /// </summary>
    public partial class PrintActionSettingControl : UserControl, INotifyPropertyChanged
    {
        private PrintActionImpl action;

        public event PropertyChangedEventHandler PropertyChanged;

        public PrintActionSettingControl()
        {
            InitializeComponent();
            Printers = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
            Action = new PrintActionImpl { DriverName = new PrinterSettings().PrinterName };
            DataContext = this;
        }

        /// <summary>The printers installed on this computer.</summary>
        public List<string> Printers { get; }

        public PrintActionImpl Action
        {
            get { return action; }
            set
            {
                action = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PrinterName)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Copies)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowConfirmationScreen)));
            }
        }

        /// <summary>
        /// Another printer drops the driver settings (DEVMODE) kept for the one before.
        /// </summary>
        public string PrinterName
        {
            get { return action?.DriverName; }
            set
            {
                if (action != null && action.DriverName != value)
                {
                    action.DriverName = value;
                    action.DeviceRawData = null;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PrinterName)));
            }
        }

        public int Copies
        {
            get { return action?.Copies ?? 1; }
            set
            {
                if (action != null)
                {
                    action.Copies = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Copies)));
            }
        }

        public bool ShowConfirmationScreen
        {
            get { return action?.ShowConfirmationScreen ?? false; }
            set
            {
                if (action != null)
                {
                    action.ShowConfirmationScreen = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowConfirmationScreen)));
            }
        }

        /// <summary>Printing needs an installed printer.</summary>
        public bool IsEnablePrint()
        {
            return Printers.Count > 0;
        }

        /// <summary>Tells that no printer is installed, with the print action's own text.</summary>
        public void ShowInstalllMessage(Window owner)
        {
            var printResources = new System.Resources.ResourceManager("PrintAction.Properties.Resources", typeof(PrintActionImpl).Assembly);
            MessageBox.Show(owner, printResources.GetString("Message_Error_CannotFindPrinter"), ScanManager.Properties.Resources.String_AppName,
                MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
    }
}
