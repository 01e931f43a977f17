/*
 * Dialog window where the user picks a source to import items from: QuickBooks Online or Desktop,
 * Quicken, Xero, MYOB, or MYOB desktop. Each button handler opens a source-specific selection
 * dialog. When that dialog is confirmed, the handler records Result_ImportType (and QifFilePath
 * for Quicken) and sets DialogResult to true, which closes this window so the caller can read
 * those properties. Every handler except QuickBooks Online and Close opens the receipt database
 * inside a using block and swallows any exception with an empty catch, leaving the window open
 * with no result. The desktop handlers check that the program is installed, and they disable their
 * button while they work.
 */
using System;
using System.Windows;
using DralaNia.MYOB;
using DralaNia.Properties;
using Microsoft.Win32;
using DralaNia.QuickBooksDesktop;
using ReceiptDB;
using System.ComponentModel;

namespace DralaNia.View
{
    /// <summary>
    /// ImportItemView.xaml の相互作用ロジック
    /// </summary>
    public partial class ImportItemView : Window
    {
        /// <summary>
        /// The file path of QIF to import
        /// </summary>
        public string QifFilePath { get; set; } = string.Empty;

        /// <summary>
        /// Import_None is the first member, so it is the default value of Result_ImportType. The
        /// property keeps that value if the user closes the window without confirming a source.
        /// </summary>
        public enum IMPORT_TYPE
        {
            Import_None,
            Import_QuickbooksOnline,
            Import_QuickbooksDesktop,
            Import_Quicken,
            Import_Xero,
            Import_Myob,
            Import_MyobDesktop
        }            

        /// <summary>
        /// Loaded from the global settings when the window is constructed, and written back by the
        /// IsChecked setter.
        /// </summary>
        private bool isChecked = AppGlobalSettings.Instance.IsChecked;
        public ImportItemView()
        {
            InitializeComponent();
            // The window is its own binding source, so the XAML can bind to CanImportQB,
            // IsAustralia and IsChecked.
            this.DataContext = this;
        }

        /// <summary>
        /// Each read creates a new utility and checks for the installation again; the result is not
        /// cached.
        /// </summary>
        public bool CanImportQB
        {
            get
            {
                var utility = new QBDesktopUtility();
                return utility.IsExistQuickBooks();
            }
        }

        /// <summary>
        /// The type of import
        /// </summary>
        public IMPORT_TYPE Result_ImportType { get; set; }

        /// <summary>
        /// Import items of QuickBooks online
        /// </summary>
        private void ImportQuickBooksOnlineButton_Click(object sender, RoutedEventArgs e)
        {
            // This path does not open the receipt database, unlike the other sources.
            var dialog = new QBSelectWindow();
            dialog.Owner = this;
            if (dialog.ShowDialog() == true)
            {
                Result_ImportType = IMPORT_TYPE.Import_QuickbooksOnline;
                DialogResult = true;
            }
        }

