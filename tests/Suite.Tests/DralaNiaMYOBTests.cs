/*
 * Checks the bill upload to an accounting company file against a LocalHttpServer that answers the
 * account, supplier and bill endpoints. CompanyFile keeps one supplier list for the server's whole
 * life. A supplier GET returns that list, and a supplier POST appends to it, so the first upload
 * for any vendor starts with no suppliers. Each test builds the helper on the server's base URI
 * plus "cf" and calls UploadBillCreateJson. It then reads the recorded requests to check what was
 * sent, or checks which exception came back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DralaNia.MYOB;
using Newtonsoft.Json.Linq;
using ReceiptDB.Model;
using ScanManagerReceipt.MYOB;
using Xunit;

namespace Suite.Tests
{
    public class DralaNiaMYOBTests
    {
        /// <summary>
        /// Builds a bill with a fixed total, fixed dates and 30-day terms; only vendor and category
        /// vary, so a test can choose a known or unknown supplier and an account that exists or
        /// not.
        /// </summary>
        static ReceiptInfo Receipt(string vendor, string category)
        {
            return new ReceiptInfo(DateTime.Now, DateTime.Now)
            {
                DocumentType = AccountingDocumentType.Bill,
                Vendor = vendor,
                Category = category,
                Total = 110.50m,
                DateIssued = new DateTime(2024, 3, 1),
                DueDate = new DateTime(2024, 3, 31),
                Terms = 30,
                InvoiceNo = "INV-7",
            };
        }

        /// <summary>
        /// An AccountRight company file with one expense account and the suppliers posted to it.
        /// </summary>
        static LocalHttpServer CompanyFile(Func<LocalHttpServer.Request, Tuple<int, string>> onBill)
        {
            // Shared by every request to this server and empty at first, so a supplier exists only
            // after the uploader has posted it.
            var suppliers = new JArray();
            return new LocalHttpServer(request =>
            {
                // Routes on method and path together; any other combination falls through to a 404
                // with an empty body.
                switch (request.Method + " " + request.Path)
                {
                    case "GET /cf/GeneralLedger/Account":
                        // Meals is the only account, so a receipt in any other category finds
                        // none; its tax code UID tax-gst is what a new supplier is expected to buy
                        // under.
                        return Tuple.Create(200, "{\"Items\":[{\"UID\":\"acc-meals\",\"Name\":\"Meals\",\"Type\":\"Expense\",\"TaxCode\":{\"UID\":\"tax-gst\",\"Code\":\"GST\"}}]}");
                    case "GET /cf/Contact/Supplier":
                        return Tuple.Create(200, new JObject { ["Items"] = suppliers }.ToString());
                    case "POST /cf/Contact/Supplier":
                        // The UID is built from the count before Add, so the first supplier is
                        // sup-0 and the next sup-1. The 201 answer has an empty body and carries
                        // no UID, so sup-0 can only be learned from the supplier GET.
                        suppliers.Add(new JObject { ["UID"] = "sup-" + suppliers.Count, ["CompanyName"] = JObject.Parse(request.Text)["CompanyName"] });
                        return Tuple.Create(201, "");
                    case "POST /cf/Purchase/Bill/Service":
                        // How the bill is answered is left to each test, so one server shape
                        // covers both acceptance and refusal.
                        return onBill(request);
                }
                return Tuple.Create(404, "");
            });
        }

        [Fact]
        public async Task BillForANewVendorCreatesTheSupplierThenPostsTheBill()
        {
            // Every bill is accepted with 201 and an empty body.
            using (var server = CompanyFile(request => Tuple.Create(201, "")))
            {
                // The user name and password given here come back as the x-myobapi-cftoken header,
                // which is base64 of "Administrator:secret".
                var helper = new MyObUploadHelper("token", server.BaseUri + "cf", "Administrator", "secret", false);

                Assert.True(await helper.UploadBillCreateJson(Receipt("Corner Cafe", "Meals")));

                // Single also proves the supplier was posted exactly once.
                var created = server.Requests.Single(x => x.Method == "POST" && x.Path == "/cf/Contact/Supplier");
                var supplier = JObject.Parse(created.Text);
                Assert.Equal("Corner Cafe", (string)supplier["CompanyName"]);
                Assert.Equal("tax-gst", (string)supplier["BuyingDetails"]["TaxCode"]["UID"]);

                var billRequest = server.Requests.Single(x => x.Path == "/cf/Purchase/Bill/Service");
                var bill = JObject.Parse(billRequest.Text);
                // sup-0 is the supplier the server made during this upload, so the bill refers to
                // the newly created supplier.
                Assert.Equal("sup-0", (string)bill["Supplier"]["UID"]);
                Assert.Equal("acc-meals", (string)bill["Lines"][0]["Account"]["UID"]);
                Assert.Equal(110.50m, (decimal)bill["Lines"][0]["Total"]);
                // The receipt's Terms of 30 become BalanceDueDate, and the issue date is sent as
                // yyyy-MM-dd with no time part.
                Assert.Equal(30, (int)bill["Terms"]["BalanceDueDate"]);
                Assert.Equal("2024-03-01", (string)bill["Date"]);
                Assert.True((bool)bill["IsTaxInclusive"]);
                Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("Administrator:secret")), billRequest.Headers["x-myobapi-cftoken"]);
                Assert.Equal("v2", billRequest.Headers["x-myobapi-version"]);
            }
        }

        [Fact]
        public async Task RefusedBillsAndMissingAccountsAreReportedByTheirExceptions()
        {
            // The refusal carries an Errors array. The exception is expected to take its
            // ErrorCode, as the string "4224", and its Message.
            const string refusal = "{\"Errors\":[{\"Name\":\"ConversionMonth\",\"Message\":\"Date is before the conversion month\",\"ErrorCode\":4224,\"Severity\":\"Error\"}]}";
            using (var server = CompanyFile(request => Tuple.Create(400, refusal)))
            {
                // No company-file credentials here, yet the refused bill below still reaches the
                // server and gets its 400.
                var helper = new MyObUploadHelper("token", server.BaseUri + "cf", null, null, false);

                var refused = await Assert.ThrowsAsync<MyObUploadException>(() => helper.UploadBillCreateJson(Receipt("Corner Cafe", "Meals")));
                Assert.Equal("4224", refused.Code);
                Assert.Equal("Date is before the conversion month", refused.Message);

                // Travel has no account in this company file, and an empty vendor name is refused
                // with its own exception type.
                await Assert.ThrowsAsync<AccountNotFoundException>(() => helper.UploadBillCreateJson(Receipt("Corner Cafe", "Travel")));
                await Assert.ThrowsAsync<SupplierEmptyException>(() => helper.UploadBillCreateJson(Receipt("", "Meals")));
            }
        }
    }
}
