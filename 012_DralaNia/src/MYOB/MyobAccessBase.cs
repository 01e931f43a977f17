/*
 * Base for MYOB export work: callers assign the receipt database, the progress sink and the
 * cancellation source, and a busy flag reports a "connecting" progress when it turns true.
 * DoCloseMyob runs Dispose on a thread-pool thread. Dispose clears the database reference, resets
 * the flag and raises OnDisposed. ShowMyobErrorMessage turns the HRESULT of a failed call into one
 * of two localized messages, or into the exception's own text, and shows it in a message box.
 */
using ReceiptDB.Model;
using DralaNia.Properties;
using DralaNia.ViewModel;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace DralaNia.MYOB
{
    public class MyobAccessBase : IDisposable
    {
        private bool _sendProcessing = false;

        public delegate void DisposedDelegate();

        public ReceiptDB.ReceiptDataBase DataBase { get; set; } = null;

        public IProgress<ProgressInfo> Progress { get; set; }
        public CancellationTokenSource CancelToken { get; set; }

        /// <summary>
        /// Raised as the last step of Dispose, after the database reference and busy flag are
        /// cleared; through DoCloseMyob it runs on a thread-pool thread, not the UI thread.
        /// </summary>
        public DisposedDelegate OnDisposed { get; set; }

        #region MyobDesktop

        /// <summary>
        /// These HRESULT values are compared with the exception's HResult read as unsigned, which
        /// is why they are declared UInt32 rather than int.
        /// </summary>
        const UInt32 ERR_NOTFOUND = 0x80040A18;//2147746824
        const UInt32 ERR_NOTOPEN = 0x80040A24; //2147746836
        const UInt32 ERR_NOTACCESS_AUTOMATICALLY = 0x80040A2D; //2147746845
        const UInt32 ERR_USER_DENIED = 0x80040A40; //2147746848
        const UInt32 ERR_NOTEXECUTE = 0x80040A50; //2147746864
        const UInt32 ERR_NOTACCESS_AUTOMATICALLY2 = 0x80040A60; //2147746880

        public MyobDesktopUtility MyobDesktop { get; set; }

        #endregion MyobDesktop

        public bool SendProcessing
        {
            get
            {
                return this._sendProcessing;
            }

            set
            {
                // Progress is reported only on a change from false to true; assigning the same
                // value again, or assigning false, reports nothing.
                if (this._sendProcessing != value)
                {
                    this._sendProcessing = value;
                    if (this._sendProcessing == true)
                    {
                        this.Progress?.Report(
                            new ProgressInfo
                            {
                                ProgressTitle = Resources.Progress_Connecting,
                                IsBusy = true,
                            });
                    }
                }
            }
        }

        #region Dispose

        public void Dispose()
        {
            DataBase = null;
            SendProcessing = false;

            OnDisposed?.Invoke();
        }
        #endregion

        #region CloseMyob?

        public async Task DoCloseMyob()
        {
            await Task.Run(() =>
            {
                this.CloseWindow();
            });
        }

        #endregion

        private void CloseWindow()
        {
            this.Dispose();
        }

        public void ShowMyobErrorMessage(Exception e)
        {
            // Reinterpreting the signed HResult as unsigned lets a value such as 0x80040A18, which
            // is negative as an int, match the hex case labels.
            UInt32 code = (UInt32)e.HResult;
            String msg = String.Empty;
            switch (code)
            {
                case ERR_NOTFOUND:
                case ERR_NOTOPEN:
                case ERR_NOTEXECUTE:
                    msg = DralaNia.Properties.Resources.ErrorMessage_Export_QuickbooksDesktop_NotRunning;
                    break;
                case ERR_NOTACCESS_AUTOMATICALLY:
                case ERR_USER_DENIED:
                case ERR_NOTACCESS_AUTOMATICALLY2:
                    msg = DralaNia.Properties.Resources.ErrorMessage_Export_CompanyFile_Password;
                    break;
                default:
                    msg = e.Message;
                    break;
            }
            System.Windows.MessageBox.Show(msg, DralaNia.Properties.Resources.MainWindow_Caption);
        }
    }
}
