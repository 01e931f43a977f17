using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using DralaNia.MYOB;
using ReceiptDB.Model;

namespace DralaNia.QuickBooks
{
    /// <summary>
    /// A vendor of the QuickBooks Online company.
    /// </summary>
    public class VendorInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The QuickBooks Online API client: tokens, the company's lists the receipt manager imports,
    /// and bills, expenses, checks and vendor credits with their images. One instance serves one
    /// company (realm) with one access token.
    /// </summary>
    public class QBUploadHelper
    {
        readonly string realmId;
        readonly string accessToken;

        public QBUploadHelper(string realmId, string accessToken)
        {
            this.realmId = realmId;
            this.accessToken = accessToken;
        }

        /// <summary>
        /// An account of the chart of accounts; ParentId is null for a top-level account.
        /// </summary>
        public class AccountInfo
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string ParentId { get; set; }
            public string AccountType { get; set; }
        }

        public class PaymentMethodInfo
        {
            public string Id { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// A sales tax code with the ids of the rates it charges on purchases.
        /// </summary>
        public class TaxCodeInfo
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public List<string> RateIdList { get; set; } = new List<string>();
        }

        #region tokens

        /// <summary>
        /// Trades the authorization code of a sign-in for tokens.
        /// </summary>
        public static Task<OAuth2Info> GetAccessToken(string authCode)
        {
            return RequestToken(new Dictionary<string, string>
            {
                { "grant_type", "authorization_code" },
                { "code", authCode },
                { "redirect_uri", Setting.kRedirectURI },
            });
        }

