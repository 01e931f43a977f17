/*
 * Exercises the receipt manager's parts that need no UI. The CSV, QIF and TXF exporters write temp
 * files that each test deletes in finally. Other tests cover the file-naming scheme, the
 * QuickBooks Online upload helper against a LocalHttpServer company, and the receipt edit view
 * model over a real database in a temp folder. The exporter tests share ThreeReceipts, whose fixed
 * dates, totals and tax category ids produce every expected line. The online tests point the
 * static Setting endpoints at their own server before creating QBUploadHelper, then inspect the
 * recorded requests. DralaNiaEditPaneTests builds a fresh database in its constructor and removes
 * it in Dispose.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System;
using DralaNia.QuickBooks;
using DralaNia.ViewModel;
using DralaNia;
using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.Imaging.IO;
using Newtonsoft.Json.Linq;
using QifUtility;
using ReceiptDB.Model;
using ReceiptDB;
using ScanManager;
using TfxUtility;
using Xunit;

namespace Suite.Tests
{
    /// <summary>
    /// The receipt manager's exports, its QuickBooks Online client and its file naming.
    /// </summary>
    public class DralaNiaTests
    {
        /// <summary>
        /// Three receipts in a fixed order that every export test relies on. Only the first has a
        /// description, and it holds a comma and quotes; only the second has a subcategory and an
        /// invoice number. Their tax ids 11, 10 and 8 are what the TXF test expects to appear as
        /// N294, N317 and N313.
        /// </summary>
        static List<ReceiptInfo> ThreeReceipts()
        {
            return new List<ReceiptInfo>
            {
                new ReceiptInfo(DateTime.Now, DateTime.Now) { Vendor = "Corner Cafe", Category = "Meals", Total = 42.20m, DateIssued = new DateTime(2024, 5, 2), TaxCategory = 11, Description = "Lunch, \"team\"" },
                new ReceiptInfo(DateTime.Now, DateTime.Now) { Vendor = "Sky Air", Category = "Travel", SubCategory = "Air", Total = 310m, DateIssued = new DateTime(2024, 5, 6), TaxCategory = 10, InvoiceNo = "T-9" },
                new ReceiptInfo(DateTime.Now, DateTime.Now) { Vendor = "Paper Co", Category = "Office", Total = 15.5m, DateIssued = new DateTime(2024, 5, 9), TaxCategory = 8 },
            };
        }

        static string TempFile(string extension)
        {
            // A GUID name keeps tests from sharing a file; the file itself is not created here.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }

        [Fact]
        public void CsvHasAHeaderAndOneQuotedLinePerReceipt()
        {
            var file = TempFile(".csv");
            try
            {
                // Totals use InvariantCulture and keep their decimal scale, so 42.20m prints as
                // 42.20, 310m as 310 and 15.5m as 15.5, whatever the current culture.
                var rows = ThreeReceipts().Select(x => new[] { x.Vendor, x.Total.ToString(CultureInfo.InvariantCulture), x.Description });
                Assert.True(new CSVExporter().Write(file, new[] { "Vendor", "Total", "Description" }, rows));

                // The file starts with the UTF-8 byte order mark EF BB BF.
                Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, File.ReadAllBytes(file).Take(3));
                // Only the first description is quoted: its comma forces the quotes, and each
                // inner quote is doubled. A null description becomes an empty last field.
                Assert.Equal(new[] { "Vendor,Total,Description", "Corner Cafe,42.20,\"Lunch, \"\"team\"\"\"", "Sky Air,310,", "Paper Co,15.5," }, File.ReadAllLines(file));

                // A file that cannot be written is reported, so no export is counted.
                Assert.False(new CSVExporter().Write(Path.Combine(file + ".missing", "a.csv"), new[] { "Vendor" }, rows));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void QifIsReadBackWithItsCategoriesAndAccount()
        {
            var file = TempFile(".qif");
            try
            {
                // The true flag with account Checking of type Bank writes an account block first,
                // which is why the !Type:Bank header is at index 4 rather than first.
                new QifWriter().Write(file, ThreeReceipts(), true, "Checking", "Bank");
                new QifReader().Read(file, out var categories, out var accounts);
                // Categories come back in receipt order, with a subcategory joined to its category
                // by ':' (Travel plus Air gives Travel:Air).
                Assert.Equal(new[] { "Meals", "Travel:Air", "Office" }, categories);
                Assert.Equal(Tuple.Create("Checking", "Bank"), accounts.Single());
                var lines = File.ReadAllLines(file);
                Assert.Equal("!Type:Bank", lines[4]);
                // Dates are written month first with a four-digit year, so 2 May 2024 becomes
                // D05/02/2024.
                Assert.Equal(new[] { "D05/02/2024", "D05/06/2024", "D05/09/2024" }, lines.Where(x => x.StartsWith("D")));
                // Amounts are negated and given two decimals: 310m becomes T-310.00 and 15.5m
                // becomes T-15.50.
                Assert.Equal(new[] { "T-42.20", "T-310.00", "T-15.50" }, lines.Where(x => x.StartsWith("T-")));

                // Without an account Quicken asks for one, and they are cash transactions.
                new QifWriter().Write(file, ThreeReceipts(), false, "Cash", string.Empty);
                // The same file is overwritten, and with no account block written the reader
                // returns no accounts.
                new QifReader().Read(file, out categories, out accounts);
                Assert.Empty(accounts);
                Assert.Equal("!Type:Cash", File.ReadLines(file).First());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void QifReaderTakesTheCategoryListButNoTransfersOrClasses()
        {
            var file = TempFile(".qif");
            try
            {
                // A hand-written QIF: an account block between AutoSwitch options, a category
                // list, then two bank transactions with short dates such as D1/5'24.
                File.WriteAllLines(file, new[]
                {
                    "!Option:AutoSwitch", "!Account", "NSavings", "TBank", "^", "!Clear:AutoSwitch",
                    "!Type:Cat", "NAuto:Fuel", "DGas", "E", "^",
                    "!Type:Bank", "D1/5'24", "T-20.00", "L[Savings]", "^", "D1/6'24", "T-8.00", "LMeals/Business", "^",
                });
                new QifReader().Read(file, out var categories, out var accounts);
                // Auto:Fuel comes from the category list. The bracketed [Savings] is a transfer
                // and not a category, and the class after '/' is cut from Meals/Business.
                Assert.Equal(new[] { "Auto:Fuel", "Meals" }, categories);
                // The account comes from the !Account block, with its type taken from the T line.
                Assert.Equal(Tuple.Create("Savings", "Bank"), accounts.Single());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TxfHasOneDetailRecordPerReceiptUnderItsCategoryNumber()
        {
            // The category file is read from the test assembly's output folder.
            var categoryFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CategoryInformation.txt");
            var file = TempFile(".txf");
            try
            {
                new TurboTaxWrite(categoryFile).Write(file, ThreeReceipts());
                var lines = File.ReadAllLines(file);
                Assert.Equal("V042", lines[0]);
                // Each receipt gives one TD detail record. Its N line is the category number for
                // its tax id, its $ line the total with two decimals, and its P line the vendor,
                // all in receipt order.
                Assert.Equal(3, lines.Count(x => x == "TD"));
                Assert.Equal(new[] { "N294", "N317", "N313" }, lines.Where(x => x.StartsWith("N")));
                Assert.Equal(new[] { "$42.20", "$310.00", "$15.50" }, lines.Where(x => x.StartsWith("$")));
                Assert.Equal(new[] { "PCorner Cafe", "PSky Air", "PPaper Co" }, lines.Where(x => x.StartsWith("P")));

                // The list shows "schedule - category"; ids of no category give nothing.
                var categories = new TaxCategoryUtility(categoryFile);
                // Id 10 yields its schedule and its category separately.
                Assert.Equal("Schedule C", categories.GetScheduleFromID(10));
                Assert.Equal("Travel", categories.GetCategoryFromID(10));
                Assert.Equal(string.Empty, categories.GetCategoryFromID(2));
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// An IImageFile with no bitmap that hands its receipt only to the receipt property
        /// keyword; any other keyword gives null.
        /// </summary>
        class ReceiptPage : IImageFile
        {
            readonly ReceiptInfo receipt;

            public ReceiptPage(ReceiptInfo receipt)
            {
                this.receipt = receipt;
            }

            public string FileName => "00001.rcp";

            public IBitmapImage GetBitmap() => null;

            public object GetProperty(string keyword) => keyword == ReceiptPropertySchmeItem.ImagePropertyKeyword ? receipt : null;
        }

        [Fact]
        public void FileNameIsMadeFromTheReceiptFieldsTheSchemeNames()
        {
            // The culture is switched to invariant for this thread and restored in finally, so the
            // total formats as 42.20 with a dot.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // The items are applied in order with '_' between them. Tracing this receipt:
                // Receipt, then A/B Cafe with its slash replaced, then nothing for the missing
                // invoice number, then Meals, then 42.20.
                var scheme = new FileNamingScheme2(new INamingSchemeItem[]
                {
                    new FixedStringCharacterNamingItem("Receipt", false),
                    new ReceiptVenderNamingSchmeItem(),
                    new InvoiceNumberNamingSchmeItem(),
                    new ReceiptCategoryNamingSchmeItem(),
                    new ReceiptTotalNamingSchmeItem(),
                });
                var receipt = new ReceiptInfo(DateTime.Now, DateTime.Now) { Vendor = "A/B Cafe", Category = "Meals", Total = 42.20m };

                // An empty field adds nothing, not even its separator; a character no file name
                // takes becomes '_'.
                Assert.Equal("Receipt_A_B Cafe_Meals_42.20", scheme.ToString(new ReceiptPage(receipt)));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// A QuickBooks Online company (realm R1): two vendors, an expense and a bank account, a
        /// GST tax code; bills, purchases and new vendors get ids, and attachments are taken.
        /// </summary>
        static LocalHttpServer Company(Func<LocalHttpServer.Request, Tuple<int, string>> onTransaction = null)
        {
            // Routes on method and path. Requests to /query are told apart by the text of their
            // query, and a query naming none of the three types breaks out to the 404.
            return new LocalHttpServer(request =>
            {
                switch (request.Method + " " + request.Path)
                {
                    case "GET /v3/company/R1/query":
                        // Existing vendors have ids 56 and 58, and every vendor created through
                        // POST /vendor gets 57.
                        if (request.Query.Contains("from Vendor"))
                            return Tuple.Create(200, "{\"QueryResponse\":{\"Vendor\":[{\"Id\":\"56\",\"DisplayName\":\"Corner Cafe\"},{\"Id\":\"58\",\"DisplayName\":\"Paper Co\"}]}}");
                        if (request.Query.Contains("from Account"))
                            return Tuple.Create(200, "{\"QueryResponse\":{\"Account\":[{\"Id\":\"7\",\"Name\":\"Meals\",\"AccountType\":\"Expense\"},{\"Id\":\"35\",\"Name\":\"Business Bank\",\"AccountType\":\"Bank\"},{\"Id\":\"36\",\"Name\":\"Petty Cash\",\"AccountType\":\"Other Current Asset\"}]}}");
                        if (request.Query.Contains("from TaxCode"))
                            return Tuple.Create(200, "{\"QueryResponse\":{\"TaxCode\":[{\"Id\":\"4\",\"Name\":\"GST\",\"PurchaseTaxRateList\":{\"TaxRateDetail\":[{\"TaxRateRef\":{\"value\":\"9\"}}]}}]}}");
                        break;
                    case "POST /v3/company/R1/vendor":
                        return Tuple.Create(200, "{\"Vendor\":{\"Id\":\"57\"}}");
                    case "POST /v3/company/R1/bill":
                    case "POST /v3/company/R1/purchase":
                    case "POST /v3/company/R1/vendorcredit":
                        // Bill, purchase and vendor credit share one handler. The default body has
                        // both a Bill id 145 and a Purchase id 146, so either transaction finds
                        // its id.
                        return onTransaction?.Invoke(request) ?? Tuple.Create(200, "{\"Bill\":{\"Id\":\"145\"},\"Purchase\":{\"Id\":\"146\"}}");
                    case "POST /v3/company/R1/upload":
                        // Every attachment upload is answered with Attachable id 900.
                        return Tuple.Create(200, "{\"AttachableResponse\":[{\"Attachable\":{\"Id\":\"900\"}}]}");
                    case "POST /oauth2/v1/tokens/bearer":
                        // The token endpoint always refuses with invalid_grant.
                        return Tuple.Create(400, "{\"error\":\"invalid_grant\"}");
                }
                return Tuple.Create(404, "");
            });
        }

        [Fact]
        public async Task QuickBooksOnlineListsVendorsAndUploadsABillWithItsImage()
        {
            using (var server = Company())
            {
                // The static endpoint is set before the helper is created, and each test sets it
                // to its own server.
                Setting.kApiEndPoint = server.BaseUri;
                var helper = new QBUploadHelper("R1", "token");

                // Names come back in the order the vendor query returned them.
                Assert.Equal(new[] { "Corner Cafe", "Paper Co" }, (await helper.GetVendorListAsync()).Select(x => x.Name));

                var image = TempFile(".jpg");
                // The image holds only the JPEG start and end markers; the test checks that it is
                // attached, not its content.
                File.WriteAllBytes(image, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
                try
                {
                    var receipt = new ReceiptInfo(DateTime.Now, DateTime.Now) { Vendor = "Corner Cafe", Category = "Meals", Total = 42.20m, DateIssued = new DateTime(2024, 5, 2), DueDate = new DateTime(2024, 6, 1), InvoiceNo = "R-100" };
                    Assert.True(await helper.UploadBill(receipt, new[] { image }));
                }
                finally
                {
                    File.Delete(image);
                }

                // Single also shows that only one bill was posted, and the access token goes in a
                // Bearer Authorization header.
                var posted = server.Requests.Single(x => x.Path.EndsWith("/bill"));
                Assert.Equal("Bearer token", posted.Headers["Authorization"]);
                var bill = JObject.Parse(posted.Text);
                // Corner Cafe already exists, so the bill refers to its id 56, and Meals resolves
                // to account 7.
                Assert.Equal("56", (string)bill["VendorRef"]["value"]);
                Assert.Equal("2024-05-02", (string)bill["TxnDate"]);
                Assert.Equal("2024-06-01", (string)bill["DueDate"]);
                Assert.Equal("R-100", (string)bill["DocNumber"]);
                Assert.Equal(42.20m, (decimal)bill["Line"][0]["Amount"]);
                Assert.Equal("7", (string)bill["Line"][0]["AccountBasedExpenseLineDetail"]["AccountRef"]["value"]);
                // The attachment refers to bill 145, the id from the bill's answer, so it can only
                // be posted after the bill. Its body carries the Bill type, that id and a part
                // named file_content_0.
                var attachment = server.Requests.Single(x => x.Path.EndsWith("/upload")).Text;
                Assert.Contains("\"type\": \"Bill\"", attachment);
                Assert.Contains("\"value\": \"145\"", attachment);
                Assert.Contains("file_content_0", attachment);
            }
        }

        [Fact]
        public async Task ACheckToANewVendorAddsTheVendorAndIsPaidFromTheBankAccount()
        {
            using (var server = Company())
            {
                Setting.kApiEndPoint = server.BaseUri;
                // New Bakery is not among the listed vendors. The receipt pays from Business Bank
                // and names GST as its sales tax.
                var receipt = new ReceiptInfo(DateTime.Now, DateTime.Now) { Vendor = "New Bakery", Category = "Meals", PaymentAccount = "Business Bank", SalesTax = "GST", Total = 11m };

                Assert.True(await new QBUploadHelper("R1", "token").UploadCheck(receipt, new string[0]));

                // The vendor is created under the receipt's vendor name, and the id 57 the server
                // returns is then used in the check.
                Assert.Equal("New Bakery", (string)JObject.Parse(server.Requests.Single(x => x.Path.EndsWith("/vendor")).Text)["DisplayName"]);
                var check = JObject.Parse(server.Requests.Single(x => x.Path.EndsWith("/purchase")).Text);
                Assert.Equal("57", (string)check["EntityRef"]["value"]);
                Assert.Equal("Vendor", (string)check["EntityRef"]["type"]);
                // A check is posted as a purchase with PaymentType Check, paid from account 35.
                // GST's tax code 4 goes on the line, and amounts are treated as tax-inclusive.
                Assert.Equal("Check", (string)check["PaymentType"]);
                Assert.Equal("35", (string)check["AccountRef"]["value"]);
                Assert.Equal("4", (string)check["Line"][0]["AccountBasedExpenseLineDetail"]["TaxCodeRef"]["value"]);
                Assert.Equal("TaxInclusive", (string)check["GlobalTaxCalculation"]);
            }
        }

        [Fact]
        public async Task RefusalsBecomeTheExceptionsTheExportCatches()
        {
            // A validation fault in the service's error shape: Message, Detail and code sit inside
            // Fault.Error, and the fault type sits beside that list.
            const string fault = "{\"Fault\":{\"Error\":[{\"Message\":\"Invalid tax rate\",\"Detail\":\"The tax rate is not valid for this transaction\",\"code\":\"6000\"}],\"type\":\"ValidationFault\"}}";
            using (var server = Company(request => Tuple.Create(400, fault)))
            {
                Setting.kApiEndPoint = server.BaseUri;
                // The refresh below goes to this server, which answers with invalid_grant.
                Setting.kTokenEndPoint = server.BaseUri + "oauth2/v1/tokens/bearer";
                var helper = new QBUploadHelper("R1", "token");
                var receipt = new ReceiptInfo(DateTime.Now, DateTime.Now) { Vendor = "Corner Cafe", Category = "Meals", PaymentAccount = "Petty Cash", Total = 5m };

                // An expense needs a bank or credit card account: nothing is sent without one.
                await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => helper.UploadExpence(receipt, new string[0]));
                // Only POSTs are ruled out here; GET queries are not checked.
                Assert.DoesNotContain(server.Requests, x => x.Method == "POST");

                // The vendor credit reaches the server and gets the 400. The fault type and each
                // field of the first error land on the exception.
                var refused = await Assert.ThrowsAsync<QBOUploadException>(() => helper.UploadVendorCredit(receipt, new string[0]));
                Assert.Equal("ValidationFault", refused.Type);
                Assert.Equal("6000", refused.Code);
                Assert.Equal("Invalid tax rate", refused.Message);
                Assert.Equal("The tax rate is not valid for this transaction", refused.Detail);

                // RefreshAccessToken is static; with the token endpoint set above, the
                // invalid_grant answer becomes QBORefreshTokenException.
                await Assert.ThrowsAsync<QBORefreshTokenException>(() => QBUploadHelper.RefreshAccessToken("expired"));
            }
        }
    }

    /// <summary>
    /// DralaNia (012) is WPF; these run its WPF-free parts under Mono.
    /// </summary>
    public class DralaNiaEditPaneTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder and
        /// database.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly ReceiptDataBase db;
        readonly ReceiptInfo listed;

        public DralaNiaEditPaneTests()
        {
            var path = Path.Combine(folder, "Data", "receipt.db");
            // The database file is initialized before it is opened; the error callback returns
            // false.
            Assert.True(ReceiptDataBase.InitializeDataBase(path, err => false));
            db = new ReceiptDataBase(path);
            // One receipt, Corner Cafe for 11, with no images, so Single below finds it.
            db.AddReceipt(new ReceiptInfo(DateTime.Now, DateTime.Now) { Vendor = "Corner Cafe", Total = 11m }, new ReceiptDB.Model.ImageInfo[0], true);
            // The main list's item, as MainViewModel hands it to the edit pane.
            listed = db.Receipts().Single();
        }

        public void Dispose()
        {
            // The database is closed before its folder is deleted.
            db.Dispose();
            Directory.Delete(folder, true);
        }

        // Edit a receipt (J6): fields typed into the edit pane reach the list's receipt, the database
        // and the vendor list only when committed.
        [Fact]
        public void EditedFieldsAreCommittedToTheReceiptTheDatabaseAndTheLists()
        {
            var edit = new ReceiptEditViewModel();
            // The pane reads its fields from the given receipt and its lists, such as vendors,
            // from the given database.
            edit.UpdateData(listed, db, false);
            Assert.Equal("Corner Cafe", edit.Vendor);
            Assert.Contains(edit.Vendors, x => x.Name == "Corner Cafe");

            edit.Vendor = "Book Shop";
            edit.Total = 12.5m;
            // Typing changes only the pane; the listed receipt still holds the old vendor.
            Assert.Equal("Corner Cafe", listed.Vendor);

            // CommitData writes into the same listed object, saves the receipt and adds the new
            // vendor to the database's vendor list.
            edit.CommitData();
            Assert.Equal("Book Shop", listed.Vendor);
            var stored = db.Receipts().Single();
            Assert.Equal("Book Shop", stored.Vendor);
            Assert.Equal(12.5m, stored.Total);
            Assert.Contains(db.Vendors(), x => x.Value == "Book Shop");
        }

        [Fact]
        public void UndoGoesBackOneRecordedEditAndAnOcrResultIsOneStep()
        {
            var edit = new ReceiptEditViewModel();
            edit.UpdateData(listed, db, false);
            // A freshly loaded receipt has nothing to undo.
            Assert.False(edit.UndoCommand.CanExecute(null));

            edit.Vendor = "A";
            // AddUndo records the pane's state under the name of the changed field.
            edit.AddUndo("Vendor");
            edit.AddUndo("Vendor"); // nothing changed since: no second step
            // A copy of the current receipt with OCR values replaces the pane's fields as one undo
            // step, and the copy keeps the receipt's Id.
            edit.UpdateCurrentInfoAndAddUndo(new ReceiptInfo(edit.CurrentReceipt) { Vendor = "OCR", Total = 99m });
            Assert.Equal(listed.Id, edit.CurrentReceipt.Id);

            // The first undo reverts the whole OCR result at once, vendor back to A and total back
            // to 11. The second undo returns to the loaded receipt, after which nothing is left.
            edit.UndoCommand.Execute(null);
            Assert.Equal("A", edit.Vendor);
            Assert.Equal(11m, edit.Total);
            edit.UndoCommand.Execute(null);
            Assert.Equal("Corner Cafe", edit.Vendor);
            Assert.False(edit.UndoCommand.CanExecute(null));
        }

        [Fact]
        public void ConfirmingSavesTheReceiptAndTellsTheMainView()
        {
            var edit = new ReceiptEditViewModel();
            edit.UpdateData(listed, db, true);
            string raised = null;
            // The handler keeps the property name of the last event raised.
            edit.ConfirmedReceived += (s, e) => raised = e.PropertyName;
            edit.Description = "lunch";

            // Setting IsConfirmed saves at once, without CommitData, and saves the uncommitted
            // description with it.
            edit.IsConfirmed = true;

            Assert.Equal("Status", raised);
            var stored = db.Receipts().Single();
            Assert.Equal(DocumentStatus.Confirmed, stored.Status);
            Assert.Equal("lunch", stored.Description);
        }

        // The tax boxes: the categories of the file beside the program under their schedule, and a
        // tax type or a category is what the receipt keeps as its tax category.
        [Fact]
        public void TaxCategoryIsChosenFromTheCategoryFileOrSetBackToATaxType()
        {
            var edit = new ReceiptEditViewModel();
            edit.UpdateData(listed, db, false);
            // A receipt with no tax category starts as TaxType.Non.
            Assert.Equal(TaxType.Non, edit.TaxType);
            // The list opens with a separator row that carries the schedule name ahead of that
            // schedule's categories.
            Assert.True(edit.TaxCategories[0].IsSeparator);
            Assert.Equal("Schedule C", edit.TaxCategories[0].Schedule);

            // Choosing a category id clears TaxType, and after commit the receipt stores that id,
            // 10 for Travel.
            edit.TaxCategory = edit.TaxCategories.Single(x => x.Category == "Travel").Id;
            Assert.Null(edit.TaxType);
            edit.CommitData();
            Assert.Equal(10, db.Receipts().Single().TaxCategory);

            // Choosing a tax type again sets TaxCategory back to 0.
            edit.TaxType = TaxType.Non;
            Assert.Equal(0, edit.TaxCategory);
        }

        [Fact]
        public void RemovingAListEntryHidesItButPresetEntriesStay()
        {
            var edit = new ReceiptEditViewModel();
            edit.UpdateData(listed, db, false);

            // Removing a vendor takes it off the pane's list and out of the database's vendor
            // list.
            edit.RemoveVendor(edit.Vendors.Single(x => x.Value == "Corner Cafe"));
            edit.RemovePaymentMethod(edit.PaymentMethods.Single(x => x.Value == "Cash"));

            Assert.DoesNotContain(edit.Vendors, x => x.Value == "Corner Cafe");
            Assert.DoesNotContain(db.Vendors(), x => x.Value == "Corner Cafe");
            // Cash is a preset payment method, so it stays in the database after
            // RemovePaymentMethod.
            Assert.Contains(db.PaymentMethods(), x => x.Value == "Cash");
        }
    }
}
