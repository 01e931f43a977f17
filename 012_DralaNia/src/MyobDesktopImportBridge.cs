using System;
using System.Threading.Tasks;
using DralaNia.MYOB;
using DralaNia.ViewModel;
using ReceiptDB;

namespace DralaNia
{
    /// <summary>
    /// Import bridge that pulls suppliers and accounts from the MYOB AccountRight company file on
    /// this computer into the local receipt database, as QBDesktopImportBridge does for QuickBooks
    /// Desktop.
    /// </summary>
    class MyobDesktopImportBridge : IImportBridge
    {
        public bool CanImport
        {
            get { return !string.IsNullOrEmpty(AppGlobalSettings.Instance.MyobDesktopCompanyURI); }
        }

        /// <summary>
        /// Imports suppliers, then accounts. Without an importer one is made here; a caller's
        /// importer stays open for the caller, and then busy is left to the caller too. False only
        /// when CanImport fails.
        /// </summary>
        public async Task<bool> Import(IProgress<ProgressInfo> progress, MyobSendController importer = null)
        {
            if (!CanImport)
            {
                return false;
            }
            using (var dataBase = new ReceiptDataBase(SpecialPath.ReceiptDBFilePath))
            {
                var import = importer ?? new MyobSendController { Progress = progress, DataBase = dataBase };
                try
                {
                    var suppliers = await import.GetVendorListAsync();
                    foreach (var supplier in suppliers)
                    {
                        if (!string.IsNullOrEmpty(supplier.supplierName))
                        {
                            dataBase.VendorValuesId(supplier.supplierName.Trim(), true);
                        }
                    }
                    SendImport(GALabel.IMPORT_VENDOR, suppliers.Count);

                    var accounts = await import.GetAccountListListAsync();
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
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    import.ShowMyobErrorMessage(ex);
                }
                finally
                {
                    if (importer == null)
                    {
                        await import.DoCloseMyob();
                        progress?.Report(new ProgressInfo { IsBusy = false });
                    }
                }
            }
            return true;
        }

        private static void SendImport(string transaction, int count)
        {
            GoogleAnalytics4Manager.GetInstance().SendImport(new AnalyticsImportInfo
            {
                Import = GALabel.IMPORT_MYOB_DESKTOP,
                Transaction = transaction,
                ImportCount = count
            }, true);
        }
    }
}
