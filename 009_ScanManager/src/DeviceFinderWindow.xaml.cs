using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ScanManager
{
    /// <summary>
    /// Chooses the scanner: one of the scanners of the installed drivers (USB), or one added by
    /// its IP address. The choice is handed to CanSelectDeviceDelegate, which connects to it; the
    /// window closes once that succeeds. Without CanChangeDevice only the scanner already chosen
    /// (deviceName) is offered.
    /// </summary>
    public partial class DeviceFinderWindow : Window
    {
        private const string UsbAddress = "USB";

        public delegate bool CanSelectDevice(Window owner, string name, string address);

        private readonly string deviceName;
        private readonly List<string> deviceNames;

        public DeviceFinderWindow(string deviceName, bool canChangeDevice)
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            this.deviceName = deviceName;

            deviceNames = new DeviceManager().Devices.Select(device => device.DriverInfo.Name).ToList();
            var offered = canChangeDevice || string.IsNullOrEmpty(deviceName)
                ? deviceNames
                : deviceNames.Where(name => name == deviceName).ToList();
            deviceList.ItemsSource = offered;
            deviceList.SelectedItem = offered.Contains(deviceName) ? deviceName : offered.FirstOrDefault();
            noDeviceText.Visibility = offered.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>The address the scanner had before (an IP address for a network scanner).</summary>
        public string PreviusAddress { get; set; }

        public CanSelectDevice CanSelectDeviceDelegate { get; set; }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            if (deviceList.SelectedItem is string name)
            {
                Select(name, UsbAddress, false);
            }
        }

        private void AddByIPAddressButton_Click(object sender, RoutedEventArgs e)
        {
            var address = PreviusAddress == UsbAddress ? null : PreviusAddress;
            var dialog = new DeviceFinderByIPAddressWindow(deviceNames, deviceName, address) { Owner = this };
            if (dialog.ShowDialog() == true)
            {
                Select(dialog.SelectedScanner, dialog.Address, true);
            }
        }

        private void Select(string name, string address, bool byIPAddress)
        {
            if (CanSelectDeviceDelegate?.Invoke(this, name, address) == true)
            {
                DocumentCaptureCore.AppGlobalSettings.Instance.IsLastSelectedScannerAddedByIPAddress = byIPAddress;
                DocumentCaptureCore.AppGlobalSettings.Instance.LastSelectedScannerShowName = name;
                DialogResult = true;
            }
        }
    }
}