        /// <summary>
        /// Trades the refresh token for new tokens; QBORefreshTokenException when Intuit refuses it.
        /// </summary>
        public static Task<OAuth2Info> RefreshAccessToken(string refreshToken)
        {
            return RequestToken(new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "refresh_token", refreshToken },
            });
        }

        static async Task<OAuth2Info> RequestToken(Dictionary<string, string> form)
        {
            using (var client = new HttpClient())
            using (var body = new FormUrlEncodedContent(form))
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(Setting.kClientID + ":" + Setting.kClientSecret)));
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                using (var response = await client.PostAsync(Setting.kTokenEndPoint, body))
                {
                    if (form["grant_type"] == "refresh_token" && (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.Unauthorized))
                    {
                        throw new QBORefreshTokenException();
                    }
                    response.EnsureSuccessStatusCode();
                    var result = JObject.Parse(await response.Content.ReadAsStringAsync());
                    return new OAuth2Info
                    {
                        AccessToken = result["access_token"]?.ToString(),
                        RefreshToken = result["refresh_token"]?.ToString(),
                    };
                }
            }
        }

        #endregion

        #region lists

        public async Task<string> GetCompanyName()
        {
            var result = await Send(HttpMethod.Get, "companyinfo/" + realmId, null);
            return result["CompanyInfo"]?["CompanyName"]?.ToString();
        }

        public async Task<List<VendorInfo>> GetVendorListAsync()
        {
            return (await Query("Vendor", null)).Select(x => new VendorInfo
            {
                Id = x["Id"]?.ToString(),
                Name = x["DisplayName"]?.ToString(),
            }).ToList();
        }

        public async Task<List<AccountInfo>> GetAccountListAsync()
        {
            return (await Query("Account", null)).Select(x => new AccountInfo
            {
                Id = x["Id"]?.ToString(),
                Name = x["Name"]?.ToString(),
                ParentId = x["ParentRef"]?["value"]?.ToString(),
                AccountType = x["AccountType"]?.ToString(),
            }).ToList();
        }

        /// <summary>
        /// With modifiedSince only the methods changed since then.
        /// </summary>
        public async Task<List<PaymentMethodInfo>> GetPaymentMethodsAsync(DateTime? modifiedSince = null)
        {
            return (await Query("PaymentMethod", modifiedSince)).Select(x => new PaymentMethodInfo
            {
                Id = x["Id"]?.ToString(),
                Name = x["Name"]?.ToString(),
            }).ToList();
        }

        public async Task<List<TaxCodeInfo>> GetSalesTaxAsync()
        {
            return (await Query("TaxCode", null)).Select(x => new TaxCodeInfo
            {
                Id = x["Id"]?.ToString(),
                Name = x["Name"]?.ToString(),
                RateIdList = x.SelectTokens("PurchaseTaxRateList.TaxRateDetail[*].TaxRateRef.value").Select(r => r.ToString()).ToList(),
            }).ToList();
        }

        /// <summary>
        /// The sum of the rates, in percent; -1 when a rate cannot be read.
        /// </summary>
        public async Task<double> GetTaxRate(List<string> rateIdList)
        {
            double rate = 0;
            foreach (var id in rateIdList ?? new List<string>())
            {
                var value = (await Send(HttpMethod.Get, "taxrate/" + id, null))["TaxRate"]?["RateValue"];
                if (value == null)
                {
                    return -1;
                }
                rate += value.Value<double>();
            }
            return rate;
        }

        /// <summary>
        /// Every entity of one kind, read page by page; with modifiedSince only those changed
        /// since then.
        /// </summary>
        async Task<List<JToken>> Query(string entity, DateTime? modifiedSince)
        {
            const int pageSize = 1000;
            var list = new List<JToken>();
            while (true)
            {
                var query = "select * from " + entity;
                if (modifiedSince.HasValue)
                {
                    query += " where MetaData.LastUpdatedTime > '" + modifiedSince.Value.ToString("yyyy-MM-ddTHH:mm:ss") + "'";
                }
                query += " startposition " + (list.Count + 1) + " maxresults " + pageSize;
                var page = (await Send(HttpMethod.Get, "query?query=" + Uri.EscapeDataString(query), null))["QueryResponse"]?[entity] as JArray;
                if (page == null)
                {
                    return list;
                }
                list.AddRange(page);
                if (page.Count < pageSize)
                {
                    return list;
                }
            }
        }

        #endregion

        #region upload

        /// <summary>
        /// Sends the receipt as a bill of its vendor with the files attached.
        /// </summary>
        public async Task<bool> UploadBill(ReceiptInfo receipt, string[] files)
        {
            var bill = await CreateDocument(receipt, "VendorRef");
            if (receipt.DueDate.HasValue) bill["DueDate"] = receipt.DueDate.Value.ToString("yyyy-MM-dd");
            return await Upload("Bill", bill, files);
        }

        /// <summary>
        /// Sends the receipt as an expense paid from its payment account (a bank account, or a
        /// credit card account for a card charge).
        /// </summary>
        public async Task<bool> UploadExpence(ReceiptInfo receipt, string[] files)
        {
            var purchase = await CreatePurchase(receipt, null);
            return await Upload("Purchase", purchase, files);
        }

        /// <summary>
        /// Sends the receipt as a check written from its payment account.
        /// </summary>
        public async Task<bool> UploadCheck(ReceiptInfo receipt, string[] files)
        {
            var purchase = await CreatePurchase(receipt, "Check");
            return await Upload("Purchase", purchase, files);
        }

        /// <summary>
        /// Sends the receipt as a credit from its vendor.
        /// </summary>
        public async Task<bool> UploadVendorCredit(ReceiptInfo receipt, string[] files)
        {
            return await Upload("VendorCredit", await CreateDocument(receipt, "VendorRef"), files);
        }

        /// <summary>
        /// A purchase from the receipt's payment account; ArgumentOutOfRangeException when the
        /// company has no bank or credit card account of that name.
        /// </summary>
        async Task<JObject> CreatePurchase(ReceiptInfo receipt, string paymentType)
        {
            var account = (await GetAccountListAsync()).FirstOrDefault(x => x.Name == receipt.PaymentAccount && (x.AccountType == "Bank" || x.AccountType == "Credit Card"));
            if (account == null)
            {
                throw new ArgumentOutOfRangeException(nameof(receipt.PaymentAccount));
            }
            var purchase = await CreateDocument(receipt, "EntityRef");
            purchase["EntityRef"]["type"] = "Vendor";
            purchase["PaymentType"] = paymentType ?? (account.AccountType == "Credit Card" ? "CreditCard" : "Cash");
            purchase["AccountRef"] = new JObject { ["value"] = account.Id };
            return purchase;
        }

        /// <summary>
        /// One line with the receipt's total (tax included) on the account named by its
        /// sub-category or category, under its vendor, who is added to the company when new.
        /// </summary>
        async Task<JObject> CreateDocument(ReceiptInfo receipt, string vendorRefName)
        {
            var vendor = (await GetVendorListAsync()).FirstOrDefault(x => x.Name == receipt.Vendor);
            var vendorId = vendor?.Id ?? (await Send(HttpMethod.Post, "vendor", new JObject { ["DisplayName"] = receipt.Vendor }))["Vendor"]?["Id"]?.ToString();

            var accountName = string.IsNullOrEmpty(receipt.SubCategory) ? receipt.Category : receipt.SubCategory;
            var account = (await GetAccountListAsync()).FirstOrDefault(x => x.Name == accountName);
            var detail = new JObject();
            if (account != null) detail["AccountRef"] = new JObject { ["value"] = account.Id };

            var document = new JObject
            {
                [vendorRefName] = new JObject { ["value"] = vendorId },
                ["TxnDate"] = (receipt.DateIssued ?? DateTime.Today).ToString("yyyy-MM-dd"),
            };
            if (!string.IsNullOrEmpty(receipt.SalesTax))
            {
                var taxCode = (await GetSalesTaxAsync()).FirstOrDefault(x => x.Name == receipt.SalesTax);
                if (taxCode != null)
                {
                    detail["TaxCodeRef"] = new JObject { ["value"] = taxCode.Id };
                    document["GlobalTaxCalculation"] = "TaxInclusive";
                }
            }
            var line = new JObject
            {
                ["DetailType"] = "AccountBasedExpenseLineDetail",
                ["Amount"] = receipt.Total,
                ["Description"] = string.IsNullOrEmpty(receipt.Description) ? receipt.Vendor : receipt.Description,
                ["AccountBasedExpenseLineDetail"] = detail,
            };
            document["Line"] = new JArray { line };
            if (!string.IsNullOrEmpty(receipt.InvoiceNo)) document["DocNumber"] = receipt.InvoiceNo;
            if (!string.IsNullOrEmpty(receipt.Comments)) document["PrivateNote"] = receipt.Comments;
            return document;
        }

        /// <summary>
        /// Creates the transaction and attaches each file to it.
        /// </summary>
        async Task<bool> Upload(string entity, JObject document, string[] files)
        {
            var id = (await Send(HttpMethod.Post, entity.ToLowerInvariant(), document))[entity]?["Id"]?.ToString();
            foreach (var file in files ?? new string[0])
            {
                var metadata = new JObject
                {
                    ["AttachableRef"] = new JArray { new JObject { ["EntityRef"] = new JObject { ["type"] = entity, ["value"] = id } } },
                    ["FileName"] = Path.GetFileName(file),
                    ["ContentType"] = "image/jpeg",
                };
                using (var content = new MultipartFormDataContent())
                {
                    content.Add(new StringContent(metadata.ToString(), Encoding.UTF8, "application/json"), "file_metadata_0", "attachment.json");
                    var fileContent = new ByteArrayContent(File.ReadAllBytes(file));
                    fileContent.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
                    content.Add(fileContent, "file_content_0", Path.GetFileName(file));
                    await Send(HttpMethod.Post, "upload", content);
                }
            }
            return id != null;
        }

        #endregion

        /// <summary>
        /// One request to the company's API; the answer's JSON. A fault QuickBooks answers gives
        /// QBOUploadException, any other error HttpRequestException.
        /// </summary>
        async Task<JObject> Send(HttpMethod method, string path, object body)
        {
            using (var client = new HttpClient())
            using (var request = new HttpRequestMessage(method, Setting.kApiEndPoint.TrimEnd('/') + "/v3/company/" + realmId + "/" + path))
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                if (body is JObject json)
                {
                    request.Content = new StringContent(json.ToString(), Encoding.UTF8, "application/json");
                }
                else
                {
                    request.Content = body as HttpContent;
                }
                using (var response = await client.SendAsync(request))
                {
                    var text = await response.Content.ReadAsStringAsync();
                    JObject result = null;
                    try
                    {
                        result = JObject.Parse(text);
                    }
                    catch (Exception)
                    {
                    }
                    var fault = result?["Fault"] ?? result?["fault"];
                    if (fault != null)
                    {
                        var error = fault["Error"]?.FirstOrDefault() ?? fault["error"]?.FirstOrDefault();
                        throw new QBOUploadException(fault["type"]?.ToString(), error?["code"]?.ToString(), error?["Message"]?.ToString(), error?["Detail"]?.ToString());
                    }
                    response.EnsureSuccessStatusCode();
                    return result ?? new JObject();
                }
            }
        }
    }
}
