/*
 * Base for the QuickBooks Desktop connection. The constructor creates a QBDesktopUtility and
 * registers the executing assembly's name with it, and callers assign the database, progress sink
 * and cancellation source. DoOpenQuickBooks connects to a company file, reports progress and
 * disconnects again if the connect fails. DoCloseQuickBooks disconnects and disposes on a
 * thread-pool thread. The busy flag reports a "connecting" progress each time it turns true, and
 * ShowQBErrorMessage maps known HRESULTs from failed calls to localized messages.
 */
using ReceiptDB.Model;
using DralaNia.Properties;
using DralaNia.ViewModel;
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace DralaNia.QuickBooksDesktop
{
    public class QBAccessBase : IDisposable
    {
        private bool _sendProcessing = false;

        public delegate void DisposedDelegate();

        public ReceiptDB.ReceiptDataBase DataBase { get; set; } = null;

        public IProgress<ProgressInfo> Progress { get; set; }
        public CancellationTokenSource CancelToken { get; set; }

        public DisposedDelegate OnDisposed { get; set; }

        #region QuickBooksDesktop

        const UInt32 ERR_NOTFOUND = 0x80040A18;//2147746824
        const UInt32 ERR_NOTOPEN = 0x80040A24; //2147746836
        const UInt32 ERR_NOTACCESS_AUTOMATICALLY = 0x80040A2D; //2147746845
        const UInt32 ERR_USER_DENIED = 0x80040A40; //2147746848
        const UInt32 ERR_NOTEXECUTE = 0x80040A50; //2147746864
        const UInt32 ERR_NOTACCESS_AUTOMATICALLY2 = 0x80040A60; //2147746880

        public QBDesktopUtility QBDesktop { get; set; }

        #endregion QuickBooksDesktop

        #region Constructor

        public QBAccessBase()
        {
            QBDesktop = new QBDesktopUtility();
            // The first argument is passed as an empty string; only the assembly name is supplied.
            QBDesktop.SetApplicationInfo("", Assembly.GetExecutingAssembly().GetName().Name);
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Setting SendProcessing to false here reports no progress; OnDisposed runs last, on
        /// whichever thread called Dispose.
        /// </summary>
        public void Dispose()
        {
            DataBase = null;
            SendProcessing = false;

            OnDisposed?.Invoke();
        }

        #endregion

        public bool SendProcessing
        {
            get
            {
                return this._sendProcessing;
            }

            set
            {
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

        #region OpenQuickBooks

        public async Task DoOpenQuickBooks(string Company)
        {
            // A null company name returns at once, without connecting and without touching the
            // busy flag.
            if (Company == null)
            {
                return;
            }
            try
            {
                // Resetting the flag first makes the assignment to true inside Open a real change,
                // so the connecting progress is reported on every call, even when an earlier run
                // left the flag true.
                this.SendProcessing = false;
                await Open(Company);
            }
            catch (OperationCanceledException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async Task Open(string Company)
        {
            this.SendProcessing = true;
            // Cancellation is checked only once, before connecting; a request made while
            // ConnectToQB is running is not seen here.
            this.CancelToken?.Token.ThrowIfCancellationRequested();

            this.Progress?.Report(
                new ProgressInfo
                {
                    ProgressTitle = Properties.Resources.Progress_OpeningQuickBooks,
                });

            try
            {
                await this.QBDesktop.ConnectToQB(Company);
            }
            catch (Exception ex)
            {
                // The utility is disconnected before the exception is passed back up to
                // DoOpenQuickBooks.
                this.QBDesktop.DisconnectFromQB();
                throw ex;
            }
            return;
        }

        #endregion

        #region CloseQuickBooks?

        public async Task DoCloseQuickBooks()
        {
            // Both steps run on a thread-pool thread, so OnDisposed handlers are invoked off the
            // UI thread.
            await Task.Run(() =>
            {
                this.QBDesktop.DisconnectFromQB();
                this.CloseWindow();
            });
        }

        #endregion

        private void CloseWindow()
        {
            this.Dispose();
        }

        public void ShowQBErrorMessage(Exception e)
        {
            // The HResult is read as unsigned to match the hex constants: three codes give the
            // not-running message, three give the password message, and any other code shows the
            // exception text.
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
