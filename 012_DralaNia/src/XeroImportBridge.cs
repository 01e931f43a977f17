/*
 * Imports vendor, account and payment lists from Xero into the local receipt database and reports
 * how many were fetched to analytics. Import refreshes the access token, builds a Xero helper from
 * the tenant ID and token passed through XeroConfig.DecryptString, and runs the three imports in
 * order. Each import asks only for records modified since the saved last update time, which is
 * advanced and saved only after all three finish. If the token refresh fails, Import has the user
 * log in again and repeats the same steps. Progress is reported as busy throughout and cleared in
 * every outcome.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using DralaNia.ViewModel;
using DralaNia.Xero;
using ReceiptDB;
using ReceiptDB.Model;



namespace DralaNia
{
    class XeroImportBridge : IImportBridge
    {
        ProgressViewModel _progress = new ProgressViewModel();

        /// <summary>
        /// Loads XeroConfig when the bridge is created, so CanImport reads the saved token.
        /// </summary>
        public XeroImportBridge()
        {
            // 起動時にXeroConfigのロードを行う
            XeroConfig.LoadFromXmlFile();
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public ProgressViewModel Progress
        {
            get { return _progress; }
            // Raises PropertyChanged so bound views pick up a replaced progress model; its
            // CancelToken is what the login step observes.
            set
            {
                _progress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Progress"));
            }
        }

        public bool CanImport
        {
            // Checks only that a token is stored; whether the token still works is found out
            // during Import.
            get { return !string.IsNullOrEmpty(XeroConfig.Instance.AccessToken); }
        }

        public async Task<bool> Import(IProgress<ProgressInfo> progress)
        {
            ProgressInfo progInfo = new ProgressInfo
            {
                ProgressTitle = Properties.Resources.Progress_Importing,
                IsIndeterminateProgress = true,
                IsBusy = true,
                ShowCancelButton = true
            };
            // A null progress is allowed, in which case reports are skipped.
            progress?.Report(progInfo);
            try
            {
                try
                {
                    // The helper is created after the refresh returns, so it reads the token value
                    // current at that point.
                    await XeroUploadController.RefreshToken();
                    // Xeroヘルパー取得
                    XEROUploadHelper xeroHelper = new XEROUploadHelper(XeroConfig.DecryptString(XeroConfig.Instance.TenantId) , XeroConfig.DecryptString(XeroConfig.Instance.AccessToken));
                    using (ReceiptDataBase dataBase = new ReceiptDataBase(SpecialPath.ReceiptDBFilePath))
                    {
                        {
                            // 200413 vendor, category, payment methodだけインポートを行う仕様に変更
                            await ImportXeroVendors(dataBase, xeroHelper, XeroConfig.Instance.lastUpdateTime);
                            await ImportXeroAccounts(dataBase, xeroHelper, XeroConfig.Instance.lastUpdateTime);
                            await ImportXeroPaymentMethod(dataBase, xeroHelper, XeroConfig.Instance.lastUpdateTime);
                            // Set only after all three imports succeed; if any of them throws, the
                            // old time stays and the next import requests the same range again.
                            // The stored value is local time from DateTime.Now.
                            XeroConfig.Instance.lastUpdateTime = DateTime.Now;
                            XeroConfig.SaveToXmlFile();
                            return true;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Rethrown to the outer catch, which turns cancellation into false.
                    throw new OperationCanceledException();
                }
                catch (XeroRefreshTokenException)
                {
                }
                catch (global::Xero.NetStandard.OAuth2.Client.ApiException xeroApiEx)
                {
                    string msg = string.Empty;
                    // HTTP 503 and 429 map to the API-limit message and 403 to the timeout
                    // message; any other code shows Xero's own text. The error then becomes a
                    // cancellation, so Import returns false.
                    if (xeroApiEx.ErrorCode == 503 || xeroApiEx.ErrorCode == 429)
                    {
                        msg = Properties.Resources.ErrorMessage_Api_Limit;
                    }
                    else if (xeroApiEx.ErrorCode == 403)
                    {
                        msg = Properties.Resources.ErrorMessage_Xero_ConnectionTimeOut;
                    } else{
                        msg = xeroApiEx.Message;
                    }
                    MessageBox.Show(Application.Current.MainWindow, msg, Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                    throw new OperationCanceledException();
                }
                // Reached only after a XeroRefreshTokenException, because otherwise the first
                // block either returns or throws. Exceptions of other types from the first block
                // leave Import after the finally runs.
                try
                {
                    // 再ログインを試みる
                    using (var ctrler = new XeroUploadController())
                    {
                        // The login observes the progress model's cancellation token; a false
                        // result means no import, and Import returns false.
                        bool LoggedIn = await ctrler.LoginAsync(Progress.CancelToken.Token);
                        if (LoggedIn)
                        {
                            // Xeroヘルパー取得
                            XEROUploadHelper xeroHelper = new XEROUploadHelper(XeroConfig.DecryptString(XeroConfig.Instance.TenantId), XeroConfig.DecryptString(XeroConfig.Instance.AccessToken));
                            using (ReceiptDataBase dataBase = new ReceiptDataBase(SpecialPath.ReceiptDBFilePath))
                            {
                                if (dataBase == null)
                                    return false;
                                // 200413 vendor, category, payment methodだけインポートを行う仕様に変更
                                await ImportXeroVendors(dataBase, xeroHelper, XeroConfig.Instance.lastUpdateTime);
                                await ImportXeroAccounts(dataBase, xeroHelper, XeroConfig.Instance.lastUpdateTime);
                                await ImportXeroPaymentMethod(dataBase, xeroHelper, XeroConfig.Instance.lastUpdateTime);
                                XeroConfig.Instance.lastUpdateTime = DateTime.Now;
                                XeroConfig.SaveToXmlFile();
                                return true;
                            }
                        }
                        else
                        {
                            // キャンセルされたらワークフローに進まない。
                            return false;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancel時はここに流れてくる
                    return false;
                }
                catch (global::Xero.NetStandard.OAuth2.Client.ApiException xeroApiEx)
                {
                    string msg = string.Empty;
                    if (xeroApiEx.ErrorCode == 503 || xeroApiEx.ErrorCode == 429)
                    {
                        msg = Properties.Resources.ErrorMessage_Api_Limit;
                    }
                    else if (xeroApiEx.ErrorCode == 403)
                    {
                        msg = Properties.Resources.ErrorMessage_Xero_ConnectionTimeOut;
                    }
                    else
                    {
                        msg = xeroApiEx.Message;
                    }
                    // As in the first attempt, the message is shown and a cancellation is thrown,
                    // which the outer catch turns into false.
                    MessageBox.Show(Application.Current.MainWindow, msg, Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                    throw new OperationCanceledException();
                }
                catch
                {
                }
            }
            catch (OperationCanceledException)
            {
                // Cancel時はここに流れてくる
                return false;
            }
            finally
            {
                // Runs for every outcome, including the true returns, so the busy indicator is
                // always cleared.
                progress?.Report(new ProgressInfo { IsBusy = false });
            }
            // Reached when the retry's catch-all has swallowed an exception.
            return false;
        }

        private async Task ImportXeroVendors(ReceiptDataBase dataBase, XEROUploadHelper helper, DateTime? modifiedSince)
        {
            // A null database or helper skips this import and its analytics event.
            if (dataBase == null) return;
            if (helper == null) return;
            List<global::Xero.NetStandard.OAuth2.Model.Accounting.Contact> lstVendors = await helper.GetContactListAsync(modifiedSince);
            foreach (global::Xero.NetStandard.OAuth2.Model.Accounting.Contact vendor in lstVendors)
            {
                // Each contact name is passed to VendorValuesId with true, one call per contact,
                // including repeated names.
                dataBase.VendorValuesId(vendor.Name, true);
            }

            AnalyticsImportInfo vendorBody = new AnalyticsImportInfo
            {
                Import = GALabel.IMPORT_XERO,
                Transaction = GALabel.IMPORT_VENDOR,
                ImportCount = lstVendors.Count
            };
            // The count sent is the number of contacts fetched, not the number newly added.
            GoogleAnalytics4Manager.GetInstance().SendImport(vendorBody, true);
        }
        private async Task ImportXeroAccounts(ReceiptDataBase dataBase, XEROUploadHelper helper, DateTime? modifiedSince)
        {
            if (dataBase == null) return;
            if (helper == null) return;
            List<global::Xero.NetStandard.OAuth2.Model.Accounting.Account> lstAccounts = await helper.GetAccountListAsync(modifiedSince);
            int catCount = 0;
            int payaccCount = 0;
            // Every account counts as a category, and bank, PayPal and credit-card accounts also
            // count as payment accounts. Example: 10 accounts, of which 3 are bank type, send
            // counts of 10 and 3.
            foreach (global::Xero.NetStandard.OAuth2.Model.Accounting.Account account in lstAccounts)
            {
                dataBase.CategoryValuesId(account.Name, null, true);
                catCount++;

                // BANK:銀行 CREDITCARD:クレジットカード PAYPAL：PayPal
                if (account.BankAccountType == global::Xero.NetStandard.OAuth2.Model.Accounting.Account.BankAccountTypeEnum.BANK
                || account.BankAccountType == global::Xero.NetStandard.OAuth2.Model.Accounting.Account.BankAccountTypeEnum.PAYPAL
                || account.BankAccountType == global::Xero.NetStandard.OAuth2.Model.Accounting.Account.BankAccountTypeEnum.CREDITCARD)
                {
                    dataBase.PaymentAccountValuesId(account.Name, true);
                    payaccCount++;
                }
            }

            AnalyticsImportInfo catBody = new AnalyticsImportInfo
            {
                Import = GALabel.IMPORT_XERO,
                Transaction = GALabel.IMPORT_CATEGORY,
                ImportCount = catCount
            };
            GoogleAnalytics4Manager.GetInstance().SendImport(catBody, true);
            AnalyticsImportInfo payacctBody = new AnalyticsImportInfo
            {
                Import = GALabel.IMPORT_XERO,
                Transaction = GALabel.IMPORT_PAYACCOUNT,
                ImportCount = payaccCount
            };
            GoogleAnalytics4Manager.GetInstance().SendImport(payacctBody, true);
        }
        private async Task ImportXeroPaymentMethod(ReceiptDataBase dataBase, XEROUploadHelper helper, DateTime? modifiedSince)
        {
            if (dataBase == null) return;
            if (helper == null) return;
            // The fetched payments are only counted for the analytics event; nothing is passed to
            // the database here.
            List<global::Xero.NetStandard.OAuth2.Model.Accounting.Payment> lstPaymentMethods = await helper.GetPaymentMethodsAsync(modifiedSince);

            AnalyticsImportInfo paymethodBody = new AnalyticsImportInfo
            {
                Import = GALabel.IMPORT_XERO,
                Transaction = GALabel.IMPORT_PAYMETHOD,
                ImportCount = lstPaymentMethods.Count
            };
            GoogleAnalytics4Manager.GetInstance().SendImport(paymethodBody, true);
        }
    }
}
