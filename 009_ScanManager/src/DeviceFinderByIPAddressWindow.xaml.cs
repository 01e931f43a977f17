/*
 * Shows a dialog where the user picks a scanner display name from a supplied list and enters an
 * IPv4 address. The constructor fills the list, preselects the previous scanner when it appears in
 * the list, and prefills the address. The text box handlers reject typed or pasted text that
 * contains anything other than digits and dots. The caller reads SelectedScanner and Address once
 * the OK or Cancel handler has set the dialog result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using ScanManager;
using System.ComponentModel;
using System.Windows.Media.Effects;
using System.Text.RegularExpressions;

namespace ScanManager
{
    public class OKButtonConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns true only when the first bound value is non-null and the second is a non-empty
        /// string; a non-string second value counts as empty because the as cast yields null. At
        /// least two values are required, or the indexing throws.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (values[0] != null && !string.IsNullOrEmpty(values[1] as string));
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// DeviceFinderByIPAddressWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class DeviceFinderByIPAddressWindow : Window
    {
        public string SelectedScanner
        {
            get
            {
                // With nothing selected the getter yields an empty string rather than null.
                if(scannerList.SelectedItem != null)
                {
                    return (string)scannerList.SelectedValue;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                scannerList.SelectedValue = value;
            }
        }

        public string Address { get; set; }

        public DeviceFinderByIPAddressWindow(
            List<string> supportDispNameList, string deviceName, string address)
        {
            this.InitializeComponent();
            this.DataContext = this;

            foreach(string target in supportDispNameList)
            {
                this.scannerList.Items.Add(target);

            }
            // A previous name that is not in the supplied list is ignored, leaving the list with
            // no selection.
            if (!String.IsNullOrEmpty(deviceName) &&
                supportDispNameList.Contains(deviceName))
            {
                // ユーザが前回選択を キャラシで選択していた場合は そのスキャナを選択する 
                // サポートしていないスキャナは前回使用したスキャナを選べるが 常にスキャンエラーになる
                scannerList.SelectedValue = deviceName;
            }
            // A null or empty address leaves Address unset, which is null for a new window.
            if (!String.IsNullOrEmpty(address))
            {
                this.Address = address;
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ValidationIPv4TextBox(object sender, TextCompositionEventArgs e)
        {
            // Handled is set when the typed text contains any character other than a digit or dot,
            // which blocks that input; only characters are checked, so text like 999..1 still gets
            // through.
            var regex = new Regex("[^0-9.]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void IPv4TextBox_ValidationPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Pasted text must consist only of digits and dots, or the paste is cancelled; an
            // empty string matches the pattern and is allowed.
            if (!Regex.IsMatch(e.DataObject.GetData(typeof(string)) as string, "^[0-9.]*$"))
            {
                e.CancelCommand();
            }
        }
    }
}
