using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DralaNia.MYOB;
using DralaNia.ViewModel;
using ReceiptDB;
using ScanManagerReceipt.MYOB;

namespace DralaNia
{
    /// <summary>
    /// Import bridge that pulls suppliers and accounts from the MYOB company file chosen in the
    /// settings into the local receipt database, as XeroImportBridge does for Xero.
    /// </summary>
    class MyobImportBridge : IImportBridge
    {
        public MyobImportBridge()
        {
            MyObConfig.LoadFromXmlFile();
        }

        public bool CanImport
        {
            get { return !string.IsNullOrEmpty(MyObConfig.Instance.AccessToken) && !string.IsNullOrEmpty(MyObConfig.Instance.CompanyFile_URI); }
        }

        /// <summary>
        /// Refreshes the token and imports; when MYOB refuses the refresh token, a sign-in follows
        /// and the import runs once more. False when cancelled, when the sign-in is refused or on
        /// any error of the retry.
        /// </summary>
        public async Task<bool> Import(IProgress<ProgressInfo> progress)
        {
            progress?.Report(new ProgressInfo
            {
                ProgressTitle = Properties.Resources.Progress_Importing,
                IsIndeterminateProgress = true,
                IsBusy = true,
            });
            try
            {
                try
                {
                    await MyobUploadController.RefreshToken();
                    await ImportAll();
                    return true;
                }
                catch (MyObRefreshTokenException)
                {
                }

                using (var ctrler = new MyobUploadController { CancelToken = new CancellationTokenSource() })
                {
                    if (await ctrler.LoginAsync(ctrler.CancelToken.Token))
                    {
                        await ImportAll();
                        return true;
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                progress?.Report(new ProgressInfo { IsBusy = false });
            }
            return false;
        }

        private async Task ImportAll()
        {
            var helper = new MyObUploadHelper(MyObConfig.DecryptString(MyObConfig.Instance.AccessToken), MyObConfig.Instance.CompanyFile_URI,
                MyObConfig.DecryptString(MyObConfig.Instance.Username), MyObConfig.DecryptString(MyObConfig.Instance.Password), MyObConfig.Instance.IsOldEssentials);
            using (var dataBase = new ReceiptDataBase(SpecialPath.ReceiptDBFilePath))
            {
                var suppliers = await helper.GetVendorListAsync();
                foreach (var supplier in suppliers)
                {
                    dataBase.VendorValuesId(supplier.supplierName, true);
                }
                SendImport(GALabel.IMPORT_VENDOR, suppliers.Count);

                // Every account becomes a category; bank and credit card accounts are payment
                // accounts too.
                var accounts = await helper.GetAccountListListAsync();
                int payaccCount = 0;
                foreach (var account in accounts)
                {
                    dataBase.CategoryValuesId(account.accountName, null, true);
                    if (!string.IsNullOrEmpty(account.bankaccountName))
                    {
                        dataBase.PaymentAccountValuesId(account.bankaccountName, true);
                        payaccCount++;
                    }
                }
                SendImport(GALabel.IMPORT_CATEGORY, accounts.Count);
                SendImport(GALabel.IMPORT_PAYACCOUNT, payaccCount);
            }
        }

        private static void SendImport(string transaction, int count)
        {
            GoogleAnalytics4Manager.GetInstance().SendImport(new AnalyticsImportInfo
            {
                Import = GALabel.IMPORT_MYOB,
                Transaction = transaction,
                ImportCount = count
            }, true);
        }
    }
}