        private void ImportXeroButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If opening the database throws, the empty catch below ends the handler with no
                // result and no message to the user.
                using (var receiptDB = new ReceiptDataBase(SpecialPath.ReceiptDBFilePath))
                {
                    if (receiptDB == null)
                    {
                        return;
                    }

                    var dialog = new XeroSelectWindow();
                    dialog.Owner = this;
                    if (dialog.ShowDialog() == true)
                    {
                        Result_ImportType = IMPORT_TYPE.Import_Xero;
                        DialogResult = true;
                    }
                }
            }
            catch
            {
            }
        }

        private void ImportMyobButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var receiptDB = new ReceiptDataBase(SpecialPath.ReceiptDBFilePath))
                {
                    if (receiptDB == null)
                    {
                        return;
                    }

                    var dialog = new MyobSelectWindow();
                    
                    dialog.Owner = this;
                    if (dialog.ShowDialog() == true)
                    {
                        Result_ImportType = IMPORT_TYPE.Import_Myob;
                        DialogResult = true;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// This is an async void event handler, so the try block must wrap the await. An exception
        /// thrown after the await is caught here rather than escaping to the dispatcher.
        /// </summary>
        private async void ImportMyobDesktopButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var receiptDB = new ReceiptDataBase(SpecialPath.ReceiptDBFilePath))
                {
                    if (receiptDB == null)
                    {
                        return;
                    }

                    // The button stays disabled on the unsupported-OS and not-installed exits
                    // below. It is re-enabled only after the selection dialog closes.
                    MyobDesktopImportButton.IsEnabled = false;

                    // Checking support operating systems
                    if (!IsAvailableOS())
                    {
                        System.Windows.MessageBox.Show("This program does not support the current operating system.", DralaNia.Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                        MyobDesktopImportButton.IsEnabled = false;
                        return;
                    }

                    var myobUtility = new MyobDesktopUtility();

                    // The installation check is awaited, so the UI thread is not blocked while it
                    // runs.
                    if (await myobUtility.IsExistMyobAsync() == false)
                    {
                        System.Windows.MessageBox.Show(DralaNia.Properties.Resources.ErrorMessage_Export_MyobDesktop_NotInstalled, DralaNia.Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                        MyobDesktopImportButton.IsEnabled = false;
                        return;
                    }

                    var dialog = new MyobDesktopSelectWindow();
                    
                    dialog.Owner = this;
                    if (dialog.ShowDialog() == true)
                    {
                        Result_ImportType = IMPORT_TYPE.Import_MyobDesktop;
                        DialogResult = true;
                    }
                    MyobDesktopImportButton.IsEnabled = true;
                    return;
                }
            }
            catch
            {
            }
        }

        private void ImportQuickBooksDesktopButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var receiptDB = new ReceiptDataBase(SpecialPath.ReceiptDBFilePath))
                {
                    if (receiptDB == null)
                    {
                        return;
                    }
                    // Disabled while the installation check and the file dialog run. It is
                    // re-enabled on the not-installed exit and after the dialog closes.
                    QBImportButton.IsEnabled = false;

                    var qbUtility = new QBDesktopUtility();
                    if (qbUtility.IsExistQuickBooks() == false)
                    {
                        System.Windows.MessageBox.Show(DralaNia.Properties.Resources.ErrorMessage_Export_QuickbooksDesktop_NotInstalled, DralaNia.Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                        QBImportButton.IsEnabled = true;
                        return;
                    }

                    var dialog = new QBFileOpenWindow();
                    dialog.Owner = this;
                    if (dialog.ShowDialog() == true)
                    {
                        Result_ImportType = IMPORT_TYPE.Import_QuickbooksDesktop;
                        DialogResult = true;
                    }
                    QBImportButton.IsEnabled = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Import of Quicken categories
        /// </summary>
        private void ImportQuickenCategoriesButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var receiptDB = new ReceiptDataBase(SpecialPath.ReceiptDBFilePath))
                {
                    if (receiptDB == null)
                    {
                        return;
                    }

                    QIFImportButton.IsEnabled = false;

                    // Only .qif files are offered. The chosen path is handed to the caller through
                    // QifFilePath.
                    var dialog = new OpenFileDialog();
                    dialog.Filter = "Quicken Interchange Format (*.qif)|*.qif";
                    dialog.DefaultExt = "qif";
                    if (dialog.ShowDialog() == true)
                    {
                        // set of import type
                        Result_ImportType = IMPORT_TYPE.Import_Quicken;

                        // set of QIF file path to import
                        QifFilePath = dialog.FileName;

                        DialogResult = true;
                    }
                    QIFImportButton.IsEnabled = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The item import cancellation process
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window without changing Result_ImportType.
            DialogResult = false;
        }

        public bool IsAustralia
        {
            // True for either the Australia or the New Zealand region.
            get { return App.IsAustraliaRegion || App.IsNewZealandRegion; }
        }

        // Determining the availability of the operating system
        private bool IsAvailableOS()
        {
            // On Win32NT with major version 6 or below, only minor versions above 1 pass: 6.1 and
            // 5.1 return false, and 6.2 returns true. Major versions above 6, and any platform
            // other than Win32NT, return true.
            var osInfo = Environment.OSVersion;
            if (osInfo.Platform == PlatformID.Win32NT && osInfo.Version.Major <= 6)
            {
                if (osInfo.Version.Minor > 1)
                {
                    return true;
                }
                return false;
            }
            return true;
            
        }

        /// <summary>
        /// Raised by the IsChecked setter so that bindings to it refresh.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsChecked
        {
            get { return isChecked; }
            // Each assignment updates the field, stores the value in the global settings, and then
            // notifies bindings.
            set
            {
                isChecked = value;
                AppGlobalSettings.Instance.IsChecked = isChecked;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }
    }
}
