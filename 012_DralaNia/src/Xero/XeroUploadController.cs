/*
 * Uploads a receipt to Xero as a bill or credit note, choosing between them with
 * UploadTransactionType. DoUpload first renders the receipt's images to JPEG files. Upload then
 * refreshes the stored token, sends the receipt through the helper and marks the receipt as
 * exported. If the first attempt ends with XeroRefreshTokenException, LoginAsync runs interactive
 * sign-in, stores the encrypted tokens and the first tenant, and the upload is tried once more.
 * CloseWindow and Dispose delete the JPEG files, drop DataBase and invoke OnDisposed. Callers set
 * DataBase, Receipt, CancelToken and the transaction type first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ReceiptDB;
using ReceiptDB.Model;
using ScanManager;
using DralaNia.ViewModel;
using DralaNia.MYOB;
using static DralaNia.Xero.XeroUploadController;

namespace DralaNia.Xero
{
    public class XeroUploadController : IDisposable
    {
        private bool _uploadProcessing = false;

        #region Enum
        /// <summary>
        /// Upload picks UploadBill or UploadCreditNote by this value.
        /// </summary>
        public enum XeroTransaction
        {
            Xero_Bill,
            Xero_CreditNote
        }
        #endregion

        #region Delegate
        public delegate void DisposedDelegate();
        #endregion

        #region Variable

        /// <summary>
        /// Obtain the database information.
        /// </summary>
        public ReceiptDataBase DataBase { get; set; }

        /// <summary>
        /// Access destination controller that calls this controller.
        /// </summary>
        public IProgress<ProgressInfo> Progress { get; set; }

        /// <summary>
        /// Access destination controller that calls this controller.
        /// </summary>
        public CancellationTokenSource CancelToken { get; set; }

        /// <summary>
        /// Access destination controller that calls this controller.
        /// </summary>
        public DisposedDelegate OnDisposed { get; set; }

        /// <summary>
        /// Called by the controller of the destination
        /// </summary>
        public ReceiptInfo Receipt { get; set; } = null;

        /// <summary>
        /// Save files destination of the file.
        /// </summary>
        public string[] JpegFiles { get; set; } = null;

        /// <summary>
        /// The setter reports the "Connecting" progress only on a false-to-true change. Setting
        /// false, or setting true again, reports nothing. LoginAsync returns this flag without
        /// changing it.
        /// </summary>
        private bool UploadProcessing
        {
            get => _uploadProcessing;
            set
            {
                if (_uploadProcessing != value)
                {
                    _uploadProcessing = value;
                    if (_uploadProcessing)
                    {
                        // Sending
                        Progress?.Report(new ProgressInfo()
                        {
                            ProgressTitle = DralaNia.Properties.Resources.Progress_Connecting,
                            IsBusy = true,
                        });
                    }
                }
            }
        }

        /// <summary>
        /// To be set UploadBill or UploadCreditNote
        /// </summary>
        public XeroUploadController.XeroTransaction UploadTransactionType { get; set; }
        #endregion

        /// <summary>
        /// Implementation of action receiver
        /// </summary>
        private ActionReceiver receiver = new ActionReceiver();

        /// <summary>
        /// Constructor.
        /// </summary>
        public XeroUploadController()
        {
        }

        #region Method

        /// <summary>
        /// The order is: delete the files, drop the database, clear the flag, and only then notify
        /// OnDisposed. JpegFiles is not nulled, so a second Dispose tries the deletions again; the
        /// File.Exists check keeps that harmless.
        /// </summary>
        public void Dispose()
        {
            // Delete the JPEG files.
            DeleteJpegFiles();

            DataBase = null;
            UploadProcessing = false;

            OnDisposed?.Invoke();
        }

        /// <summary>
        /// Save task processing of the file.
        /// </summary>
        /// <param name="dataBase"></param>
        /// <param name="receiptInfo"></param>
        /// <returns></returns>
        public async Task<string[]> CreateJpegFiles(ReceiptDataBase dataBase, ReceiptInfo receiptInfo)
        {
            // Returns null for missing input, an empty image database, a null save result or any
            // exception. DoUpload treats null as "nothing to send".
            if ((dataBase == null) || (receiptInfo == null))
            {
                return null;
            }

            // The image database is disposed when the method leaves, on every return path.
            using (var imagedb = ReceiptSaveController.CreateImageDatabase(dataBase, receiptInfo))
            {
                if ((imagedb == null) || (imagedb.ItemCount <= 0))
                {
                    return null;
                }

                var jpegFiles = new List<String>();
                try
                {
                    // 保存設定.
                    var config = new SaveSetting()
                    {
                        Format = SaveFormat.JPEG,
                        TargetFolderIndex = TargetFolderIndex.Custom,
                        TargetFolder = SpecialPath.ReceiptDBImageFolder,
                    };

                    // Set the file naming scheme - It does not have a key to prevent overwriting the same.
                    config.FileNamingScheme = new FileNamingScheme();
                    // File names are built from a fixed "Image" prefix, the current date and a
                    // counter.
                    config.FileNamingScheme.Add(new FixedStringCharacterNamingItem("Image", false));
                    config.FileNamingScheme.Add(new DateTimeCharacterNamingItem(DateTime.Now, DateFormat.YYYY_MM_DD));
                    config.FileNamingScheme.Add(new CounterCharacterNamingItem(5, 1));

                    // Save the file.
                    var controller = new SaveController(config, null);
                    var files = await controller.DoBatchSave(imagedb, false);
                    // The image database is cleared before the result is checked, so it is emptied
                    // even when the save returned null.
                    imagedb.Clear();
                    if (files == null)
                    {
                        return null;
                    }

                    foreach (var file in files)
                    {
                        // Only the FileName of each saved file is kept; DeleteJpegFiles later uses
                        // these paths.
                        jpegFiles.Add(file.FileName);
                    }

                    return jpegFiles.ToArray();
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Delete the generated JPEG files.
        /// </summary>
        public void DeleteJpegFiles()
        {
            if (JpegFiles != null)
            {
                foreach (var filePath in JpegFiles)
                {
                    try
                    {
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Upload Task (cancelable). It is called by the controller of the destination.
        /// </summary>
        /// <returns></returns>
        public async Task DoUpload(bool isFinal)
        {
            // A null Receipt or a null JPEG result returns without calling CloseWindow, so
            // OnDisposed is not invoked.
            if (Receipt == null)
            {
                return;
            }

            // Save the current image to a temporary directory.
            try
            {
                JpegFiles = await CreateJpegFiles(DataBase, Receipt);
                if (JpegFiles == null)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any failure becomes a plain Exception that carries only the message, so callers
                // never see the original exception type here.
                throw new Exception(ex.Message.ToString());
            }

            // Attempt to send with existing token. (If there is a CancellationToken, use it)
            try
            {
                await Upload();
                if(isFinal && AppGlobalSettings.Instance.Xero_ImportAfterSend)
                {
                    var bridge = new XeroImportBridge();
                    await bridge.Import(Progress);
                }

                // On success, the controller disposes itself before returning.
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
            catch (XeroUploadException ex)
            {
                throw ex;
            }
            catch (XeroRefreshTokenException)
            {
            }
            catch (global::Xero.NetStandard.OAuth2.Client.ApiException ex)
            {
                // Rebuilt from ErrorCode, Message and ErrorContent, so callers receive an
                // ApiException carrying the same values.
                var invalidRequestException = new global::Xero.NetStandard.OAuth2.Client.ApiException(ex.ErrorCode, ex.Message, ex.ErrorContent);
                throw invalidRequestException;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Re-authentication is performed there's a Token inconsistency error or Refresh Token validity error.
            try
            {
                // CancelToken must be non-null on this path, because its Token is read directly.
                // When LoginAsync returns false, no retry happens, but CloseWindow still runs
                // below.
                if (await LoginAsync(CancelToken.Token))
                {
                    await Upload();
                    if (isFinal && AppGlobalSettings.Instance.Xero_ImportAfterSend)
                    {
                        var bridge = new XeroImportBridge();
                        await bridge.Import(Progress);
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                // Only a cancellation closes the window before rethrowing. Other failures in this
                // block leave the files and the controller in place.
                CloseWindow();
                throw ex;
            }
            catch (XeroUploadException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            CloseWindow();
        }

        /// <summary>
        /// Upload to XERO cloud.
        /// </summary>
        /// <returns></returns>
        private async Task Upload()
        {
            // Upload process.
            await RefreshToken();
            var accessToken = XeroConfig.DecryptString(XeroConfig.Instance.AccessToken);
            var tenantId = XeroConfig.DecryptString(XeroConfig.Instance.TenantId);

            if (!String.IsNullOrEmpty(accessToken))
            {
                UploadProcessing = true;
                // The flag is set before the cancellation check, so the "Connecting" report is
                // sent even when the operation was already cancelled.
                CancelToken?.Token.ThrowIfCancellationRequested();

                // Sending the file.
                Progress?.Report(new ProgressInfo()
                {
                    ProgressTitle = DralaNia.Properties.Resources.Progress_Sending,
                });

                XEROUploadHelper helper = new XEROUploadHelper(tenantId, accessToken);
                var result = false;
                // An enum value other than the two listed leaves result false, so nothing is sent
                // and nothing is recorded.
                switch(UploadTransactionType) {
                    case XeroTransaction.Xero_Bill:
                        result = await helper.UploadBill(Receipt, JpegFiles);
                        break;
                    case XeroTransaction.Xero_CreditNote:
                        result = await helper.UploadCreditNote(Receipt, JpegFiles);
                        break;
                }
                if (result)
                {
                    // The same Xero_Invoice flag is OR-ed in for bills and credit notes. Existing
                    // export flags are kept, and only the ExportedState and ModifiedDate columns
                    // are written.
                    Receipt.ExportedState |= ExportReqType.Xero_Invoice;
                    Receipt.UpdateModify();
                    DataBase.UpdateReceiptInfo(Receipt, new string[] { nameof(Receipt.ExportedState), nameof(Receipt.ModifiedDate) }, false);
                }
            }
            else
            {
                UploadProcessing = false;
                // DoUpload's general catch rethrows this unchanged.
                throw new InvalidOperationException("Access Token is empty");
            }
        }

        /// <summary>
        /// Sign in to XERO. (If it does not return any value, it will return because the display will be canceled)
        /// </summary>
        public async Task<bool> LoginAsync(CancellationToken ct)
        {
            try
            {
                XEROUploadHelper helper = new XEROUploadHelper();
                // A null result means sign-in produced no tokens. The tokens are then blanked, but
                // TenantId and CompList keep their old values, and the file is saved either way.
                OAuth2Info data = await helper.Authenticate(ct);

                if (data == null)
                {
                    XeroConfig.Instance.AccessToken = string.Empty;
                    XeroConfig.Instance.RefreshToken = string.Empty;
                }
                else
                {
                    // The company list is fetched with the plain token, before the token is
                    // encrypted for storage.
                    var companyInfoList = await XEROUploadHelper.GetCompanyInfosAsync(data.AccessToken);
                    XeroConfig.Instance.CompList = companyInfoList;
                    XeroConfig.Instance.AccessToken = XeroConfig.EncryptString(data.AccessToken);
                    XeroConfig.Instance.RefreshToken = XeroConfig.EncryptString(data.RefreshToken);
                    if(companyInfoList?.Count > 0)
                    {
                        // The first company's tenant is used. With an empty list, TenantId keeps
                        // its previous value.
                        XeroConfig.Instance.TenantId = XeroConfig.EncryptString(companyInfoList[0].TenantID);
                    }
                }
                XeroConfig.SaveToXmlFile();
            }
            catch (System.Net.HttpListenerException ex)
            {
                // A listener failure is reported as a cancellation. Every other exception from
                // sign-in or saving is swallowed.
                throw new OperationCanceledException(ex.ToString());
            }
            catch (Exception)
            {
            }

            // This method never sets UploadProcessing. When no Upload has set it, the token source
            // is cancelled and OperationCanceledException is thrown; with a null CancelToken,
            // false is returned instead.
            if (!UploadProcessing)
            {
                CancelToken?.Cancel();
                CancelToken?.Token.ThrowIfCancellationRequested();
            }
            return UploadProcessing;
        }

        /// <summary>
        /// Sign out from XERO.
        /// </summary>
        /// <returns></returns>
        public async Task Logout()
        {
            try
            {
                // ResetSetting runs only after the remote logout succeeds. On any failure, the
                // local tokens are kept and a bare Exception without a message is thrown.
                await XEROUploadHelper.Logout(XeroConfig.DecryptString(XeroConfig.Instance.RefreshToken));
                XeroConfig.Instance.ResetSetting();
            }
            catch(Exception)
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Update Xero Token
        /// </summary>
        /// <returns></returns>
        public static async Task RefreshToken()
        {
            // Reloading first means that unsaved in-memory changes are replaced whenever a
            // readable settings file exists.
            XeroConfig.LoadFromXmlFile();
            var refreshToken = XeroConfig.DecryptString(XeroConfig.Instance.RefreshToken);
            if (!String.IsNullOrEmpty(refreshToken))
            {
                var data = await XEROUploadHelper.RefreshAccessToken(refreshToken);
                XeroConfig.Instance.AccessToken = XeroConfig.EncryptString(data.AccessToken);
                XeroConfig.Instance.RefreshToken = XeroConfig.EncryptString(data.RefreshToken);
                // The rotated token pair is written back at once, so the file holds the latest
                // refresh token.
                XeroConfig.SaveToXmlFile();
            }
            else
            {
                // An empty refresh token clears the settings and deletes the file without
                // throwing. Upload then fails on the empty access token.
                XeroConfig.Instance.ResetSetting();
            }
        }

        /// <summary>
        /// Close the wizard window.
        /// </summary>
        private void CloseWindow()
        {
            Dispose();
        }

        /// <summary>
        /// Convert to Base64
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        public static string Base64Encode(String plainText)
        {
            // The text is encoded as UTF-8 and then as Base64; for example, "ab" (bytes 0x61 0x62)
            // becomes "YWI=".
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }
        #endregion
    }
}
