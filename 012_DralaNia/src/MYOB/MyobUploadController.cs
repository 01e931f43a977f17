/*
 * Uploads one receipt to MYOB as a bill or spend-money transaction. DoUpload calls Upload, which
 * first renews the access token through RefreshToken (reload settings from XML, exchange the
 * refresh token, save), then decrypts the credentials, sends by UploadTransactionType and marks
 * the receipt exported in the database. A MyObRefreshTokenException leads to one interactive
 * LoginAsync followed by one retry, and an optional import can follow. Receipt, DataBase and
 * CancelToken must be set first; Dispose ends each successful run and fires OnDisposed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using ReceiptDB;
using ReceiptDB.Model;

using DralaNia.ViewModel;

namespace DralaNia.MYOB
{
    public class MyobUploadController : IDisposable
    {
        private ActionReceiver receiver = new ActionReceiver();

        /// <summary>
        /// Backing field; the property setter reports progress only when the value changes from
        /// false to true.
        /// </summary>
        private bool _uploadProcessing;
        
        public MyobTransaction UploadTransactionType { get; set; }
        public ReceiptDataBase DataBase { get; set; }

        public IProgress<ProgressInfo> Progress { get; set; }
        public CancellationTokenSource CancelToken { get; set; }

        public DisposedDelegate OnDisposed { get; set; }
        public ReceiptInfo Receipt { get; set; }
        public string[] JpegFiles { get; set; }

        public delegate void DisposedDelegate();

        public void Dispose()
        {
            DataBase = null;
            // Clearing the flag reports nothing, because the setter reports only on becoming true.
            UploadProcessing = false;

            OnDisposed?.Invoke();
        }

        /// <summary>
        /// Expense is the bill: it needs a vendor and a category but no payment account.
        /// </summary>
        public enum MyobTransaction
        {
            Bill,
            SpendMoney,
            /// <summary>
            /// Expense has the same underlying value as Bill, so the Bill case handles it and the
            /// two cannot be told apart at run time.
            /// </summary>
            Expense = Bill,
        }

        private bool UploadProcessing
        {
            get
            {
                return _uploadProcessing;
            }
            set
            {
                // Repeated assignments of the same value do nothing, so "Connecting" is reported
                // once per false-to-true change.
                if (_uploadProcessing != value)
                {
                    _uploadProcessing = value;
                    if (_uploadProcessing)
                    {
                        Progress?.Report(new ProgressInfo() { ProgressTitle = Properties.Resources.Progress_Connecting, IsBusy = true });
                    }
                }
            }
        }



        public async Task DoUpload(bool isFinal)
        {
            // With no receipt it returns without uploading and without disposing.
            if (Receipt == null)
            {
                return;
            }

            try
            {
                await Upload();

                // MYOBのファイルのImportが設定されていたら、Importを実行する
                if (isFinal && AppGlobalSettings.Instance.Myob_ImportAfterSend)
                {
                    // Runs only when the caller passes isFinal and the global import-after-send
                    // setting is on.
                    var bridge = new MyobImportBridge();
                    await bridge.Import(Progress);
                }

                // A successful upload disposes the controller, which clears DataBase and fires
                // OnDisposed.
                CloseWindow();
                return;
            }
            catch (OperationCanceledException ex)
            {
                throw ex;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw ex;

            }
            catch (ScanManagerReceipt.MYOB.MyObUploadException ex)
            {
                throw ex;
            }
            catch (ScanManagerReceipt.MYOB.MyObRefreshTokenException)
            {
                try
                {
                    // CancelToken is used directly here, so it must be non-null. A failed login
                    // then cancels it and throws OperationCanceledException, which the catch below
                    // handles.
                    if (await LoginAsync(CancelToken.Token))
                    {
                        await Upload();

                        // MYOBのファイルのImportが設定されていたら、Importを実行する
                        if (isFinal && AppGlobalSettings.Instance.Myob_ImportAfterSend)
                        {
                            var bridge = new MyobImportBridge();
                            await bridge.Import(Progress);
                        }
                    }
                }
                catch (OperationCanceledException ex)
                {
                    // Only cancellation disposes the controller before rethrowing; other retry
                    // failures leave it undisposed.
                    CloseWindow();

                    throw ex;
                }
                catch (ScanManagerReceipt.MYOB.MyObUploadException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                // Reached after a successful login and retry; the controller is then disposed.
                CloseWindow();
            }
            catch ( Exception e )
            {
                throw e;
            }
        }

        private async Task Upload()
        {
            // Every upload reloads the settings file and renews the token first, replacing any
            // unsaved in-memory settings.
            await RefreshToken();

            var at = MyObConfig.DecryptString(MyObConfig.Instance.AccessToken);
            var companyFileUri = MyObConfig.Instance.CompanyFile_URI;

            var username = MyObConfig.DecryptString(MyObConfig.Instance.Username);
            var password = MyObConfig.DecryptString(MyObConfig.Instance.Password);

            // An empty decrypted access token clears the processing flag and throws
            // InvalidOperationException, which DoUpload rethrows.
            if (!string.IsNullOrEmpty(at))
            {
                UploadProcessing = true;

                // Cancellation is checked once here, before sending.
                this.CancelToken?.Token.ThrowIfCancellationRequested();
                Progress?.Report(new ProgressInfo { ProgressTitle = Properties.Resources.Progress_Sending });

                var uploader = new MyObUploadHelper(at, companyFileUri, username, password, MyObConfig.Instance.IsOldEssentials);

                bool isUploadSucceded = false;
                // UploadTransactionType defaults to Bill, since Bill is the enum's zero value.
                switch (UploadTransactionType)
                {
                    case MyobTransaction.Bill:
                        isUploadSucceded = await uploader.UploadBillCreateJson(Receipt, JpegFiles);
                        break;

                    case MyobTransaction.SpendMoney:
                        isUploadSucceded = await uploader.UploadSpendMoneyCreateJson(Receipt, JpegFiles);
                        break;
                }

                // A false result leaves the receipt unchanged and throws nothing.
                if (isUploadSucceded)
                {
                    // ORs in the bit valued 32, keeping the other bits, and writes only the two
                    // named columns.
                    Receipt.ExportedState |= 32;
                    Receipt.UpdateModify();
                    DataBase.UpdateReceiptInfo(Receipt, new[] { "ExportedState", "ModifiedDate" }, false);
                }

            }
            else
            {
                UploadProcessing = false;

                throw new InvalidOperationException("Access Token is empty");
            }
        }
        /// <summary>
        /// Authenticates through MyObUploadHelper. A null result clears both tokens in memory
        /// without saving. On success it fetches the company list with the plain token, stores
        /// encrypted tokens, saves them and sets the processing flag. An HttpListenerException
        /// becomes OperationCanceledException, and other exceptions are swallowed. The returned
        /// value is the processing flag.
        /// </summary>
        public async Task<bool> LoginAsync(CancellationToken ct)
        {
            bool isSucceeded = false;

            try
            {
                var uploader = new MyObUploadHelper();

                var auth2Info = await uploader.Authenticate(Setting.kClientID, Setting.kClientSecret, ct);

                if (auth2Info == null)
                {
                    MyObConfig.Instance.AccessToken = string.Empty;
                    MyObConfig.Instance.RefreshToken = string.Empty;
                }
                else
                {
                    MyObConfig.Instance.CompanyNameList = await MyObUploadHelper.GetCompanyInfoAsync(auth2Info.AccessToken);

                    MyObConfig.Instance.AccessToken = MyObConfig.EncryptString(auth2Info.AccessToken);
                    MyObConfig.Instance.RefreshToken = MyObConfig.EncryptString(auth2Info.RefreshToken);
                    MyObConfig.SaveToXmlFile();

                    UploadProcessing = true;
                }
            }
            catch (System.Net.HttpListenerException ex)
            {
                throw new OperationCanceledException(ex.ToString());
            }
            catch (Exception)
            {
            }

            if (!UploadProcessing)
            {
                // A false flag cancels the shared token source and throws
                // OperationCanceledException; with no token source the method returns false.
                this.CancelToken?.Cancel();
                this.CancelToken?.Token.ThrowIfCancellationRequested();
            }

            return UploadProcessing;
        }

        public static void Logout()
        {
            // The file is deleted before the in-memory values are cleared, and nothing is saved,
            // so no settings file remains. CompName, CompanyFile_URI and CompanyNameList_Desktop
            // are left as they were.
            MyObConfig.DeleteSettingFile();

            MyObConfig.Instance.AccessToken = string.Empty;
            MyObConfig.Instance.RefreshToken = string.Empty;

            MyObConfig.Instance.CompanyNameList = null;

            MyObConfig.Instance.Username = string.Empty;
            MyObConfig.Instance.Password = string.Empty;
        }

        public static async Task RefreshToken()
        {
            // Reads the settings file first; if the file is missing, the current Instance is used
            // as is.
            MyObConfig.LoadFromXmlFile();

            var refresh_token = MyObConfig.DecryptString(MyObConfig.Instance.RefreshToken);
            
            // With no stored refresh token nothing is requested or saved.
            if (!string.IsNullOrEmpty(refresh_token))
            {
                var auth2info = await MyObUploadHelper.RefreshAccessToken(refresh_token);

                MyObConfig.Instance.AccessToken = MyObConfig.EncryptString(auth2info.AccessToken);
                MyObConfig.Instance.RefreshToken = MyObConfig.EncryptString(auth2info.RefreshToken);
                MyObConfig.SaveToXmlFile();
            }
        }

        /// <summary>
        /// Closing means disposing; no window is touched here.
        /// </summary>
        private void CloseWindow()
        {
            Dispose();
        }
    }
}
