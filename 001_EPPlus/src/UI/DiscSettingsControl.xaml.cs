using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// Disc label settings: the printable ring's outside and inside diameters and the print offsets,
    /// in millimetres. Each change is saved to the settings at once and raises PropertyChanged, so
    /// the editor can redraw the disc.
    /// </summary>
    public partial class DiscSettingsControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public DiscSettingsControl()
        {
            InitializeComponent();
        }

        public int OutsideDiameter
        {
            get { return AppConfig.GetDiscOutsideDiameter(); }
            set { AppConfig.SetDiscOutsideDiameter(value); OnPropertyChanged("OutsideDiameter"); }
        }

        public int InsideDiameter
        {
            get { return AppConfig.GetDiscInsideDiameter(); }
            set { AppConfig.SetDiscInsideDiameter(value); OnPropertyChanged("InsideDiameter"); }
        }

        public double VerticalOffset
        {
            get { return AppConfig.GetDiscVerticalOffset(); }
            set { AppConfig.SetDiscVerticalOffset(value); OnPropertyChanged("VerticalOffset"); }
        }

        public double HorizontalOffset
        {
            get { return AppConfig.GetDiscHorizontalOffset(); }
            set { AppConfig.SetDiscHorizontalOffset(value); OnPropertyChanged("HorizontalOffset"); }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void DefaultButton_Click(object sender, RoutedEventArgs e)
        {
            OutsideDiameter = AppConfig.DiscOutsideDiameter_DefaultSize;
            InsideDiameter = AppConfig.DiscInsideDiameter_DefaultSize;
            VerticalOffset = AppConfig.DiscOffset_DefaultValue;
            HorizontalOffset = AppConfig.DiscOffset_DefaultValue;
        }
    }
}
