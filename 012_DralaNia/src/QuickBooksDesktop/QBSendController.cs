/*
 * Sends one receipt to QuickBooks Desktop as a bill, a vendor credit, a check or a credit card
 * charge, then marks the receipt as exported in the receipt database. DoSend resets the busy flag
 * and awaits Send, which runs on a thread-pool thread and dispatches on the transaction kind. Each
 * builder looks up or creates the vendor, terms, expense account and paying account through
 * QBDesktop, then posts the transaction. Handled failures are shown in a message box and passed to
 * the caller as OperationCanceledException. DoGetAccounts and DoGetVendors fetch lists the same
 * way but return null on failure.
 */
using ReceiptDB.Model;
using DralaNia.Properties;
using DralaNia.ViewModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace DralaNia.QuickBooksDesktop
{
    public class QBSendController : QBAccessBase
    {
        #region Define

        #region private Easier to communicate
        /// <summary>
        /// Vendor name that is matched or created when a receipt has no vendor.
        /// </summary>
        private static String DEFAULT_VENDOR_NAME = "Mivolix ScanSmart";
        /// <summary>
        /// Top-level expense account used when a receipt has no category; it has the same text as
        /// the default vendor.
        /// </summary>
        private static String DEFAULT_CATEGORY_NAME = "Mivolix ScanSmart";
        /// <summary>
        /// Paying account for checks when the receipt names none; the French text is returned only
        /// when the UI culture name equals "fr-ca" exactly.
        /// </summary>
        private static String DEFAULT_BANK_ACCOUNT_NAME
        {
            get
            {
                if (CultureInfo.CurrentUICulture.Name.Equals("fr-ca"))
                {
                    return "Banque (Mivolix ScanSmart)";
                }
                else
                {
                    return "Bank (Mivolix ScanSmart)";
                }
            }
        }

        /// <summary>
        /// Base of the credit card account name when the receipt has no card type; it uses the same
        /// culture rule as the bank name.
        /// </summary>
        private static String DEFAULT_CREDIT_ACCOUNT_NAME
        {
            get
            {
                if (CultureInfo.CurrentUICulture.Name.Equals("fr-ca"))
                {
                    return "Carte de crédit (Mivolix ScanSmart)";
                }
                else
                {
                    return "Credit Card (Mivolix ScanSmart)";
                }
            }
        }

        /// <summary>
        /// These strings are passed as the account type when an account is created, and are
        /// compared with AccountType in GetPayAccountRefId, so they must equal the type names
        /// QBDesktop returns.
        /// </summary>
        public static String PayAccount_Bank = "Bank";
        public static String PayAccount_CreditCard = "CreditCard";
        #endregion private
        #region public enum

        /// <summary>
        /// Selects which builder Send calls; within each builder the receipt's DocumentType then
        /// picks the dates and reference fields.
        /// </summary>
        public enum QuickbooksDesktopTransaction
        {
            QuickbooksDesktop_Bill,
            QuickbooksDesktop_Bill_Credit,
            QuickbooksDesktop_Write_Checks,
            QuickbooksDesktop_CreditCardCharge,
        }
        #endregion
        #endregion Define

        #region Constructor

        public QBSendController()
        {
        }

        #endregion Constructor

        #region SendToQuickBooks

        public async Task DoSend(ReceiptInfo Receipt, QuickbooksDesktopTransaction transacgtion)
        {
            // A null receipt returns at once and nothing is sent.
            if (Receipt == null)
            {
                return;
            }
            try
            {
                // As in DoOpenQuickBooks, resetting the flag makes the assignment to true inside
                // Send a change, so the connecting progress is reported on every send.
                this.SendProcessing = false;
                await Send(Receipt, transacgtion);
            }
            catch (OperationCanceledException ex)
            {
                throw ex;
            }
            catch (ArgumentOutOfRangeException)
            {
                // GetPayAccountRefId throws this when the payment account name is empty or belongs
                // to an account of another type. Only credit card charges and checks get a
                // specific message, and every case is passed on as a cancellation.
                if (transacgtion == QuickbooksDesktopTransaction.QuickbooksDesktop_CreditCardCharge)
                {
                    MessageBox.Show(Application.Current.MainWindow, Resources.ErrorMessage_QB_CreditcardAccount_Required, DralaNia.Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                if (transacgtion == QuickbooksDesktopTransaction.QuickbooksDesktop_Write_Checks)
                {
                    MessageBox.Show(Application.Current.MainWindow, Resources.ErrorMessage_QB_BankAccount_Required, DralaNia.Properties.Resources.MainWindowTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                throw new OperationCanceledException();
            }
            catch (Exception ex)
            {
                // Any other failure, including errors from QBDesktop, is shown with its own text
                // and then converted to a cancellation, so callers see a single exception type for
                // every handled failure.
                this.SendProcessing = false;
                MessageBox.Show(Application.Current.MainWindow, ex.Message, DralaNia.Properties.Resources.MainWindowTitle);
                throw new OperationCanceledException();
            }
        }

        // Get vendor reference ID, create vender if vendor does not exist.
        private String GetVendorRefId(String name)
        {
            // Matching is case-insensitive on the trimmed name, and the full vendor list is
            // fetched on every call; a missing vendor is added and its new ListID returned, so the
            // next send reuses it.
            string vendor = string.IsNullOrEmpty(name) ? QBSendController.DEFAULT_VENDOR_NAME : name.Trim();
            VendorInfo vendorInfo = this.QBDesktop.GetVendorList().FirstOrDefault(x => string.Compare(x.Name, vendor, true) == 0);
            if (vendorInfo == null)
            {
                return this.QBDesktop.DoVendorAdd(vendor);
            }
            else
            {
                return vendorInfo.ListID;
            }
        }

        // Get term reference ID, create term if term does not exist.
        private String GetTermsRefId(Int32 TermDays)
        {
            // A term matches only on due days with no discount. For example, TermDays 30 with an
            // existing "Net 30" at a 2% discount finds nothing, and GetUniqueTermsName then yields
            // "Net 30 - 1".
            var termList = this.QBDesktop.GetTermsList();
            TermsInfo term = termList.FirstOrDefault(x =>
                x.StdDueDays == TermDays &&
                x.DiscountPercent == 0
            );
            if (term == null)
            {
                return this.QBDesktop.DoTermsAdd(GetUniqueTermsName(TermDays, termList), TermDays);
            }
            else
            {
                return term.ListID;
            }
        }

        // Get category reference ID, create category if category or subcategory does not exist.
        private String GetAccountRefId(ReceiptInfo Receipt)
        {
            // Both parts are trimmed; an empty category falls back to the default account even
            // when a subcategory is given, so subcategory "Parking" gives "Mivolix
            // ScanSmart:Parking".
            string category = string.IsNullOrEmpty(Receipt.Category) ? string.Empty : Receipt.Category.Trim();
            string subCategory = string.IsNullOrEmpty(Receipt.SubCategory) ? string.Empty : Receipt.SubCategory.Trim();

            // The list is read once and reused for both the full-name lookup and the parent
            // lookup.
            var accountList = this.QBDesktop.GetAccountList();

            if (string.IsNullOrEmpty(category))
            {
                category = QBSendController.DEFAULT_CATEGORY_NAME;
            }

            string fullName = category;
            if (!string.IsNullOrEmpty(subCategory))
            {
                // Accounts are matched by full name as parent:child; for example, "Travel" and
                // "Meals" give "Travel:Meals".
                fullName = fullName + ":" + subCategory;
            }

            AccountInfo expense = accountList.FirstOrDefault(a => string.Compare(a.FullName, fullName, StringComparison.OrdinalIgnoreCase) == 0);
            if (expense == null)
            {
                // create new category?
                if (!string.IsNullOrWhiteSpace(subCategory))
                {
                    // check parent category exist?
                    AccountInfo parentAccountInfo = accountList.FirstOrDefault(a => string.Compare(a.FullName, category, StringComparison.OrdinalIgnoreCase) == 0);
                    string parentAccounId = string.Empty;
                    string accountType = string.Empty;
                    if (parentAccountInfo == null)
                    {
                        // A parent created here gets no explicit type, and the child is then added
                        // as "Expense"; an existing parent passes its own AccountType down to the
                        // new child.
                        parentAccounId = this.QBDesktop.DoAccountAdd(category, null, null);
                        accountType = "Expense";
                    }
                    else
                    {
                        parentAccounId = parentAccountInfo.ListID;
                        accountType = parentAccountInfo.AccountType;
                    }

                    return this.QBDesktop.DoAccountAdd(subCategory, parentAccounId, accountType);
                }
                else
                {
                    // Without a subcategory, the top-level account is created with no parent and
                    // no type.
                    return this.QBDesktop.DoAccountAdd(category, null, null);
                }
            }
            else
            {
                return expense.ListID;
            }
        }

        /// <summary>
        /// Suffixes are always built from the base name, not added to each other; if "Visa" and
        /// "Visa - 1" are taken, the result is "Visa - 2".
        /// </summary>
        private String GetUniqueAccountName(String name, List<AccountInfo> accountList)
        {
            int no = 1;
            String newName = name;
            while (accountList.FirstOrDefault(a => string.Compare(a.Name, newName, StringComparison.OrdinalIgnoreCase) == 0) != null)
            {
                newName = (name + " - " + no);
                no++;
            }
            return newName;
        }
        private String GetUniqueTermsName(Int32 dueDays, List<TermsInfo> termsList)
        {
            int no = 1;

            // Invariant formatting keeps the number plain: 15 days gives "Net 15", and "Net 15 -
            // 1" if that name is taken.
            string baseName = "Net " + dueDays.ToString(CultureInfo.InvariantCulture);
            string newName = baseName;
            while (termsList.FirstOrDefault(a => string.Compare(a.Name, newName, StringComparison.OrdinalIgnoreCase) == 0) != null)
            {
                newName = (baseName + " - " + no);
                no++;
            }
            return newName;
        }
        private static string CreateNameForCreditCard(ReceiptInfo receipt)
        {
            // Create Credit Card account name
            string result = !string.IsNullOrWhiteSpace(receipt.CardType) ? receipt.CardType : QBSendController.DEFAULT_CREDIT_ACCOUNT_NAME;
            // The card number follows the type, so "Visa" and "1234" give "Visa - 1234"; the final
            // Trim removes spaces left at the ends.
            if(!string.IsNullOrWhiteSpace(receipt.CardNumber))
            {
                result += " - " + receipt.CardNumber;
            }
            result = result.Trim();
            return result;
        }

        private String GetPayAccountName(ReceiptInfo receipt, string type)
        {
            // An explicit PaymentAccount wins for both bank and credit card sends, and it is used
            // as given, without trimming.
            if(!string.IsNullOrEmpty(receipt.PaymentAccount))
            {
                return receipt.PaymentAccount;
            }
            else
            {
                if (type == PayAccount_Bank)
                {
                    return QBSendController.DEFAULT_BANK_ACCOUNT_NAME;
                }
                else
                {
                    return QBSendController.CreateNameForCreditCard(receipt);
                }
            }
        }

        private String GetPayAccountRefId(ReceiptInfo receipt, string type)
        {
            // A fresh account list is read on each call, so an account created by an earlier send
            // is found on the next one.
            var accountList = this.QBDesktop.GetAccountList();
            string PayAccountName = this.GetPayAccountName(receipt, type);

            if (!string.IsNullOrEmpty(PayAccountName))
            {
                // A match needs both the same full name, case-insensitive, and an AccountType
                // equal to the requested type string.
                AccountInfo PayAccount = accountList.FirstOrDefault(a => string.Compare(a.FullName, PayAccountName, StringComparison.OrdinalIgnoreCase) == 0 && a.AccountType == type);
                if (PayAccount == null)
                {
                    // A free name is created with the requested type; a name already used by an
                    // account of another type throws, so DoSend can ask for the right account.
                    if (accountList.FirstOrDefault(a => string.Compare(a.FullName, PayAccountName, StringComparison.OrdinalIgnoreCase) == 0) == null)
                    {
                        // GetUniqueAccountName compares short Name while the lookup above compares
                        // FullName, so a clash on Name alone adds a suffix such as "Bank (Mivolix
                        // ScanSmart) - 1".
                        return this.QBDesktop.DoAccountAdd(GetUniqueAccountName(PayAccountName, accountList), null, type);
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException("PayAccount");
                    }
                }
                else
                {
                    return PayAccount.ListID;
                }
            }
            else
            {
                // An empty name throws the same exception as a type clash.
                throw new ArgumentOutOfRangeException("PayAccount");
            }
        }

        // Create expense line list
        private List<ExpenseLine> CreateExpenseLineList(ReceiptInfo Receipt, Boolean isNeedAbsoluteValue = false)
        {
            // The list always holds exactly one line, which carries the whole receipt amount
            // against the category account.
            List<ExpenseLine> expenseLineList = new List<ExpenseLine>();
            ExpenseLine expenseLine = new ExpenseLine();
            expenseLine.AccountRefId = GetAccountRefId(Receipt);
            // The first host entry decides the amount: for "CA" the tax is taken out, so Total 113
            // and Tax 13 give 100; for other countries the line is 113.
            if (this.QBDesktop.GetHostInfo()[0].Country == "CA")
            {
                // Vendor credits pass true, so a receipt total of -50 still posts a line of 50.
                expenseLine.Amount = isNeedAbsoluteValue ? Math.Abs(Receipt.Total - Receipt.Tax) : Receipt.Total - Receipt.Tax;
            }
            else
            {
                expenseLine.Amount = isNeedAbsoluteValue ? Math.Abs(Receipt.Total) : Receipt.Total;
            }
            expenseLine.Memo = Receipt.Description;
            expenseLineList.Add(expenseLine);
            return expenseLineList;
        }

        // BillAdd
        private void SendBill(ReceiptInfo Receipt)
        {
            BillAddInfo info = null;

            // Bill documents carry their own terms, due date and invoice number; other documents
            // are posted with zero-day terms, due on the issue date, and with no reference number.
            if (Receipt.DocumentType == AccountingDocumentType.Bill)
            {
                info = new BillAddInfo
                {
                    VenderRefId = this.GetVendorRefId(Receipt.Vendor),
                    TermsRefId = this.GetTermsRefId(Receipt.Terms),
                    TxnDate = Receipt.DateIssued,
                    DueDate = Receipt.DueDate,
                    RefNumber = Receipt.InvoiceNo,
                    Memo = Receipt.Comments,
                    ExpenseLineList = CreateExpenseLineList(Receipt),
                };
            }
            else
            {
                info = new BillAddInfo
                {
                    VenderRefId = this.GetVendorRefId(Receipt.Vendor),
                    TermsRefId = this.GetTermsRefId(0),
                    TxnDate = Receipt.DateIssued,
                    DueDate = Receipt.DateIssued,
                    Memo = Receipt.Comments,
                    ExpenseLineList = CreateExpenseLineList(Receipt),
                };
            }
            this.QBDesktop.DoAddTransaction(info);
        }

        // WriteChecks
        private void SendCheck(ReceiptInfo Receipt)
        {
            CheckAddInfo info = null;

            // Bill documents date the check on DueDate and other documents on DateIssued; no
            // reference number is sent in either case.
            if (Receipt.DocumentType == AccountingDocumentType.Bill)
            {
                info = new CheckAddInfo
                {
                    AccountRefId = GetPayAccountRefId(Receipt, QBSendController.PayAccount_Bank),
                    PayeeEntityRefId = this.GetVendorRefId(Receipt.Vendor),
                    TxnDate = Receipt.DueDate,
                    Memo = Receipt.Comments,
                    ExpenseLineList = CreateExpenseLineList(Receipt),
                };
            }
            else
            {
                info = new CheckAddInfo
                {
                    AccountRefId = GetPayAccountRefId(Receipt, QBSendController.PayAccount_Bank),
                    PayeeEntityRefId = this.GetVendorRefId(Receipt.Vendor),
                    TxnDate = Receipt.DateIssued,
                    Memo = Receipt.Comments,
                    ExpenseLineList = CreateExpenseLineList(Receipt),
                };
            }
            this.QBDesktop.DoAddTransaction(info);
        }

        // CreditCardCharges
        private void SendCreditCardCharge(ReceiptInfo Receipt)
        {
            CreDitCardChargeAddInfo info = null;

            // Bill documents use DueDate and send the invoice number as RefNumber; other documents
            // use DateIssued and send no reference number.
            if (Receipt.DocumentType == AccountingDocumentType.Bill)
            {
                info = new CreDitCardChargeAddInfo
                {
                    AccountRefId = GetPayAccountRefId(Receipt, QBSendController.PayAccount_CreditCard),
                    PayeeEntityRefId = this.GetVendorRefId(Receipt.Vendor),
                    TxnDate = Receipt.DueDate,
                    Memo = Receipt.Comments,
                    RefNumber = Receipt.InvoiceNo,
                    ExpenseLineList = CreateExpenseLineList(Receipt),
                };
            }
            else
            {
                info = new CreDitCardChargeAddInfo
                {
                    AccountRefId = GetPayAccountRefId(Receipt, QBSendController.PayAccount_CreditCard),
                    PayeeEntityRefId = this.GetVendorRefId(Receipt.Vendor),
                    TxnDate = Receipt.DateIssued,
                    Memo = Receipt.Comments,
                    ExpenseLineList = CreateExpenseLineList(Receipt),
                };
            }
            this.QBDesktop.DoAddTransaction(info);
        }
        // VendorCredit
        private void SendVenderCredit(ReceiptInfo Receipt)
        {
            VendorCreditAddInfo info = null;

            // Dates and RefNumber follow the same rule as credit card charges, and the expense
            // line uses the absolute amount.
            if (Receipt.DocumentType == AccountingDocumentType.Bill)
            {
                info = new VendorCreditAddInfo
                {
                    VenderRefId = this.GetVendorRefId(Receipt.Vendor),
                    TxnDate = Receipt.DueDate,
                    Memo = Receipt.Comments,
                    RefNumber = Receipt.InvoiceNo,
                    ExpenseLineList = CreateExpenseLineList(Receipt, true),
                };
            }
            else
            {
                info = new VendorCreditAddInfo
                {
                    VenderRefId = this.GetVendorRefId(Receipt.Vendor),
                    TxnDate = Receipt.DateIssued,
                    Memo = Receipt.Comments,
                    ExpenseLineList = CreateExpenseLineList(Receipt, true),
                };
            }
            this.QBDesktop.DoAddTransaction(info);
        }

        private async Task Send(ReceiptInfo Receipt, QuickbooksDesktopTransaction taransaction)
        {
            // The QuickBooks calls and the database update run on a thread-pool thread; the flag
            // set inside reports the connecting progress before the sending progress.
            await Task.Run(() =>
            {
                this.SendProcessing = true;
                // Cancellation is checked only here, before anything is posted.
                this.CancelToken?.Token.ThrowIfCancellationRequested();

                this.Progress?.Report(
                new ProgressInfo
                {
                    ProgressTitle = Properties.Resources.Progress_Sending,
                });

                try
                {
                    switch (taransaction)
                    {
                        case QuickbooksDesktopTransaction.QuickbooksDesktop_Bill:
                            this.SendBill(Receipt);
                            break;
                        case QuickbooksDesktopTransaction.QuickbooksDesktop_Bill_Credit:
                            this.SendVenderCredit(Receipt);
                            break;
                        case QuickbooksDesktopTransaction.QuickbooksDesktop_Write_Checks:
                            this.SendCheck(Receipt);
                            break;
                        case QuickbooksDesktopTransaction.QuickbooksDesktop_CreditCardCharge:
                            this.SendCreditCardCharge(Receipt);
                            break;
                    }

                    // add exported state
                    Receipt.ExportedState |= (int)ExportedState.ExportedState_QuickBooks;
                    Receipt.UpdateModify();
                    // Only ExportedState and ModifiedDate are written, and DataBase must be
                    // assigned before sending.
                    this.DataBase.UpdateReceiptInfo(Receipt, new String[] { "ExportedState", "ModifiedDate" }, false);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            });
        }

        #endregion SendToQuickBooks

        #region GetAccounts (CreateTable)

        public async Task<List<AccountInfo>> DoGetAccounts()
        {
            List<AccountInfo> infos;
            try
            {
                // Failures other than cancellation yield null rather than an exception, and no
                // message is shown, so callers must check the result for null.
                this.SendProcessing = false;
                infos = await GetAccounts();
            }
            catch (OperationCanceledException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                this.SendProcessing = false;
                infos = null;
            }
            return infos;
        }

        private async Task<List<AccountInfo>> GetAccounts()
        {
            List<AccountInfo> infos = null;

            await Task.Run(() =>
            {
                this.SendProcessing = true;
                this.CancelToken?.Token.ThrowIfCancellationRequested();

                this.Progress?.Report(
                new ProgressInfo
                {
                    ProgressTitle = Properties.Resources.Progress_Importing,
                });

                try
                {
                    // Runs on a thread-pool thread; the list reaches the caller through the
                    // captured variable once the await completes.
                    infos = this.QBDesktop.GetAccountList();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            });
            return infos;
        }

        #endregion GetAccounts

        #region GetVendors (CreateTable)

        public async Task<List<VendorInfo>> DoGetVendors()
        {
            List<VendorInfo> infos;
            try
            {
                // Same rule as DoGetAccounts: cancellation is rethrown, and any other failure
                // returns null.
                this.SendProcessing = false;
                infos = await GetVendors();
            }
            catch (OperationCanceledException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                this.SendProcessing = false;
                infos = null;
            }
            return infos;
        }

        private async Task<List<VendorInfo>> GetVendors()
        {
            List<VendorInfo> infos = null;

            await Task.Run(() =>
            {
                this.SendProcessing = true;
                this.CancelToken?.Token.ThrowIfCancellationRequested();

                this.Progress?.Report(
                new ProgressInfo
                {
                    ProgressTitle = Properties.Resources.Progress_Importing,
                });

                try
                {
                    // The vendor list is fetched on a thread-pool thread and returned through the
                    // captured variable.
                    infos = this.QBDesktop.GetVendorList();

                }
                catch (Exception ex)
                {
                    throw ex;
                }
            });
            return infos;
        }
        #endregion GetVendors
    }
}
