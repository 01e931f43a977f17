/*
 * Runs XEROUploadHelper against a LocalHttpServer that fakes the accounting API, routing each
 * request by method and path. The first test lists accounts, uploads a bill with one image, and
 * checks the posted invoice JSON and the attachment bytes. The second test checks which exception
 * each refusal becomes: an unknown category, a validation error, a rate limit and a refused token
 * refresh. Both tests point the static Setting endpoints at the server before building the helper,
 * so these values persist after a test ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DralaNia.Xero;
using Newtonsoft.Json.Linq;
using ReceiptDB.Model;
using Xero.NetStandard.OAuth2.Model.Accounting;
using Xunit;

namespace Suite.Tests
{
    public class XEROUtilityTests
    {
        const string Accounts = "{\"Accounts\":[{\"Code\":\"420\",\"Name\":\"Meals\",\"BankAccountType\":\"\"},{\"Code\":\"090\",\"Name\":\"Business Bank\",\"BankAccountType\":\"BANK\"}]}";

        /// <summary>
        /// The category must name an account from the list for the upload to go ahead; the total
        /// and invoice number are checked later in the posted JSON.
        /// </summary>
        static ReceiptInfo Receipt(string category)
        {
            return new ReceiptInfo(DateTime.Now, DateTime.Now)
            {
                Vendor = "Corner Cafe",
                Category = category,
                Total = 42.20m,
                DateIssued = new DateTime(2024, 5, 2),
                InvoiceNo = "R-100",
            };
        }

        [Fact]
        public async Task ListsAccountsAndUploadsABillWithItsImage()
        {
            using (var server = new LocalHttpServer(request =>
            {
                // The route key is the method and path joined by a space; any unmatched request
                // gets 404 with an empty body.
                switch (request.Method + " " + request.Path)
                {
                    case "GET /api.xro/2.0/Accounts":
                        return Tuple.Create(200, Accounts);
                    case "POST /api.xro/2.0/Invoices":
                        return Tuple.Create(200, "{\"Invoices\":[{\"InvoiceID\":\"inv-1\"}]}");
                    case "PUT /api.xro/2.0/Invoices/inv-1/Attachments/page1.jpg":
                        return Tuple.Create(200, "{\"Attachments\":[{\"FileName\":\"page1.jpg\"}]}");
                }
                return Tuple.Create(404, "");
            }))
            {
                Setting.kApiEndPoint = server.BaseUri.TrimEnd('/');
                var helper = new XEROUploadHelper("tenant-1", "token");

                var accounts = await helper.GetAccountListAsync();
                Assert.Equal(new[] { "Meals", "Business Bank" }, accounts.Select(x => x.Name));
                Assert.Null(accounts[0].BankAccountType);
                Assert.Equal(Account.BankAccountTypeEnum.BANK, accounts[1].BankAccountType);

                var image = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "page1.jpg");
                Directory.CreateDirectory(Path.GetDirectoryName(image));
                File.WriteAllBytes(image, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
                try
                {
                    Assert.True(await helper.UploadBill(Receipt("Meals"), new[] { image }));
                }
                finally
                {
                    // Runs even if the upload throws, so the temp directory does not outlive the
                    // test.
                    Directory.Delete(Path.GetDirectoryName(image), true);
                }

                // Single fails if the bill was posted zero times or more than once.
                var posted = server.Requests.Single(x => x.Method == "POST");
                Assert.Equal("tenant-1", posted.Headers["xero-tenant-id"]);
                var invoice = JObject.Parse(posted.Text)["Invoices"][0];
                Assert.Equal("ACCPAY", (string)invoice["Type"]);
                Assert.Equal("Corner Cafe", (string)invoice["Contact"]["Name"]);
                Assert.Equal("R-100", (string)invoice["InvoiceNumber"]);
                // Category "Meals" has to resolve to account code 420 from the listed accounts.
                Assert.Equal("420", (string)invoice["LineItems"][0]["AccountCode"]);
                Assert.Equal(42.20m, (decimal)invoice["LineItems"][0]["UnitAmount"]);
                var attachment = server.Requests.Single(x => x.Method == "PUT");
                // The attachment body must be the image file's bytes, sent unchanged.
                Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }, attachment.Body);
            }
        }

        [Fact]
        public async Task RefusalsBecomeTheExceptionsTheUploadAndLoginRetryCatch()
        {
            // The test expects Type to become the exception's Type and the first nested validation
            // message to become its Detail.
            const string validation = "{\"Type\":\"ValidationException\",\"Message\":\"A validation exception occurred\",\"Elements\":[{\"ValidationErrors\":[{\"Message\":\"Contact name is required\"}]}]}";
            using (var server = new LocalHttpServer(request =>
            {
                switch (request.Method + " " + request.Path)
                {
                    case "GET /api.xro/2.0/Accounts":
                        return Tuple.Create(200, Accounts);
                    case "POST /api.xro/2.0/CreditNotes":
                        return Tuple.Create(400, validation);
                    case "POST /connect/token":
                        return Tuple.Create(400, "{\"error\":\"invalid_grant\"}");
                    case "GET /api.xro/2.0/Contacts":
                        return Tuple.Create(429, "{\"Title\":\"Too Many Requests\",\"Detail\":\"Rate limit exceeded\"}");
                }
                return Tuple.Create(404, "");
            }))
            {
                Setting.kApiEndPoint = server.BaseUri.TrimEnd('/');
                Setting.kIdentityEndPoint = server.BaseUri.TrimEnd('/');
                var helper = new XEROUploadHelper("tenant-1", "token");

                await Assert.ThrowsAsync<XeroInvalidClassificationException>(() => helper.UploadBill(Receipt("Travel"), new string[0]));
                Assert.DoesNotContain(server.Requests, x => x.Method == "POST");

                var refused = await Assert.ThrowsAsync<XeroUploadException>(() => helper.UploadCreditNote(Receipt("Meals"), new string[0]));
                Assert.Equal("ValidationException", refused.Type);
                Assert.Equal("Contact name is required", refused.Detail);

                // A 429 reply comes back as the client library's ApiException carrying the status
                // code, not as one of the helper's own exceptions.
                var limited = await Assert.ThrowsAsync<Xero.NetStandard.OAuth2.Client.ApiException>(() => helper.GetContactListAsync(DateTime.Today));
                Assert.Equal(429, limited.ErrorCode);
                Assert.NotNull(server.Requests.Last().Headers["If-Modified-Since"]);

                // The token endpoint's 400 invalid_grant reply has to surface as
                // XeroRefreshTokenException.
                await Assert.ThrowsAsync<XeroRefreshTokenException>(() => XEROUploadHelper.RefreshAccessToken("expired"));
            }
        }
    }
}
