/*
 * Copies vendors and accounts from QuickBooks into the local receipt database. The online path
 * also copies payment methods and sales tax rates, and each kind sends a count to analytics. Two
 * bridges fill the IImportBridge role. The desktop bridge reads a company file through a
 * QBSendController, which it opens and closes itself unless the caller passes one in. The online
 * bridge uses a stored, encrypted realm id and access token; it first tries a token refresh and,
 * if that throws QBORefreshTokenException, falls back to an interactive login and runs the same
 * four imports again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ReceiptDB;
using ReceiptDB.Model;
using DralaNia.QuickBooks;
using DralaNia.QuickBooksDesktop;
using DralaNia.ViewModel;

namespace DralaNia
{
    /// <summary>
    /// Imports from a QuickBooks Desktop company file whose path is kept in the global app
    /// settings.
    /// </summary>
    internal class QBDesktopImportBridge : IImportBridge
    {
        /// <summary>
        /// Read from the settings on every access, so a path changed elsewhere is seen by the next
        /// CanImport or Import call.
        /// </summary>
        public string QBCompanyFile => AppGlobalSettings.Instance.QBCompanyFile;

        public bool CanImport
        {
            get
            {
                // Import is possible only when a path is set and a file exists there at the moment
                // of the check.
                return !string.IsNullOrEmpty(QBCompanyFile) && System.IO.File.Exists(QBCompanyFile);
            }
        }

        /// <summary>
        /// Returns false only when no company file is usable. Past that check it returns true even
        /// if the import was cancelled or failed, because those exceptions are caught here. A null
        /// importer makes this method own the whole QuickBooks session.
        /// </summary>
        public async Task<bool> Import(IProgress<ProgressInfo> progress, QBSendController importer = null)
        {
            if (!CanImport)
            {
                return false;
            }
            // The finally block below sits inside this using, so QuickBooks is closed before the
            // database the controller was given is disposed.
            using (ReceiptDataBase dataBase = new ReceiptDataBase(SpecialPath.ReceiptDBFilePath))
            {
                // import may be replaced by a new controller; importer keeps the caller's value so
                // the finally block can tell who owns the session.
                QBSendController import = importer;
                try
                {
                    try
                    {
                        // Only a controller created here is opened, and it is opened before any
                        // data request.
                        if (import == null)
                        {
                            import = new QBSendController { Progress = progress, DataBase = dataBase };
                            await import.DoOpenQuickBooks(QBCompanyFile);
                        }

                        // Vendors go in before accounts, so an exception while reading vendors
                        // skips the accounts step entirely.
                        await ImportQuickbooksDesktopVendors(import, dataBase);
                        await ImportQuickbooksDesktopAccounts(import, dataBase);
                    }
                    catch (OperationCanceledException)
                    {

                    }
                    catch (Exception ex)
                    {
                        // On any error other than cancellation, QuickBooks is closed and the
                        // controller disposed before the message is shown. This also happens to a
                        // caller-supplied controller.
                        await (import?.DoCloseQuickBooks() ?? Task.CompletedTask);
                        import?.ShowQBErrorMessage(ex);
                        import?.Dispose();
                    }
                }
                finally
                {
                    // Closing, disposing and the not-busy progress report happen only when this
                    // method created the controller; a caller-supplied one is left open here on
                    // success or cancellation.
                    if (importer == null)
                    {
                        await (import?.DoCloseQuickBooks() ?? Task.CompletedTask);
                        import?.Dispose();
                        progress?.Report(new ProgressInfo { IsBusy = false });
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Top-level accounts, with no parent name, become categories unless a category with
        /// exactly that value already exists. Accounts at SubLevel "1" become subcategories under
        /// their parent name, and deeper levels add no category. Separately, Bank and CreditCard
        /// accounts also become payment accounts. For example, a top-level Bank account named
        /// Checking raises both categoryCount and payaccCount to 1.
        /// </summary>
        private async Task ImportQuickbooksDesktopAccounts(QBSendController import, ReceiptDataBase dataBase)
        {
            var list = await import.DoGetAccounts();
            var categoryCount = 0;
            var subCategoryCount = 0;
            var payaccCount = 0;

            // An empty list sends no analytics events at all.
            if (list.Count > 0)
            {
                foreach (var account in list)
                {
                    if (string.IsNullOrEmpty(account.ParentName))
                    {
                        // Scans all stored categories for each account, using exact,
                        // case-sensitive string equality.
                        if (!dataBase.Categories().Where(x => x.Value == account.Name).Any())
                        {
                            dataBase.CategoryValuesId(account.Name);
                            categoryCount++;
                        }
                    }
                    else if (account.SubLevel == "1")
                    {
                        // No existence check here, so subCategoryCount counts every level-1
                        // account passed to the database.
                        dataBase.CategoryValuesId(account.ParentName, account.Name);
                        subCategoryCount++;
                    }
                    
                    // Exact, case-sensitive matches on the desktop type strings.
                    if (account.AccountType == "Bank" || account.AccountType == "CreditCard")
                    {
                        dataBase.PaymentAccountValuesId(account.Name);
                        payaccCount++;
                    }
                }
                // One event per kind is sent whenever the list is non-empty, even if that kind's
                // count is zero.
                var categoryAnalytics = new AnalyticsImportInfo()
                {
                    Import = GALabel.IMPORT_QUICKBOOKS_DESKTOP,
                    Transaction = GALabel.IMPORT_CATEGORY,
                    ImportCount = categoryCount
                };
                GoogleAnalytics4Manager.GetInstance().SendImport(categoryAnalytics);

                var subCategoryAnalytics = new AnalyticsImportInfo()
                {
                    Import = GALabel.IMPORT_QUICKBOOKS_DESKTOP,
                    Transaction = GALabel.IMPORT_SUB_CATEGORY,
                    ImportCount = subCategoryCount
                };
                GoogleAnalytics4Manager.GetInstance().SendImport(subCategoryAnalytics);

                var payaccListAnalytics = new AnalyticsImportInfo()
                {
                    Import = GALabel.IMPORT_QUICKBOOKS_DESKTOP,
                    Transaction = GALabel.IMPORT_PAYACCOUNT,
                    ImportCount = payaccCount
                };
                GoogleAnalytics4Manager.GetInstance().SendImport(payaccListAnalytics);
            }
        }

        /// <summary>
        /// Blank names are skipped and the rest are trimmed before storing. The reported count is
        /// still the full list size, so skipped blanks are included in it.
        /// </summary>
        private async Task ImportQuickbooksDesktopVendors(QBSendController import, ReceiptDataBase dataBase)
        {
            var list = await import.DoGetVendors();
            if (list.Count > 0)
            {
                foreach (var vendor in list)
                {
                    if (!string.IsNullOrEmpty(vendor.Name))
                    {
                        dataBase.VendorValuesId(vendor.Name.Trim());
                    }
                }
                var vendorListAnalytics = new AnalyticsImportInfo()
                {
                    Import = GALabel.IMPORT_QUICKBOOKS_DESKTOP,
                    Transaction = GALabel.IMPORT_VENDOR,
                    ImportCount = list.Count
                };
                GoogleAnalytics4Manager.GetInstance().SendImport(vendorListAnalytics);
            }
        }
    }

    /// <summary>
    /// Imports from QuickBooks Online using the credentials held in QuickBooksConfig.
    /// </summary>
    internal class QBOnlineImportBridge : IImportBridge
    {
        public QBOnlineImportBridge()
        {
            // Loads the saved config so that CanImport and Import see the stored tokens.
            QuickBooksConfig.LoadFromXmlFile();
        }

        public bool CanImport
        {
            get
            {
                // Checks only that an access token is present, not that it is still valid.
                return !string.IsNullOrEmpty(QuickBooksConfig.Instance.AccessToken);
            }
        }

        /// <summary>
        /// Shows an indeterminate busy state at the start and always clears it in the finally
        /// block. Returns true only when all four imports finish on one of the two paths. A
        /// cancellation in the first attempt is rethrown and then caught by the outer handler, so
        /// it ends in false. Other exceptions from the first attempt reach the caller after the
        /// finally block runs.
        /// </summary>
        public async Task<bool> Import(IProgress<ProgressInfo> progress)
        {
            progress?.Report(new ProgressInfo { ProgressTitle = Properties.Resources.Progress_Importing, IsIndeterminateProgress = true, IsBusy = true });

            try
            {
                QBUploadHelper helper = null;
                ReceiptDataBase dataBase = null;

                try
                {
                    // The realm id and token are stored encrypted and decrypted here. The helper
                    // is built before RefreshToken runs, so it gets the token value read at this
                    // point.
                    helper = new QBUploadHelper(QuickBooksConfig.DecryptString(QuickBooksConfig.Instance.RealmId),
                        QuickBooksConfig.DecryptString(QuickBooksConfig.Instance.AccessToken));
                    using (dataBase = new ReceiptDataBase(SpecialPath.ReceiptDBFilePath))
                    {
                        if (dataBase == null)
                        {
                            return false;
                        }
                        // The refresh comes before any data call. A QBORefreshTokenException from
                        // it or from the imports jumps to the login path below.
                        await QBUploadController.RefreshToken();
                        await ImportQuickbooksOnlineVendors(dataBase, helper);
                        await ImportQuickbooksOnlineAccounts(dataBase, helper);
                        await ImportQuickbooksOnlinePaymentMethod(dataBase, helper);
                        await ImportQuickbooksOnlineSalesTax(dataBase, helper);
                        return true;

                    }
                }
                catch (OperationCanceledException)
                {
                    throw new OperationCanceledException();
                }
                catch (QBORefreshTokenException)
                {
                    //The refresh token isn't available or no longer valid, need to login.
                }

                // Reached only after a refresh-token failure. A login that returns false ends in
                // false, and any exception here, cancellation included, is swallowed.
                try
                {
                    using (var ctrler = new QBUploadController())
                    {
                        if (ctrler.Login())
                        {
                            // Reads the realm id and token from the config again after the login.
                            helper = new QBUploadHelper(QuickBooksConfig.DecryptString(QuickBooksConfig.Instance.RealmId), QuickBooksConfig.DecryptString(QuickBooksConfig.Instance.AccessToken));
                            using (dataBase = new ReceiptDataBase(SpecialPath.ReceiptDBFilePath))
                            {
                                if (dataBase == null)
                                {
                                    return false;
                                }
                                await ImportQuickbooksOnlineVendors(dataBase, helper);
                                await ImportQuickbooksOnlineAccounts(dataBase, helper);
                                await ImportQuickbooksOnlinePaymentMethod(dataBase, helper);
                                await ImportQuickbooksOnlineSalesTax(dataBase, helper);
                                return true;
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {

                }
                catch (Exception)
                {

                }
            }
            catch (OperationCanceledException)
            {

            }
            finally
            {
                progress?.Report(new ProgressInfo { IsBusy = false });
            }
            return false;
        }

        /// <summary>
        /// Missing arguments make this a silent no-op. Names are stored as returned, with no trim
        /// or blank check, and the count is the list size.
        /// </summary>
        async Task ImportQuickbooksOnlineVendors(ReceiptDataBase dataBase, QBUploadHelper helper)
        {
            if (dataBase == null)
            {
                return;
            }
            if (helper == null)
            {
                return;
            }
            var list = await helper.GetVendorListAsync();
            foreach (DralaNia.QuickBooks.VendorInfo account in list)
            {
                dataBase.VendorValuesId(account.Name);
            }
            var vendorListAnalytics = new AnalyticsImportInfo()
            {
                Import = GALabel.IMPORT_QUICKBOOKS_ONLINE,
                Transaction = GALabel.IMPORT_VENDOR,
                ImportCount = list.Count
            };
            GoogleAnalytics4Manager.GetInstance().SendImport(vendorListAnalytics);
        }


        /// <summary>
        /// A null ParentId marks a top-level account, which becomes a category if no category with
        /// that name exists. A child becomes a subcategory only when its parent is in the same list
        /// and is itself top-level. For example, Utilities (Id 5) becomes a category and Electric
        /// (ParentId 5) becomes Utilities/Electric, but a child of Electric finds no top-level
        /// parent and is skipped.
        /// </summary>
        async Task ImportQuickbooksOnlineAccounts(ReceiptDataBase dataBase, QBUploadHelper helper)
        {
            if (dataBase == null)
            {
                return;
            }
            if (helper == null)
            {
                return;
            }
            var list = await helper.GetAccountListAsync();

            int categoryCount = 0;
            int subCategoryCount = 0;
            int payaccCount = 0;

            foreach (var category in list)
            {
                if (category.ParentId == null)
                {
                    if (!dataBase.Categories().Where(x => x.Value == category.Name).Any())
                    {
                        dataBase.CategoryValuesId(category.Name);
                        categoryCount++;
                    }
                }
                else
                {
                    // Searches the whole list for each child account.
                    var parentCategory = list.Where(x => x.Id == category.ParentId && x.ParentId == null).FirstOrDefault();
                    if (parentCategory != null)
                    {
                        dataBase.CategoryValuesId(parentCategory.Name, category.Name);
                        subCategoryCount++;
                    }
                }

                // Bank, Other Current Asset and Credit Card accounts also become payment accounts,
                // whatever their level.
                if (category.AccountType == "Bank" || category.AccountType == "Other Current Asset" || category.AccountType == "Credit Card")
                {
                    dataBase.PaymentAccountValuesId(category.Name);
                    payaccCount++;
                }
            }

            // These three events are sent even when the list is empty, because this method has no
            // count check.
            var categoryAnalytics = new AnalyticsImportInfo()
            {
                Import = GALabel.IMPORT_QUICKBOOKS_ONLINE,
                Transaction = GALabel.IMPORT_CATEGORY,
                ImportCount = categoryCount
            };
            GoogleAnalytics4Manager.GetInstance().SendImport(categoryAnalytics);

            var subCategoryAnalytics = new AnalyticsImportInfo()
            {
                Import = GALabel.IMPORT_QUICKBOOKS_ONLINE,
                Transaction = GALabel.IMPORT_SUB_CATEGORY,
                ImportCount = subCategoryCount
            };
            GoogleAnalytics4Manager.GetInstance().SendImport(subCategoryAnalytics);

            var payaccListAnalytics = new AnalyticsImportInfo()
            {
                Import = GALabel.IMPORT_QUICKBOOKS_ONLINE,
                Transaction = GALabel.IMPORT_PAYACCOUNT,
                ImportCount = payaccCount
            };
            GoogleAnalytics4Manager.GetInstance().SendImport(payaccListAnalytics);
        }

        /// <summary>
        /// Each returned payment method name is stored as it is, and the count sent is the list
        /// size.
        /// </summary>
        async Task ImportQuickbooksOnlinePaymentMethod(ReceiptDataBase dataBase, QBUploadHelper helper)
        {
            if (dataBase == null)
            {
                return;
            }
            if (helper == null)
            {
                return;
            }
            var list = await helper.GetPaymentMethodsAsync();
            foreach (var paymentMethod in list)
            {
                dataBase.PaymentMethodValuesId(paymentMethod.Name);
            }
            var payMethodListAnalytics = new AnalyticsImportInfo()
            {
                Import = GALabel.IMPORT_QUICKBOOKS_ONLINE,
                Transaction = GALabel.IMPORT_PAYMETHOD,
                ImportCount = list.Count
            };
            GoogleAnalytics4Manager.GetInstance().SendImport(payMethodListAnalytics);
        }

        /// <summary>
        /// For each tax code, GetTaxRate turns its rate id list into one rate. The name is added
        /// first, then its rate is set. A negative rate returns at once: codes before it stay
        /// stored, later codes are skipped, and no analytics event is sent.
        /// </summary>
        async Task ImportQuickbooksOnlineSalesTax(ReceiptDataBase dataBase, QBUploadHelper helper)
        {
            if (dataBase == null)
            {
                return;
            }
            if (helper == null)
            {
                return;
            }
            var methods = await helper.GetSalesTaxAsync();
            foreach (var method in methods)
            {
                var rate = await helper.GetTaxRate(method.RateIdList);
                if (rate < 0)
                {
                    return;
                }
                dataBase.SalesTaxNamesId(method.Name);
                dataBase.UpdateSalesTaxRate(method.Name, rate);
            }
            var categoryAnalytics = new AnalyticsImportInfo()
            {
                Import = GALabel.IMPORT_QUICKBOOKS_ONLINE,
                Transaction = GALabel.IMPORT_CATEGORY,
                ImportCount = methods.Count
            };
            GoogleAnalytics4Manager.GetInstance().SendImport(categoryAnalytics);
        }
    }
}
