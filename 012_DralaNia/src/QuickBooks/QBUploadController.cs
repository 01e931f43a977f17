/*
 * Sends one receipt to the online accounting service as a bill, expense, check or vendor credit.
 * DoUpload first renders the receipt's images into temporary JPEG files, then Upload reads the
 * stored encrypted token and realm through QuickBooksConfig, picks the QBUploadHelper call from
 * UploadTransactionType and marks the receipt exported on success. When a QBORefreshTokenException
 * escapes, DoUpload runs Login, which shows QBLoginWindow, trades the pasted code for tokens and
 * saves them, then retries once. Dispose, reached through CloseWindow, deletes the JPEG files and
 * calls OnDisposed; the UploadProcessing flag is shared between login, upload and progress
 * reporting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Mivolix.Action;
using ScanManager;
using DralaNia.ViewModel;
using DralaNia.MYOB;
using ReceiptDB.Model;

namespace DralaNia.QuickBooks
{
    public class QBUploadController : IDisposable
    {
        public enum QuickbooksOnlineTransaction
        {
            /// <summary>
            /// Selects which QBUploadHelper upload method Upload calls.
            /// </summary>
            QuickbooksOnline_Bill, QuickbooksOnline_Expence, QuickbooksOnline_Check, QuickbooksOnline_VendorCredit,
        }

        public delegate void DisposedDelegate();

        /// <summary>
        /// Passed to each login window opened by Login, which subscribes to its
        /// GotAuthorizationCode event.
        /// </summary>
        private ActionReceiver receiver = new ActionReceiver();
        private bool _uploadProcessing = false;

        public QBUploadController()
        {
        }

        public ReceiptDB.ReceiptDataBase DataBase { get; set; }

        public IProgress<ProgressInfo> Progress { get; set; }

        public System.Threading.CancellationTokenSource CancelToken { get; set; }

        public DisposedDelegate OnDisposed { get; set; }

        public ReceiptDB.Model.ReceiptInfo Receipt { get; set; }

        public string[] JpegFiles { get; set; }

        /// <summary>
        /// Reports the connecting progress only on a false-to-true change, so setting true twice
        /// reports once; setting false reports nothing.
        /// </summary>
        private bool UploadProcessing
        {
            get { return _uploadProcessing; }
            set
            {
                if (_uploadProcessing != value)
                {
                    _uploadProcessing = value;
                    if (_uploadProcessing)
                    {
                        Progress?.Report(new ProgressInfo { ProgressTitle = Properties.Resources.Progress_Connecting, IsBusy = true });
                    }
                }
            }
        }

        public QuickbooksOnlineTransaction UploadTransactionType { get; set; }

        /// <summary>
        /// JPEG files are removed before OnDisposed runs, so the callback sees no leftover files;
        /// DataBase is cleared and must be set again before another upload.
        /// </summary>
        public void Dispose()
        {
            DeleteJpegFiles();
            DataBase = null;
            UploadProcessing = false;
            OnDisposed?.Invoke();
        }

        /// <summary>
        /// Returns null when either argument is null, the image database is empty, the batch save
        /// returns null, or anything throws; otherwise the saved file names in the order the save
        /// controller lists them.
        /// </summary>
        public async Task<string[]> CreateJpegFiles(ReceiptDB.ReceiptDataBase dataBase, ReceiptDB.Model.ReceiptInfo receiptInfo)
        {
            if (dataBase == null || receiptInfo == null)
                return null;
            using (ImageDatabase imagedb = ReceiptSaveController.CreateImageDatabase(dataBase, receiptInfo))
            {
                if (imagedb == null || imagedb.ItemCount <= 0)
                    return null;

                var jpegFiles = new List<string>();
                try
                {
                    SaveSetting setting = new SaveSetting();
                    setting.Format = SaveFormat.JPEG;
                    setting.TargetFolderIndex = TargetFolderIndex.Custom;
                    setting.TargetFolder = SpecialPath.ReceiptDBImageFolder;
                    setting.FileNamingScheme = new FileNamingScheme();
                    // Names are built from the fixed text "Image", today's date in day-month-year
                    // form and a counter item.
                    setting.FileNamingScheme.Add(new FixedStringCharacterNamingItem("Image", false));
                    setting.FileNamingScheme.Add(new DateTimeCharacterNamingItem(DateTime.Now, DateFormat.DDMMYYYY));
                    setting.FileNamingScheme.Add(new CounterCharacterNamingItem(5, 1));

                    var controller = new SaveController(setting, null);
                    var fileInfos = await controller.DoBatchSave(imagedb, false);
                    // The in-memory images are cleared once saved, before the using block disposes
                    // the image database.
                    imagedb.Clear();

                    if (fileInfos == null)
                        return null;
                    foreach (IFileInfo fileInfo in fileInfos)
                    {
                        jpegFiles.Add(fileInfo.FileName);
                    }
                    return jpegFiles.ToArray();
                }
                catch 
                { 
                    return null; 
                }
            }
        }

        public void DeleteJpegFiles()
        {
            if (JpegFiles != null)
            {
                foreach (string file in JpegFiles)
                {
                    try
                    {
                        if (File.Exists(file))
                            File.Delete(file);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Returns without sending when Receipt is null or JPEG creation gives null or throws.
        /// isFinal, together with the QBO_ImportAfterSend setting, decides whether an import runs
        /// after the send.
        /// </summary>
        public async Task DoUpload(bool isFinal)
        {
            if (Receipt == null) return;
            
            try
            {
                JpegFiles = await CreateJpegFiles(DataBase, Receipt);
                if (JpegFiles == null)
                    return;
            }
            catch
            {
                return;
            }

            try
            {
                await Upload();

                if (isFinal && AppGlobalSettings.Instance.QBO_ImportAfterSend)
                {
                    var bridge = new QBOnlineImportBridge();
                    await bridge.Import(Progress);
                }

                // Disposing here deletes the JPEG files and fires OnDisposed, so the controller is
                // finished after a successful upload.
                CloseWindow();
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation, range and upload errors from the first attempt are rethrown
                // without CloseWindow, so the JPEG files stay until the caller disposes.
                throw ex;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw ex;
            }
            catch (QBOUploadException ex)
            {
                throw ex;
            }
            catch (QBORefreshTokenException)
            {
                // A rejected refresh token falls back to interactive login; if Login returns false
                // nothing is sent, but CloseWindow still runs below.
                try
                {
                    bool ret = this.Login();
                    if (ret)
                    {
                        // The retry happens once; a second QBORefreshTokenException leaves through
                        // the general catch below without CloseWindow running.
                        await Upload();

                        if (isFinal && AppGlobalSettings.Instance.QBO_ImportAfterSend)
                        {
                            var bridge = new QBOnlineImportBridge();
                            await bridge.Import(Progress);
                        }
                    }
                }
                catch (OperationCanceledException ex)
                {
                    // A cancelled login still disposes the controller before rethrowing.
                    CloseWindow();
                    throw ex;
                }
                catch (QBOUploadException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                CloseWindow();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reloads the config and, when a refresh token is stored, exchanges it for a new token
        /// pair, re-encrypts both and saves; with no refresh token nothing changes.
        /// </summary>
        public static async Task RefreshToken()
        {
            await new Setting().InitAsync();
            QuickBooksConfig.LoadFromXmlFile();
            var oldAccessToken = QuickBooksConfig.DecryptString(QuickBooksConfig.Instance.AccessToken);
            var oldRefreshToken = QuickBooksConfig.DecryptString(QuickBooksConfig.Instance.RefreshToken);
            var oldRealmId = QuickBooksConfig.DecryptString(QuickBooksConfig.Instance.RealmId);

            if (!string.IsNullOrEmpty(oldRefreshToken))
            {
                OAuth2Info token = await QBUploadHelper.RefreshAccessToken(oldRefreshToken);
                // RealmId is left as stored; only the two tokens are replaced.
                QuickBooksConfig.Instance.AccessToken = QuickBooksConfig.EncryptString(token.AccessToken);
                QuickBooksConfig.Instance.RefreshToken = QuickBooksConfig.EncryptString(token.RefreshToken);
                QuickBooksConfig.SaveToXmlFile();

            }

        }

        /// <summary>
        /// Throws InvalidOperationException when no access token is stored, before any progress is
        /// reported; cancellation is checked once, before the network call.
        /// </summary>
        private async Task Upload()
        {
            await new Setting().InitAsync();
            QuickBooksConfig.LoadFromXmlFile();
            var accessToken = QuickBooksConfig.DecryptString(QuickBooksConfig.Instance.AccessToken);
            var realmId = QuickBooksConfig.DecryptString(QuickBooksConfig.Instance.RealmId);

            if (string.IsNullOrEmpty(accessToken))
            {
                UploadProcessing = false;
                throw new InvalidOperationException("Access Token is empty");
            }


            // Reports the connecting state only if the flag was still false, for example not
            // already set by Login.
            UploadProcessing = true;

            CancelToken?.Token.ThrowIfCancellationRequested();

            Progress?.Report(new ProgressInfo { ProgressTitle = Properties.Resources.Progress_Sending });

            var qboHelper = new QBUploadHelper(realmId, accessToken);

            var ret = false;
            // An enum value not listed leaves ret false, so nothing is sent and the receipt is not
            // marked.
            switch (UploadTransactionType)
            {
                case QuickbooksOnlineTransaction.QuickbooksOnline_Bill:
                    ret = await qboHelper.UploadBill(Receipt, JpegFiles);
                    break;
                case QuickbooksOnlineTransaction.QuickbooksOnline_Expence:
                    ret = await qboHelper.UploadExpence(Receipt, JpegFiles);
                    break;
                case QuickbooksOnlineTransaction.QuickbooksOnline_Check:
                    ret = await qboHelper.UploadCheck(Receipt, JpegFiles);
                    break;
                case QuickbooksOnlineTransaction.QuickbooksOnline_VendorCredit:
                    ret = await qboHelper.UploadVendorCredit(Receipt, JpegFiles);
                    break;

                default:
                    break;
            }

            // The flag is OR-ed in so other export bits are kept; only ExportedState and
            // ModifiedDate are written back and the image is not rewritten.
            if (ret)
            {
                // update receiptinfo
                Receipt.ExportedState |= ExportedState.ExportedToAnyApp;
                Receipt.UpdateModify();
                DataBase.UpdateReceiptInfo(Receipt, new[] { "ExportedState", "ModifiedDate" }, updateImage: false);
            }


        }

        /// <summary>
        /// The file is deleted first and then the in-memory copy cleared, so a later
        /// LoadFromXmlFile finds no file and keeps these empty values.
        /// </summary>
        public void Logout()
        {
            QuickBooksConfig.DeleteSettingFile();
            QuickBooksConfig.Instance.AccessToken = string.Empty;
            QuickBooksConfig.Instance.RefreshToken = string.Empty;
            QuickBooksConfig.Instance.RealmId = string.Empty;
            QuickBooksConfig.Instance.CompName = string.Empty;
        }

        /// <summary>
        /// Returns the UploadProcessing flag after the dialog closes; the login handler sets it
        /// true on success. If it is false and a CancelToken is set, the token is cancelled and
        /// OperationCanceledException is thrown; other failures are swallowed and give false.
        /// </summary>
        public bool Login()
        {
            try
            {
                using (var loginWindow = new QBLoginWindow
                {
                    Owner = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive)
                })
                {
                    receiver.GotAuthorizationCode += async (o, e) =>
                    {
                        try
                        {
                            // Runs once the pasted text holds both code and realm: tokens and
                            // realm are encrypted into the shared config, the company name is
                            // fetched with the new plain token, then all of it is saved in one
                            // write.
                            OAuth2Info token = await QBUploadHelper.GetAccessToken(receiver.AuthorizationCode);
                            QuickBooksConfig.Instance.AccessToken = QuickBooksConfig.EncryptString(token.AccessToken);
                            QuickBooksConfig.Instance.RefreshToken = QuickBooksConfig.EncryptString(token.RefreshToken);
                            QuickBooksConfig.Instance.RealmId = QuickBooksConfig.EncryptString(receiver.Realm);

                            //setup temp QBHeler
                            var qboHelper = new QBUploadHelper(receiver.Realm, token.AccessToken);
                            var qboInfo = QuickBooksConfig.Instance;
                            qboInfo.CompName = await qboHelper.GetCompanyName();
                            qboInfo = null;

                            QuickBooksConfig.SaveToXmlFile();

                            // Setting the flag before closing is what makes Login return true; a
                            // failure shows a warning and leaves the dialog open for another
                            // attempt.
                            UploadProcessing = true;
                            loginWindow?.Close();
                        }
                        catch (Exception)
                        {
                            MessageBox.Show(Properties.Resources.Quickbooks_Online_LoginFailed, Properties.Resources.Quickbooks_Online_LoginWindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    };

                    loginWindow.Receiver = receiver;
                    loginWindow.ShowDialog();

                    if (!UploadProcessing)
                    {
                        CancelToken?.Cancel();
                        CancelToken?.Token.ThrowIfCancellationRequested();
                    }

                    return UploadProcessing;
                }
            }
            catch(OperationCanceledException ex)
            {
                throw ex;
            }
            catch
            {
                // throw away
            }

            return false;
        }

        /// <summary>
        /// Only disposes the controller; no window is touched here.
        /// </summary>
        private void CloseWindow()
        {
            Dispose();
        }


    }
}
