/*
 * Wraps the MYOB web API for a receipt-capture app. It signs in through a browser-based OAuth
 * flow, lists company files, reads suppliers and ledger accounts, creates missing suppliers, and
 * posts a receipt either as a service bill or as a spend-money transaction. An instance is bound
 * to one company URI, token and optional company-file login, and every request client it builds
 * carries those values plus an API version chosen by the old-Essentials flag. The upload entry
 * points first load accounts and suppliers, match the receipt's category, payment account and
 * vendor by exact name, create a missing supplier and reread the list, then build the request
 * model and post it. Old-Essentials files go to parallel methods that use lowercase JSON keys and
 * different endpoints.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using ReceiptDB.Model;
using ScanManagerReceipt.MYOB;

namespace DralaNia.MYOB
{
	/// <summary>
	/// Holds the connection details for one company file; the static members (company listing,
	/// token exchange and refresh, access probe) work without an instance.
	/// </summary>
	public class MyObUploadHelper
	{
		/// <summary>
		/// Sent as the Bearer token on every instance request; CreateSupplierOld,
		/// CreateAutoSupplier and UploadSpendMoney skip posting when it equals string.Empty.
		/// </summary>
		readonly string accessToken;
		/// <summary>
		/// Base URI of the company file; each endpoint path is appended directly to it, so it
		/// should not end with a slash.
		/// </summary>
		readonly string companyURI;
		/// <summary>
		/// When non-empty, CreateHttpClient and CreateV1Client add the company-file credential
		/// header built from this and the password.
		/// </summary>
		readonly string userName;
		readonly string password;
		/// <summary>
		/// Selects both the endpoint family (lowercase old-Essentials routes versus the newer ones)
		/// and the version header ("v0" versus "v2") for every list and upload call.
		/// </summary>
		readonly bool isOldEssentials;
        /// <summary>
        /// Used both as the local HttpListener prefix and as redirect_uri in the authorize URL;
        /// StartHttpListner also copies it into Setting.kRedirectURI so the later code exchange
        /// sends the identical value.
        /// </summary>
        string RedirectUri = "http://localhost:24055/authorize";


        /// <summary>
        /// Stores the values as given; nothing is validated here, and problems show up only as HTTP
        /// failures on the first request.
        /// </summary>
        public MyObUploadHelper(string accessToken, string companyURI, string userName, string password, bool OldEssentials)
		{
			this.accessToken = accessToken;
			this.companyURI = companyURI;
			this.userName = userName;
			this.password = password;
			this.isOldEssentials = OldEssentials;
		}

        /// <summary>
        /// Leaves every field at its default (null strings, false flag); Authenticate reads only
        /// RedirectUri, which has an initializer, so it runs on an instance made this way.
        /// </summary>
        public MyObUploadHelper()
        {
        }

        /// <summary>
        /// Encodes the text's UTF-8 bytes as standard Base64; for example "a:b" (bytes 61 3A 62)
        /// becomes "YTpi". Used for the company-file credential header and the Basic
        /// client-credentials header.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(plainText));
        }


        #region "MYOB Create supplier,Fetch Supplier and Category, Upload Receipt"
        //method for fetching the vendor list
        public async Task<List<SupplierInfo>> GetVendorListAsyncOld()
		{
			// Reads old-Essentials contacts filtered to suppliers and turns each into a name/UID
			// pair, using the lowercase keys of that API.
			List<SupplierInfo> supplierInfoList = new List<SupplierInfo>();
			using (HttpClient client = CreateHttpClient())
			{
                var stringURI = companyURI + "/contacts?type=Supplier";

                using (HttpResponseMessage response = await client.GetAsync(stringURI))
                {

                    // A non-success status throws HttpRequestException, which is not caught here
                    // and reaches the caller.
                    response.EnsureSuccessStatusCode();
                    var result = await response.Content.ReadAsStringAsync();
                    var responseContent = JObject.Parse(result);
                    foreach (var item in responseContent["items"])
                    {
                        SupplierInfo supplier = new SupplierInfo();
                        // Holds the "name" token; it is tested only for presence, as the
                        // company-style fallback.
                        var lastName = item["name"];
                        // Person contacts are recognised by a non-empty firstName; the name
                        // becomes "first last", so a missing lastName leaves a trailing space
                        // ("Ann" gives "Ann "), and uploads match this exact text.
                        if (!string.IsNullOrEmpty(item["firstName"]?.ToString()))
                        {
                            supplier.supplierName = item["firstName"]?.ToString() + " " + item["lastName"]?.ToString();
                            supplier.supplierUID = item["uid"]?.ToString();
                        }
                        else if (lastName != null)
                        {
                            supplier.supplierName = item["name"]?.ToString();
                            supplier.supplierUID = item["uid"]?.ToString();
                        }
                        else
                            continue;

                        supplierInfoList.Add(supplier);
                    }
                }
            }
			return supplierInfoList;
		}

        /// <summary>
        /// Returns suppliers for the current file, delegating to the old-Essentials version when
        /// the flag is set; otherwise reads the newer supplier endpoint with capitalised keys.
        /// </summary>
        public async Task<List<SupplierInfo>> GetVendorListAsync()
        {
            if (isOldEssentials) {
                return await GetVendorListAsyncOld();
            }

            List<SupplierInfo> supplierInfoList = new List<SupplierInfo>();
            using (HttpClient client = CreateHttpClient())
            {
                var uri = companyURI + "/Contact/Supplier";

                using (HttpResponseMessage response = await client.GetAsync(uri))
                {
                    response.EnsureSuccessStatusCode();
                    var result = await response.Content.ReadAsStringAsync();
                    var responseContent = JObject.Parse(result);

                    foreach (var item in responseContent["Items"])
                    {
                        SupplierInfo supplier = new SupplierInfo();
                        var lastName = item["CompanyName"];
                        // Unlike the old version, this tests only that the FirstName key exists,
                        // so a present but empty FirstName still takes the person path and yields
                        // " Smith" for last name "Smith".
                        if (item["FirstName"] != null)  // supplier type is Person
                        {
                            supplier.supplierName = item["FirstName"]?.ToString() + " " + item["LastName"]?.ToString();
                            supplier.supplierUID = item["UID"]?.ToString();
                        }
                        else if (lastName != null)
                        {
                            supplier.supplierName = item["CompanyName"]?.ToString();
                            supplier.supplierUID = item["UID"]?.ToString();
                        }
                        else
                            continue;

                        supplierInfoList.Add(supplier);
                    }
                }
            }
            return supplierInfoList;
        }

        /// <summary>
        /// Reads old-Essentials ledger accounts and keeps only those that carry a tax type with a
        /// uid, recording name, UID, tax-type uid and tax code name.
        /// </summary>
        public async Task<List<AccountInfo>> GetAccountListListAsyncOld()
		{
			List<AccountInfo> accountInfoList = new List<AccountInfo>();
			using (HttpClient client = CreateHttpClient())
			{
                var uri = companyURI + "/generalledger/accounts";

                using (HttpResponseMessage response = await client.GetAsync(uri))
                {
                    response.EnsureSuccessStatusCode();
                    var result = await response.Content.ReadAsStringAsync();

                    var responseContent = JObject.Parse(result);

                    foreach (var item in responseContent["items"])
                    {
                        AccountInfo account = new AccountInfo();
                        // Accounts whose taxType has no child values are left out entirely, so
                        // they cannot be chosen as a category or payment account later.
                        if (item["taxType"].HasValues &&
                            item["taxType"]["uid"] != null)
                        {
                            string accountTaxCode = item["taxType"]["uid"].ToString();
                            account.accountName = item["name"]?.ToString();
                            account.accountUID = item["uid"]?.ToString();
                            account.accountTaxCode = accountTaxCode;

                            account.taxName = item["taxType"]["code"]?.ToString();

                            // Banking and credit-card accounts also fill the bank fields with the
                            // same name and UID; other accounts leave them null, which is how
                            // payment-account lookups skip non-bank accounts.
                            if (item["type"]["name"]?.ToString() == "Banking" ||
                                        item["type"]["name"]?.ToString() == "Credit Card")
                            {
                                account.bankaccountName = item["name"]?.ToString();
                                account.bankaccountUID = item["uid"]?.ToString();
                            }
                            accountInfoList.Add(account);
                        }
                    }
                }
			}
			return accountInfoList;
		}

        /// <summary>
        /// Same result as the old version but from the newer account endpoint, where the tax code
        /// sits under TaxCode and the kind is a plain Type string.
        /// </summary>
        public async Task<List<AccountInfo>> GetAccountListListAsync()
        {
            if (isOldEssentials) {
                return await GetAccountListListAsyncOld(); 
            }

            List<AccountInfo> accountInfoList = new List<AccountInfo>();
            using (HttpClient client = CreateHttpClient())
            {
                var uri = companyURI + "/GeneralLedger/Account";
                using (HttpResponseMessage response = await client.GetAsync(uri))
                {
                    response.EnsureSuccessStatusCode();
                    var result = await response.Content.ReadAsStringAsync();

                    var responseContent = JObject.Parse(result);

                    foreach (var item in responseContent["Items"])
                    {
                        AccountInfo account = new AccountInfo();
                        // An account without a populated TaxCode object is not added, mirroring
                        // the old-Essentials filter.
                        if (item["TaxCode"].HasValues &&
                            item["TaxCode"]["UID"] != null)
                        {
                            string accountTaxCode = item["TaxCode"]["UID"]?.ToString();
                            account.accountName = item["Name"]?.ToString();
                            account.accountUID = item["UID"]?.ToString();
                            account.accountTaxCode = accountTaxCode;

                            account.taxName = item["TaxCode"]["Code"]?.ToString();

                            // Only "Bank" and "CreditCard" accounts get bank fields, so
                            // UploadSpendMoneyCreateJson can match its payment account only
                            // against these.
                            if (item["Type"]?.ToString() == "Bank" ||
                                        item["Type"]?.ToString() == "CreditCard")
                            {
                                account.bankaccountName = item["Name"]?.ToString();
                                account.bankaccountUID = item["UID"]?.ToString();
                            }
                            accountInfoList.Add(account);
                        }
                    }
                }
            }
            return accountInfoList;
        }

        /// <summary>
        /// Name/UID pair that the upload methods match against the receipt's vendor text.
        /// </summary>
        public class SupplierInfo
		{
			public string supplierName { get; set; }
			public string supplierUID { get; set; }
		}

		/// <summary>
		/// One ledger account; a bank or credit-card account fills both the plain and the bank
		/// fields with the same values, so one record can serve as category and as payment account.
		/// </summary>
		public class AccountInfo
		{
			public string accountName { set; get; }
			public string accountUID { set; get; }
			public string bankaccountName { set; get; }
			public string bankaccountUID { set; get; }
			public string taxName { set; get; }
			public string accountTaxCode { set; get; }
		}

        /// <summary>
        /// Merges two independent listings: newer company files first, then old-Essentials
        /// businesses. Each query sits in its own try with an empty catch, so a failure in one
        /// still returns the other's entries, and if both fail the list is empty.
        /// </summary>
        public static async Task<List<CompanyInfo>> GetCompanyInfoAsync(string accessToken)
        {
            List<CompanyInfo> companyList = new List<CompanyInfo>();
            try {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
                    
                    // The client ID doubles as the API key header on every request.
                    client.DefaultRequestHeaders.Add("x-myobapi-key", Setting.kClientID);
                    client.DefaultRequestHeaders.Add("x-myobapi-version", "v2");

                    var uri = "https://api.myob.com/accountright";

                    using (HttpResponseMessage response = await client.GetAsync(uri))
                    {
                        response.EnsureSuccessStatusCode();
                        var result = await response.Content.ReadAsStringAsync();

                        // The newer listing returns a bare JSON array, not an object with items.
                        var responseContent = JArray.Parse(result);

                        foreach (var item in responseContent)
                        {
                            CompanyInfo company = new CompanyInfo
                            {
                                CompanyName = item["Name"]?.ToString(),
                                CompanyURL = item["Uri"]?.ToString(),
                                IsOldEssentials = false
                            };
                            // Entries missing a name or URI are dropped because they could not be
                            // opened later.
                            if (company.CompanyName != null &&
                                company.CompanyURL != null) // The backend check logic
                            {
                                companyList.Add(company);
                            }
                        }
                    }
                }
            } catch (Exception) {
            }; 

            try {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
                    client.DefaultRequestHeaders.Add("x-myobapi-key", Setting.kClientID);
                    // The old-Essentials listing is requested with version "v0", matching what
                    // CreateHttpClient sends when the flag is set.
                    client.DefaultRequestHeaders.Add("x-myobapi-version", "v0");

                    var uri = "https://api.myob.com/au/essentials/businesses";

                    using (HttpResponseMessage response = await client.GetAsync(uri))
                    {
                        response.EnsureSuccessStatusCode();
                        var result = await response.Content.ReadAsStringAsync();

                        // If "items" is missing or not an array this yields null and the loop
                        // below throws, which the surrounding catch absorbs.
                        var responseContent = JObject.Parse(result).GetValue("items") as JArray;

                        foreach (var item in responseContent)
                        {
                            CompanyInfo company = new CompanyInfo
                            {
                                CompanyName = item["name"]?.ToString(),
                                CompanyURL = item["uri"]?.ToString(),
                                Status = item["status"]?.ToString(),
                                IsOldEssentials = true
                            };

                            if (company.CompanyName != null &&
                                company.CompanyURL != null && // The backend check logic
                                company.Status != "CANCELLED") // Ignore cancelled subscription
                            { 
                                companyList.Add(company);
                            }
                        }
                    }
                }
            } catch (Exception) {
            }; 

            return companyList;
        }

        /// <summary>
        /// Trades a refresh token for a new access token and refresh token at the bearer endpoint;
        /// client credentials are sent both as a Basic header and in the form body.
        /// </summary>
        public static async Task<OAuth2Info> RefreshAccessToken(string refreshToken)
        {
            string accessToken = string.Empty;
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Base64Encode(Setting.kClientID + ":" + Setting.kClientSecret));
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                var reqBody = new FormUrlEncodedContent(new Dictionary<string, string>
                                                            {
                                                                { "client_id", Setting.kClientID },
                                                                { "client_secret", Setting.kClientSecret },
                                                                { "grant_type", "refresh_token" },
                                                                { "refresh_token", refreshToken }
                                                            });

                using (HttpResponseMessage response = await client.PostAsync(Setting.kBearerEndPoint, reqBody))
                {
                    // The body is read before the status check, but on failure
                    // EnsureSuccessStatusCode throws without including it.
                    string strResult = await response.Content.ReadAsStringAsync();
                    response.EnsureSuccessStatusCode();
                    var responseContent = JObject.Parse(strResult);
                    // Both keys are required: GetValue returns null for a missing key and the
                    // ToString call then throws NullReferenceException.
                    accessToken = responseContent.GetValue("access_token").ToString();
                    string newRefreshToken = responseContent.GetValue("refresh_token").ToString();
                    // The returned refresh token is the one the server just issued, so callers
                    // must keep it in place of the one passed in.
                    OAuth2Info myInfo = new OAuth2Info() { AccessToken = accessToken, RefreshToken = newRefreshToken };
                    return myInfo;
                }
            }
        }

        /// <summary>
        /// Probes the company file's CurrentUser endpoint to test whether the token and saved
        /// credentials still work. It returns false only for a 401 reply; success and every other
        /// error status return true, while network failures from GetAsync propagate.
        /// </summary>
        public static async Task<bool> CanAccessPreviousCftoken(string accessToken, string companyUri, string userName, string password)
        {
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);

                // Without a user name no credential header is sent, so the probe tests the token
                // alone.
                if (!string.IsNullOrEmpty(userName))
                {
                    var cftoken = $@"{userName}:{password}";
                    client.DefaultRequestHeaders.Add("x-myobapi-cftoken", Base64Encode(cftoken));
                }
                client.DefaultRequestHeaders.Add("x-myobapi-key", Setting.kClientID);
                client.DefaultRequestHeaders.Add("x-myobapi-version", "v2");

                var uri = companyUri + "/CurrentUser";
                using (HttpResponseMessage response = await client.GetAsync(uri))
                {
                    try {
                        response.EnsureSuccessStatusCode();
                        return true;
                    } catch (Exception) {
                        // Any status other than 401 falls through to the final return true.
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) // 401
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Exchanges the authorization code from Authenticate for tokens; redirect_uri must equal
        /// the one used in the authorize request, which StartHttpListner stored in
        /// Setting.kRedirectURI.
        /// </summary>
        public static async Task<OAuth2Info> GetAccessToken(string authorizationCode)
        {
            string accessToken = string.Empty; 
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Base64Encode(Setting.kClientID + ":" + Setting.kClientSecret));
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                var reqBody = new FormUrlEncodedContent(new Dictionary<string, string>
                                                            {
                                                                { "client_id", Setting.kClientID },
                                                                { "client_secret", Setting.kClientSecret },
                                                                { "grant_type", "authorization_code" },
                                                                { "code", authorizationCode },
                                                                { "redirect_uri", Setting.kRedirectURI },
                                                            });

                using (HttpResponseMessage response = await client.PostAsync(Setting.kBearerEndPoint, reqBody))
                {
                    // Here the status is checked before the body is read, so a failed exchange
                    // throws HttpRequestException without the server's message.
                    response.EnsureSuccessStatusCode();
                    var result = await response.Content.ReadAsStringAsync();
                    var responseContent = JObject.Parse(result);
                    accessToken = responseContent.GetValue("access_token").ToString();
                    string refreshToken = responseContent.GetValue("refresh_token").ToString();
                    OAuth2Info info = new OAuth2Info() { AccessToken = accessToken, RefreshToken = refreshToken };
                    return info;
                }
            }
        }

        /// <summary>
        /// Creates an old-Essentials contact from just a name and returns its uid, or null when the
        /// token is empty or the reply has no uid.
        /// </summary>
        public async Task<string> CreateSupplierOld(string supplier)
		{
			var jsonSupplier = JsonConvert.SerializeObject(new SupplierForOldEssentials() { name = supplier });

            using (var content = new StringContent(jsonSupplier, Encoding.UTF8, "application/json"))
			{
				// Only an exact empty string skips the request; a null token still goes ahead.
				if (accessToken != string.Empty)
				{
                    using (HttpClient client = CreateHttpClient())
                    {
                        var uri = companyURI + "/contacts";

                        using (HttpResponseMessage response = await client.PostAsync(uri, content))
                        {
                            // The body is read before the status check so a failure can carry the
                            // server's message in MyObUploadException.
                            var result = await response.Content.ReadAsStringAsync();
                            try
                            {
                                response.EnsureSuccessStatusCode();
                                var resultsupplier = JObject.Parse(result);
                                return resultsupplier["uid"]?.ToString();
                            }
                            catch (HttpRequestException)
                            {
                                // Only HttpRequestException is wrapped; a JSON parse error on a
                                // success reply propagates unchanged.
                                throw new MyObUploadException(result);
                            }
                        }
                    }
                }
			}
			return null;
		}

        /// <summary>
        /// Creates a company supplier whose buying and freight tax codes are taken from the first
        /// account whose tax name is "GST", else from the first account. It returns true without
        /// the new UID, so callers reread the supplier list to find it.
        /// </summary>
        public async Task<bool> CreateAutoSupplier(string supplier, List<AccountInfo> accountInfos)
        {
            CreateSupplierTaxCode TaxCodeUID = new CreateSupplierTaxCode();
            CreateSupplierFreightTaxCode FreightTaxCode = new CreateSupplierFreightTaxCode();

            //get the first GST tax code
            for (int i = 0; i < accountInfos.Count; i++)
            {
                // For example, accounts [A with tax "FRE", B with tax "GST" and code Y] give Y for
                // both tax codes, stopping at the first GST match.
                if (accountInfos[i].taxName == "GST")
                {
                    TaxCodeUID.UID = accountInfos[i].accountTaxCode;
                    FreightTaxCode.UID = accountInfos[i].accountTaxCode;
                    break;
                }
            }

            if (TaxCodeUID.UID == null)
            {
                // With no GST account the first account's code is used; an empty accountInfos list
                // makes this index throw ArgumentOutOfRangeException.
                TaxCodeUID.UID = accountInfos[0].accountTaxCode;
            }
            if (FreightTaxCode.UID == null)
            {
                FreightTaxCode.UID = accountInfos[0].accountTaxCode;
            }

            BuyingDetails buyingDetails = new BuyingDetails()
            {
                taxCode = TaxCodeUID,
                FreightTaxCode = FreightTaxCode
            };

            MyObForCreateSupplier myObForCreateSupplier = new MyObForCreateSupplier()
            {
                CompanyName = supplier,
                BuyingDetails = buyingDetails
            };
            //create supplier json
            var createSupplierJson = JsonConvert.SerializeObject(myObForCreateSupplier);

            using (var content = new StringContent(createSupplierJson, Encoding.UTF8, "application/json"))
            {
                // With an empty token nothing is posted and the method returns false.
                if (accessToken != string.Empty)
                {
                    using (HttpClient client = CreateHttpClient())
                    {
                        var uri = companyURI + "/Contact/Supplier";

                        using (HttpResponseMessage response = await client.PostAsync(uri, content))
                        {
                            var result = await response.Content.ReadAsStringAsync();
                            try
                            {
                                response.EnsureSuccessStatusCode();
                                return true;
                            }
                            catch (HttpRequestException)
                            {
                                // The server's body becomes the exception message, so callers can
                                // show MYOB's validation text.
                                throw new MyObUploadException(result);
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a fresh client per call, which the callers dispose with using. It adds the
        /// optional company-file credential, the Bearer token, the API key and a version header
        /// chosen by the old-Essentials flag.
        /// </summary>
        private HttpClient CreateHttpClient()
        {
            HttpClient client = new HttpClient();
            if (!string.IsNullOrEmpty(userName))
            {
                // The credential is "user:password" in UTF-8 Base64; an empty password still
                // yields "user:" when a user name is set.
                var cftoken = $@"{userName}:{password}";
                client.DefaultRequestHeaders.Add("x-myobapi-cftoken", Base64Encode(cftoken));
            }

            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
            client.DefaultRequestHeaders.Add("x-myobapi-key", Setting.kClientID);
            client.DefaultRequestHeaders.Add("x-myobapi-version", this.isOldEssentials? "v0": "v2");
            return client;
        }

        /// <summary>
        /// Same headers as CreateHttpClient but with version "v1" and a JSON:API Accept header;
        /// UploadBillOld uses it for the old-Essentials bill endpoint.
        /// </summary>
        private HttpClient CreateV1Client()
        {
            HttpClient client = new HttpClient();
            if (!string.IsNullOrEmpty(userName))
            {
                var cftoken = $@"{userName}:{password}";
                client.DefaultRequestHeaders.Add("x-myobapi-cftoken", Base64Encode(cftoken));
            }

            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
            client.DefaultRequestHeaders.Add("x-myobapi-key", Setting.kClientID);
            client.DefaultRequestHeaders.Add("x-myobapi-version", "v1");
            client.DefaultRequestHeaders.Add("Accept", "application/vnd.api+json");
            return client;
        }

        /// <summary>
        /// Builds an old-Essentials bill from a receipt: resolves or creates the supplier by exact
        /// name, requires the category to match an account, and posts one line for the receipt
        /// total.
        /// </summary>
        public async Task<bool> CreateJsonAndUploadBillOld
            (ReceiptInfo receipt, string[] files = null)
        {

            // With the old-Essentials flag set, these dispatch to the old list methods, so names
            // and UIDs come from the old API.
            var accountInfos = await GetAccountListListAsync();
            var vendorList = await GetVendorListAsync();
            if (string.IsNullOrEmpty(receipt.Vendor))
            {
                // The vendor is checked only after both lists are fetched, so an empty vendor
                // still costs two requests before failing.
                throw new SupplierEmptyException();
            }

            IDReffernceForOldEssentials supplierIdRef = new IDReffernceForOldEssentials();
            var supplier = vendorList.FirstOrDefault(a => a.supplierName == receipt.Vendor);
            if (supplier == null)
            {
                // The new supplier's uid goes straight into the bill; it is null when the token is
                // empty or the reply lacked a uid.
                supplierIdRef.id = await CreateSupplierOld(receipt.Vendor);
            }
            else
            {
                supplierIdRef.id = supplier.supplierUID;
            }

            var account = accountInfos.FirstOrDefault(a => a.accountName == receipt.Category);
            if (account == null)
            {
                throw new AccountNotFoundException();
            }

            BillForOldMYOBEssentials billbase = new BillForOldMYOBEssentials
            {
                data = new BilldataForOldMYOBEssentials
                {
                    attributes = new BillAttributeForOldMYOBEssentials
                    {
                        supplierInvoiceNumber = receipt.InvoiceNo,
                        dateIssued = receipt.DateIssued?.ToString("yyyy-MM-dd") ?? DateTime.Today.ToString("yyyy-MM-dd"),
                        dateDue = receipt.DueDate?.ToString("yyyy-MM-dd") ?? DateTime.Today.ToString("yyyy-MM-dd"),
                        Supplier = supplierIdRef,
                        lineItems = new List<LineItemsForOldEssentials>()
                                    {
                                        new LineItemsForOldEssentials
                                        {
                                            description =  receipt.Description,
                                            unitPrice = receipt.Total,
                                            account = new IDReffernceForOldEssentials()
                                            {
                                                id = account.accountUID,
                                            }
                                        }
                                    },
                        notes = receipt.Comments
                    }
                }

            };

            return await UploadBillOld(billbase, files);
        }

        /// <summary>
        /// Main bill path for newer company files: validates the vendor, resolves supplier, account
        /// and tax code by exact name, derives payment terms from the dates, and posts a
        /// tax-inclusive service bill with one line.
        /// </summary>
        public async Task<bool> UploadBillCreateJson
            (ReceiptInfo receipt, string[] files = null)
        {
            if (isOldEssentials) {
                return await CreateJsonAndUploadBillOld(receipt, files);
            }

            var accountInfos = await GetAccountListListAsync();
			var vendorList = await GetVendorListAsync();
            if (string.IsNullOrEmpty(receipt.Vendor))
            {
                throw new SupplierEmptyException();
            }
            Supplier supplierUID = new Supplier();
            // Comparing with vendorList?.Count means a null list skips the loop rather than
            // throwing.
            for (int i = 0; i < vendorList?.Count; i++)
            {
                if (receipt.Vendor == vendorList[i].supplierName)
                {
                    supplierUID.UID = vendorList[i].supplierUID;
                    break;
                }
            }
            // An unknown vendor is created and the list reread to pick up its UID; if the reread
            // still has no exact match, the UID stays null and the bill is sent with it.
            if (supplierUID.UID == null)
            {
                await CreateAutoSupplier(receipt.Vendor, accountInfos);
                vendorList = await GetVendorListAsync();
                for (int i = 0; i < vendorList?.Count; i++)
                {
                    if (receipt.Vendor == vendorList[i].supplierName)
                    {
                        supplierUID.UID = vendorList[i].supplierUID;
                        break;
                    }
                }
            }

            TaxCode TaxCodeUID = new TaxCode();
            Account accountUID = new Account();
            FreightTaxCode FreightTaxCode = new FreightTaxCode();

            // The category account supplies the line's account and tax code, and the same tax code
            // is reused for freight.
            for (int i = 0; i < accountInfos.Count; i++)
            {
                if (receipt.Category == accountInfos[i].accountName)
                {
                    TaxCodeUID.UID = accountInfos[i].accountTaxCode;
                    accountUID.UID = accountInfos[i].accountUID;
                    FreightTaxCode.UID = accountInfos[i].accountTaxCode;
                    break;
                }
            }

            if (accountUID.UID == null)
            {
                throw new AccountNotFoundException();
            }

            // For example, a due date 30 days after the issue date gives 30.0; this value is
            // replaced by the branch below in both cases.
            double? daysBeforePay = (receipt.DueDate - receipt.DateIssued)?.TotalDays;

            if (receipt.DateIssued != null && receipt.DueDate != null)
            {
                daysBeforePay = ((DateTime)receipt.DueDate - (DateTime)receipt.DateIssued).TotalDays;
            }
            else
            {
                // Without both dates, the receipt's own Terms value is used as the number of days.
                daysBeforePay = receipt.Terms;
            }


            Terms Terms = new Terms()
            {
                BalanceDueDate = int.Parse(daysBeforePay.ToString()),
            };

            // Terms is dropped when receipt.Terms renders as empty text, as a null nullable value
            // does, even though the days were already parsed above.
            if (string.IsNullOrEmpty(receipt.Terms.ToString()))
            {
                Terms = null;
            }

            Line billLine = new Line()
            {
                Description = string.IsNullOrEmpty(receipt.Description) ? null : receipt.Description,

                Total = (decimal)receipt.Total,

                TaxCode = TaxCodeUID,

                Account = accountUID,

            };

            List<Line> lineItems = new List<Line>();
            lineItems.Add(billLine);

            MyObForBill myObBill = new MyObForBill()
            {
                Date = receipt.DateIssued?.ToString("yyyy-MM-dd") ?? DateTime.Today.ToString("yyyy-MM-dd"),

                SupplierInvoiceNumber = receipt.InvoiceNo,

                Supplier = supplierUID,

                Lines = lineItems,

                Terms = Terms,

                FreightTaxCode = FreightTaxCode,

                Comment = receipt.Comments,

                IsTaxInclusive = true
            };

            return await UploadBill(myObBill, files);

        }

        /// <summary>
        /// Posts an old-Essentials bill as JSON:API and returns true on success. Any failure is
        /// rethrown as a plain Exception whose message is the first error detail in the reply, or
        /// "error occured" when none is available.
        /// </summary>
        public async Task<bool> UploadBillOld(object model, string[] files = null)
        {
            string result = "";
            try
            {
                var billJson = JsonConvert.SerializeObject(model);
                using (var content = new StringContent(billJson, Encoding.UTF8, "application/vnd.api+json"))
                {
                    using (HttpClient client = CreateV1Client())
                    {
                        var uri = companyURI + "/purchases/bills";

                        using (HttpResponseMessage response = await client.PostAsync(uri, content))
                        {
                            // Keeping the body in result lets the catch block read MYOB's error
                            // list even though the throw happens after this line.
                            result = await response.Content.ReadAsStringAsync();
                            response.EnsureSuccessStatusCode();
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // client failed for any reason: may not be able to connect to MYOB server
                var stringErrorResult = "";
                // When no reply arrived, result is "" and deserialisation returns null, giving the
                // fallback message; a non-JSON body makes this call throw instead.
                Root resultMyOB = JsonConvert.DeserializeObject<Root>(result);
                // Only the first error's detail is reported; the source pointer is not used.
                stringErrorResult += resultMyOB?.errors?.FirstOrDefault()?.detail;
                if (string.IsNullOrEmpty(stringErrorResult))
                    stringErrorResult = "error occured";
                throw new Exception(stringErrorResult);
            }
        }

        /// <summary>
        /// Posts a service bill to the newer API; any failure, including a connection error,
        /// becomes MyObUploadException carrying the reply body, which is empty if none arrived.
        /// </summary>
        public async Task<bool> UploadBill(object model, string[] files = null)
        {
            string result = "";
            try
            {
                var billJson = JsonConvert.SerializeObject(model);
                using (var content = new StringContent(billJson, Encoding.UTF8, "application/json"))
                {
                    using (HttpClient client = CreateHttpClient())
                    {
                        var uri = companyURI + "/Purchase/Bill/Service";

                        using (HttpResponseMessage response = await client.PostAsync(uri, content))
                        {
                            result = await response.Content.ReadAsStringAsync();
                            response.EnsureSuccessStatusCode();
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw new MyObUploadException(result);
            }
        }

        /// <summary>
        /// Builds and posts a spend-money transaction: requires category and payment account names,
        /// resolves both plus the tax code, optionally resolves or creates the vendor as contact,
        /// and sends one tax-inclusive line.
        /// </summary>
        public async Task<bool> UploadSpendMoneyCreateJson
            (ReceiptInfo receipt, string[] files = null)
        {

            var accountInfos = await GetAccountListListAsync();
            var vendorList = await GetVendorListAsync();
            if (string.IsNullOrEmpty(receipt.PaymentAccount)
                || string.IsNullOrEmpty(receipt.Category))
            {
                throw new AccountEmptyException();
            }

            Account accountUID = new Account();
            TaxCode TaxCodeUID = new TaxCode();

            // Category match gives the expense account and its tax code; the first account with
            // that exact name wins.
            for (int i = 0; i < accountInfos.Count; i++)
            {
                if (receipt.Category == accountInfos[i].accountName)
                {
                    accountUID.UID = accountInfos[i].accountUID;
                    TaxCodeUID.UID = accountInfos[i].accountTaxCode;
                    break;
                }
            }

            Account bankaccountUID = new Account();

            // Matches only against bank fields, which are set for bank and credit-card accounts,
            // so naming an expense account here never matches.
            for (int i = 0; i < accountInfos.Count; i++)
            {
                if (receipt.PaymentAccount == accountInfos[i].bankaccountName)
                {
                    bankaccountUID.UID = accountInfos[i].bankaccountUID;
                    break;
                }
            }

            // The checks run from most to least specific, so a receipt missing both matches gets
            // the combined exception, not one of the single ones.
            if (accountUID.UID == null && bankaccountUID.UID == null)
            {
                throw new BankAndAccountNotFoundException();
            }

            if (accountUID.UID == null)
            {
                throw new AccountNotFoundException();
            }

            if (bankaccountUID.UID == null)
            {
                throw new BankAccountNotFoundException();
            }

            Contact contactUID = new Contact();

            // Unlike the bill path, a null vendor list here would throw, since Count is read
            // without a null check.
            for (int i = 0; i < vendorList.Count; i++)
            {
                if (receipt.Vendor == vendorList[i].supplierName)
                {
                    contactUID.UID = vendorList[i].supplierUID;
                    break;
                }
            }

            if (contactUID.UID == null)
            {
                //there is no entity in vendor list
                if (string.IsNullOrEmpty(receipt.Vendor))
                {
                    // Normalises an empty vendor to null on the caller's receipt object, so the
                    // change is visible after the call.
                    receipt.Vendor = (string)null;
                }
                else
                {
                    // A named but unknown vendor is created as a supplier and then found by
                    // rereading the list; a missing match after that leaves a contact with a null
                    // UID.
                    await CreateAutoSupplier(receipt.Vendor, accountInfos);
                    vendorList = await GetVendorListAsync();
                    for (int i = 0; i < vendorList.Count; i++)
                    {
                        if (receipt.Vendor == vendorList[i].supplierName)
                        {
                            contactUID.UID = vendorList[i].supplierUID;
                            break;
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(receipt.Vendor))
            {
                // With no vendor the transaction is sent without a contact at all.
                contactUID = null;
            }

            SpendMoneyLine spendMoneyLines = new SpendMoneyLine()
            {
                Account = accountUID,

                TaxCode = TaxCodeUID,

                Amount = receipt.Total.ToString(),

                Memo = string.IsNullOrEmpty(receipt.Description) ? null : receipt.Description,
            };

            List<SpendMoneyLine> lineItems = new List<SpendMoneyLine>();

            lineItems.Add(spendMoneyLines);


            MyObForSpendMoney myObSpendMoney = new MyObForSpendMoney()
            {
                Contact = contactUID,

                Date = receipt.DateIssued?.ToString("yyyy-MM-dd") ?? DateTime.Today.ToString("yyyy-MM-dd"),

                BankAccount = bankaccountUID,

                Memo = string.IsNullOrEmpty(receipt.Comments) ? null : receipt.Comments,

                Lines = lineItems,

                IsTaxInclusive = true

            };

            return await UploadSpendMoney(myObSpendMoney, files);
        }

        /// <summary>
        /// Posts a spend-money transaction for the newer API; a failed status becomes
        /// MyObUploadException with the reply body. If the token equals string.Empty nothing is
        /// posted and true is still returned.
        /// </summary>
        public async Task<bool> UploadSpendMoney(object model, string[] files = null)
        {
            var spendMoneyJson = JsonConvert.SerializeObject(model);

            using (var content = new StringContent(spendMoneyJson, Encoding.UTF8, "application/json"))
            {
                if (accessToken != string.Empty)
                {
                    using (HttpClient client = CreateHttpClient())
                    {
                        var uri = companyURI + "/Banking/SpendMoneyTxn";

                        using (HttpResponseMessage response = await client.PostAsync(uri, content))
                        {
                            // Read before the status check so the exception can carry the server's
                            // message.
                            var result = await response.Content.ReadAsStringAsync();
                            try
                            {
                                response.EnsureSuccessStatusCode();
                                return true;
                            }
                            catch (Exception)
                            {
                                throw new MyObUploadException(result);
                            }
                        }
                    }
                }
            }
            return true;
        }

        #endregion

        #region OAuth Authentication
        /// <summary>
        /// Runs the browser sign-in: starts a local listener, opens the authorize page with a
        /// random state, waits for one redirect, replies with a short page, checks error, code and
        /// state in that order, then exchanges the code for tokens. Each failed check returns null.
        /// </summary>
        public async Task<OAuth2Info> Authenticate(string appKey, string appSecret, CancellationToken ct)
        {
            //https://api.myob.com/accountright/ OR
            //https://secure.myob.com/oauth2/account/authorize?client_id=[clientId]&redirect_uri=[redirectUri]&response_type=code&scope=CompanyFile

            HttpListener http = null;
            try
            {
                // The listener is started before the browser opens, so the redirect cannot arrive
                // before anything is listening.
                http = StartHttpListner(ct);

                // 32 random bytes give a 43-character base64url state, which ties the incoming
                // redirect to this sign-in request.
                var state = randomDataBase64url(32);
                //reference  https://developer.myob.com/api/myob-business-api/v2/introducton/tutorial-part-1oauth-20/

                Process.Start(Setting.kOuth2EndPoint + Setting.kClientID + "&redirect_uri=" + RedirectUri + "&response_type=code&scope=CompanyFile la.global&state=" + state);

                Debug.WriteLine("Waiting for OAuth response");
                // Waits for exactly one request; cancelling the token stops the listener, which
                // makes this await throw instead of returning.
                var context = await http.GetContextAsync();

                Debug.WriteLine("Process response");
                var response = context.Response;

                string responseString = string.Format("<html><head><meta http-equiv='refresh' content='5;url=https://myob.com'></head><body>Please return to the app.</body></html>");
                var buffer = Encoding.UTF8.GetBytes(responseString);
                response.ContentLength64 = buffer.Length;
                var responseOutput = response.OutputStream;
                // The write is not awaited: its continuation closes the stream and stops the
                // listener while the code below already checks the query, and the finally block
                // closes the listener again.
                responseOutput.WriteAsync(buffer, 0, buffer.Length).ContinueWith((task) =>
                {
                    responseOutput.Close();
                    http.Stop();
                    Console.WriteLine("HTTP server stopped.");
                });

                if (context.Request.QueryString.Get("error") != null)
                {
                    Debug.WriteLine("Authorization Error");
                    return null;
                }
                if (context.Request.QueryString.Get("code") == null)
                {
                    Debug.WriteLine("Authorization Code Error");
                    return null;
                }
                // An ordinal, case-sensitive comparison; a redirect whose state differs from the
                // one sent is rejected.
                if (!string.Equals(context.Request.QueryString.Get("state"), state, StringComparison.Ordinal))
                {
                    Debug.WriteLine("Authorization State Error");
                    return null;
                }

                OAuth2Info info = await GetAccessToken(context.Request.QueryString.Get("code"));
                return info;
            }
            finally
            {
                try
                {
                    // Close may run after the continuation has already stopped the listener, so
                    // any exception here is ignored.
                    http?.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Fills the requested number of bytes from the cryptographic generator and returns them as
        /// unpadded base64url; a length of 0 gives an empty string.
        /// </summary>
        public static string randomDataBase64url(uint length)
        {
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                byte[] bytes = new byte[length];
                rng.GetBytes(bytes);
                return base64urlencodeNoPadding(bytes);
            }
        }

        public static string base64urlencodeNoPadding(byte[] buffer)
        {
            // For example, bytes FB FF give standard "+/8=", which becomes "-_8" after the
            // replacements and padding removal.
            return Convert.ToBase64String(buffer)
                // Converts base64 to base64url.
                .Replace("+", "-").Replace("/", "_")
                // Strips padding.
                .Replace("=", "");
        }

        /// <summary>
        /// Creates and starts the listener for the redirect URI and hooks cancellation to stop it;
        /// any exception while creating or starting it is swallowed and replaced by a
        /// MyObUploadException without a message.
        /// </summary>
        private HttpListener StartHttpListner(CancellationToken ct)
        {
            try
            {
                HttpListener http = new HttpListener();
                // HttpListener prefixes must end with a slash, hence the appended "/".
                http.Prefixes.Add(RedirectUri + "/");
                http.Start();

                ct.Register(() =>
                {
                    http.Stop();
                });

                // Sets the shared static redirect value that GetAccessToken sends, so the exchange
                // matches the authorize request.
                Setting.kRedirectURI = RedirectUri;

                return http;
            }
            catch
            {
            }

            throw new MyObUploadException();
        }
        #endregion




        #region Nested Class for serializing and resecive Json

        /// <summary>
        /// One company file entry for selection; Status is filled only for old-Essentials
        /// businesses, and IsOldEssentials tells which API family to use with its URL.
        /// </summary>
        public class CompanyInfo
        {
            public string CompanyName { get; set; }
            public string CompanyURL { get; set; }
            public bool IsOldEssentials { get; set; }
            public string Status { get; set; }
        }

        /// <summary>
        /// Part of the error body model: the pointer names the request field an error refers to.
        /// </summary>
        public class Source
        {
            public string pointer { get; set; }
        }

        public class Error
        {
            public string detail { get; set; }
            public Source source { get; set; }
        }

        /// <summary>
        /// Top of the JSON:API error body that UploadBillOld deserialises, shaped as errors[] with
        /// detail and source.pointer.
        /// </summary>
        public class Root
        {
            public List<Error> errors { get; set; }
        }

        #endregion
    }
}
