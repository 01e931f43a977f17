/*
 * Drives QBDesktopUtility end to end against a fresh company file for each test. The tests read
 * the account, vendor and terms lists, add vendors, terms, accounts and sub-accounts, and post
 * bills, checks, credit card charges and vendor credits. An error status must come back as an
 * exception that carries its message. Connect and Lines give the connection and the single expense
 * line that every transaction reuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DralaNia.QuickBooksDesktop;
using Xunit;

namespace Suite.Tests
{
    // Through QBDesktopUtility as the receipt app's QBSendController uses it, against the request
    // processor stand-in; each test opens a company file of its own.
    public class QuickBooksDesktopTests
    {
        private static async Task<QBDesktopUtility> Connect()
        {
            var qb = new QBDesktopUtility();
            qb.SetApplicationInfo("", "DralaNia");
            // A new GUID file name gives each test its own company file, so vendors and terms
            // added in one test cannot clash with another.
            await qb.ConnectToQB(Guid.NewGuid() + ".qbw");
            return qb;
        }

        private static List<ExpenseLine> Lines(QBDesktopUtility qb)
        {
            // Looks up the ListID of Office Supplies, and First throws if no such account exists.
            string account = qb.GetAccountList().First(a => a.FullName == "Office Supplies").ListID;
            // One expense line of 12.34 against that account.
            return new List<ExpenseLine> { new ExpenseLine { AccountRefId = account, Amount = 12.34m, Memo = "Paper" } };
        }

        [Fact]
        public async Task ConnectReadTheListsAddAVendorAndABill()
        {
            var qb = await Connect();
            // Country is known once connected, and the first host info entry must agree.
            Assert.Equal("US", qb.Country);
            Assert.Equal("US", qb.GetHostInfo()[0].Country);
            Assert.Contains(qb.GetAccountList(), a => a.FullName == "Checking" && a.AccountType == "Bank" && a.ListID != "");
            Assert.Contains(qb.GetVendorList(), v => v.Name == "Office Store" && v.ListID != "");

            // DoVendorAdd returns the new ListID, which the vendor list must then show under the
            // given name.
            string vendor = qb.DoVendorAdd("Acme Paper");
            Assert.Contains(qb.GetVendorList(), v => v.Name == "Acme Paper" && v.ListID == vendor);

            // QBSendController takes the first term with the due days and no discount.
            TermsInfo term = qb.GetTermsList().First(t => t.StdDueDays == 30 && t.DiscountPercent == 0);
            Assert.Equal("Net 30", term.Name);

            // True means the request succeeded. The due date is 30 days after the transaction
            // date, from 1 May to 31 May, which matches Net 30.
            Assert.True(qb.DoAddTransaction(new BillAddInfo
            {
                VenderRefId = vendor,
                TermsRefId = term.ListID,
                TxnDate = new DateTime(2024, 5, 1),
                DueDate = new DateTime(2024, 5, 31),
                RefNumber = "INV-1",
                Memo = "Receipt",
                ExpenseLineList = Lines(qb),
            }));
            qb.DisconnectFromQB();
        }

        [Fact]
        public async Task TermsAndSubAccountsAddedReturnTheirListID()
        {
            var qb = await Connect();
            // DoTermsAdd returns the ListID of the new terms, which the list must show with 15 due
            // days.
            string terms = qb.DoTermsAdd("Net 15", 15);
            Assert.Contains(qb.GetTermsList(), t => t.ListID == terms && t.StdDueDays == 15);

            string parent = qb.DoAccountAdd("Travel", null, null);
            // The second argument is the parent's ListID and the third is the account type. The
            // top account passes null for both.
            string child = qb.DoAccountAdd("Meals", parent, "Income");
            AccountInfo meals = qb.GetAccountList().Single(a => a.ListID == child);
            // A sub-account's full name joins parent and child with a colon, and SubLevel 1 marks
            // one step below the top.
            Assert.Equal("Travel:Meals", meals.FullName);
            Assert.Equal(parent, meals.ParentID);
            Assert.Equal("1", meals.SubLevel);
        }

        [Fact]
        public async Task ChecksCreditCardChargesAndVendorCreditsAreAdded()
        {
            var qb = await Connect();
            string vendor = qb.GetVendorList()[0].ListID;
            string bank = qb.GetAccountList().First(a => a.AccountType == "Bank").ListID;
            // A new account of type CreditCard gives the charge an account to draw on.
            string card = qb.DoAccountAdd("Credit Card", null, "CreditCard");

            Assert.True(qb.DoAddTransaction(new CheckAddInfo { AccountRefId = bank, PayeeEntityRefId = vendor, Memo = "Check", ExpenseLineList = Lines(qb) }));
            Assert.True(qb.DoAddTransaction(new CreDitCardChargeAddInfo { AccountRefId = card, PayeeEntityRefId = vendor, RefNumber = "7", ExpenseLineList = Lines(qb) }));
            Assert.True(qb.DoAddTransaction(new VendorCreditAddInfo { VenderRefId = vendor, RefNumber = "C-1", ExpenseLineList = Lines(qb) }));
        }

        [Fact]
        public async Task AnErrorStatusRaisesItsMessage()
        {
            var qb = await Connect();
            // Office Store already exists, so adding it again fails. Assert.Throws passes only for
            // exactly Exception and not for a subclass.
            var duplicate = Assert.Throws<Exception>(() => qb.DoVendorAdd("Office Store"));
            Assert.Contains("already in use", duplicate.Message);

            // 1-1 is not a ListID in the company, so the bill's vendor reference is rejected.
            var unknown = Assert.Throws<Exception>(() => qb.DoAddTransaction(new BillAddInfo { VenderRefId = "1-1", ExpenseLineList = Lines(qb) }));
            Assert.Contains("invalid reference", unknown.Message);
        }
    }
}
