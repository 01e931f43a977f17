/*
 * Exports and imports the receipt data as .rctdt files through the ExportDataBase and
 * ImportDataBase callbacks supplied by the host. Each action shows a file dialog and reports a
 * busy ProgressInfo through Progress. It then awaits the callback's boolean result and clears the
 * busy state in a finally block. A failed or throwing callback shows an error box, and a
 * successful import calls DataBaseChanged.
 */
using Microsoft.Win32;
using DralaNia.Properties;
using DralaNia.ViewModel;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace DralaNia.View
{
    /// <summary>
    /// AppSetting_ReceiptCollectionCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class AppSetting_ReceiptCollectionCtrl : AppSetting_BaseTabCtrl
    {
        public delegate void DataBaseChangedDelegate();
        /// <summary>
        /// Called only after a successful import, so the host can reload from the new data.
        /// </summary>
        public DataBaseChangedDelegate DataBaseChanged { get; set; } = null;
        /// <summary>
        /// Receives the chosen path; its awaited result is true on success.
        /// </summary>
        public ExportDataBase ExportDataBase { get; set; } = null;
        public ImportDataBase ImportDataBase { get; set; } = null;

        /// <summary>
        /// Receives a busy report with a title before each export or import, and IsBusy = false
        /// after it.
        /// </summary>
        public IProgress<ProgressInfo> Progress
        {
            get;
            set;
        } = null;

        public AppSetting_ReceiptCollectionCtrl()
        {
            InitializeComponent();

            this.DataContext = this;
        }

        /// <summary>
        /// The suggested name joins the current time, formatted by DateTimeToStringConverter with
        /// the "Save" parameter, to "_Exported.rctdt".
        /// </summary>
        async void Export_Clicked(object sender, RoutedEventArgs e)
        {
            var converter           = new DateTimeToStringConverter();
            var now                 = DateTime.Now;
            var datetimeString      = converter.Convert(now, now.GetType(), "Save", CultureInfo.CurrentCulture).ToString();
            var defaultFileName     = string.Format("{0}_Exported.rctdt", datetimeString);

            var fileSave = new SaveFileDialog()
            {
                Title      = Properties.Resources.SaveFileDialog_Title,
                Filter     = "rctdt file (*.rctdt)|*.rctdt",
                DefaultExt = "rctdt",
                OverwritePrompt = false,
                FileName = defaultFileName,
            };
            // OverwritePrompt is off because this handler does its own overwrite check, after the
            // extension fix, so the check covers the final name. Setting Cancel keeps the file
            // dialog open.
            fileSave.FileOk += new CancelEventHandler((sd, de) =>
            {
                SaveFileDialog sd2 = sd as SaveFileDialog;
                if (sd2 == null)
                    return;

                // The extension compare ignores case, so "a.RCTDT" is kept as it is, while
                // "report" becomes "report.rctdt".
                if (string.Compare(Path.GetExtension(sd2.FileName), ".rctdt", true) != 0)
                    sd2.FileName += ".rctdt";

                // The warning box defaults to Cancel, and Cancel sends the user back to the
                // dialog.
                if (File.Exists(sd2.FileName))
                {
                    string title = sd2.Title;

                    MessageBoxResult result = MessageBox.Show(string.Format(
                        Properties.Resources.SaveFileDialog_OverWrite_MsgFormat,
                        sd2.FileName),
                        title,
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Warning,
                        MessageBoxResult.Cancel);

                    if (result == MessageBoxResult.Cancel)
                        de.Cancel = true;
                }
            });

            // The export runs only if the user confirms a file name.
            var dlgResult = fileSave.ShowDialog();
            if (dlgResult == true)
            {
                bool isOk = false;
                // Any exception from the callback counts as a failed export. The finally block
                // still clears the busy state.
                try
                {
                    // Start progress.
                    Progress?.Report(new ProgressInfo() { ProgressTitle = Properties.Resources.Progress_Exporting, IsBusy = true });

                    // Execute exporting.
                    isOk = await ExportDataBase?.Invoke(fileSave.FileName);

                }
                catch
                {
                    isOk = false;
                }
                finally
                {
                    // End progress.
                    Progress?.Report(new ProgressInfo() { IsBusy = false });
                }

                // Export failure shows an error box and nothing else.
                if (!isOk)
                {
                    string message  = Properties.Resources.ErrorMessage_Fails_ExportDB;
                    string caption  = Properties.Resources.MainWindowTitle;
                    var mresult     = MessageBox.Show(message, caption);
                }
            }

            return;
        }

        /// <summary>
        /// Importing asks for confirmation first, then for a .rctdt file, and runs the import
        /// callback only if the user confirms both.
        /// </summary>
        async void Import_Clicked(object sender, RoutedEventArgs e)
        {
            // The box defaults to No, and any answer other than Yes returns before the file dialog
            // opens.
            if (MessageBox.Show(Properties.Resources.Message_Confirm_ImportDB,
                Properties.Resources.MainWindowTitle,
                MessageBoxButton.YesNo, MessageBoxImage.Question,
                MessageBoxResult.No) != MessageBoxResult.Yes)
                return;

            var fileOpenDlg = new OpenFileDialog()
            {
                FilterIndex = 1,
                DefaultExt = ".rctdt",
                Filter = "rctdt file (*.rctdt)|*.rctdt",
                Multiselect = false,
            };

            //Show dialog.
            var dlgResult = fileOpenDlg.ShowDialog();
            if (dlgResult == true)
            {
                bool isOk = false;
                try
                {
                    // Start progress.
                    Progress?.Report(new ProgressInfo() { ProgressTitle = Properties.Resources.Progress_Importing, IsBusy = true });

                    // Execute importing.
                    isOk = await ImportDataBase?.Invoke(fileOpenDlg.FileName);

                }
                catch
                {
                    isOk = false;
                }
                finally
                {
                    // End progress.
                    Progress?.Report(new ProgressInfo() { IsBusy = false });
                }

                // Only a true result calls DataBaseChanged. A false result or an exception shows
                // the error box instead.
                if (isOk)
                {
                    DataBaseChanged?.Invoke();
                }
                else
                {
                    // Notify to user the failure of importing.
                    MessageBox.Show(Properties.Resources.ErrorMessage_Fails_ImportDB, Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            return;
        }
    }
}
