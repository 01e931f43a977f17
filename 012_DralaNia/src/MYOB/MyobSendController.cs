/*
 * Posts receipts to an accounting company-file REST API, as either a spend-money transaction or a
 * service bill. Each send first downloads the account and supplier lists, resolves the receipt's
 * category, payment account and vendor names to UIDs by exact text match, and creates a missing
 * supplier before fetching the list again. The transaction model is then serialized to JSON and
 * posted. Once that succeeds, the receipt is flagged as exported in the local database. Every
 * request gets a new HttpClient carrying credential headers built from stored, encrypted settings,
 * while Logout clears those settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;
using DralaNia.ViewModel;
using ReceiptDB.Model;
using DralaNia;
using ScanManagerReceipt.MYOB;

namespace DralaNia.MYOB
{
    /// <summary>
    /// SendProcessing, CancelToken, Progress, DataBase and Dispose are not declared here, so they
    /// come from MyobAccessBase. This class only reads or sets them around a send.
    /// </summary>
    public class MyobSendController : MyobAccessBase
    {
        /// <summary>
        /// Holds the same text as the account Type values that AddAccountInfos compares as literals
        /// when it marks an account as a possible payment account.
        /// </summary>
        public static string PayAccount_Bank = "Bank";
        public static string PayAccount_CreditCard = "CreditCard";
        /// <summary>
        /// Chooses which builder and endpoint Send uses for a receipt.
        /// </summary>
        public enum MyobDesktopTransaction
        {
            Bill,
            SpendMoney,
        }
        /// <summary>
        /// A null receipt returns at once with nothing sent or saved. An
        /// ArgumentOutOfRangeException from any step ends the call quietly, without marking the
        /// receipt as exported. Cancellation is passed on to the caller, and every other exception
        /// propagates unchanged.
        /// </summary>
        public async Task DoSend(ReceiptInfo Receipt, MyobDesktopTransaction transacgtion)
        {
            if (Receipt == null)
                return;
            try
            {
                // Cleared here and set again as the first step of Send, so the flag is true only
                // while a send is under way.
                SendProcessing = false;

                await Send(Receipt, transacgtion);
            }
            catch (OperationCanceledException e)
            {
                throw e;
            }
            catch (ArgumentOutOfRangeException)
            {
            }
        }
        /// <summary>
        /// Checks for cancellation before any network work, reports progress, then runs the chosen
        /// upload. The builders report failure only by throwing, so reaching the save step means
        /// the server accepted the post.
        /// </summary>
        private async Task Send(ReceiptDB.Model.ReceiptInfo Receipt, MyobDesktopTransaction taransaction)
        {
            SendProcessing = true;

            // Check for cancellation action
            CancelToken?.Token.ThrowIfCancellationRequested();

            Progress?.Report(new ProgressInfo
            {
                ProgressTitle = Properties.Resources.Progress_Sending
            });

            switch (taransaction)
            {
                case MyobDesktopTransaction.Bill:
                    await SendBillCreateJson(Receipt);
                    break;
                case MyobDesktopTransaction.SpendMoney:
                    await UploadSpendMoneyCreateJson(Receipt);
                    break;
                default:
                    break;
            }

            // A bitwise OR adds the exported flag and leaves any other bits already in
            // ExportedState unchanged.
            Receipt.ExportedState |= (int)(ReceiptInfo.SAVE_FLG.EXP);
            Receipt.UpdateModify();
            // Writes only the two named columns, so other unsaved changes on the receipt are not
            // stored by this call.
            DataBase.UpdateReceiptInfo(Receipt, new string[] { "ExportedState", "ModifiedDate" }, false);
        }


        
        /// <summary>
        /// Both lists are fetched before the input check, so a connection or HTTP error is raised
        /// before AccountEmptyException. The category and payment account must both be non-empty.
        /// Each is matched with case-sensitive equality, and the first match wins.
        /// </summary>
        public async Task<bool> UploadSpendMoneyCreateJson(ReceiptInfo receipt, string[] files = null)
        {
            //get account list
            var accountInfos = await GetAccountListListAsync();


            var supplierInfos = await GetVendorListAsync();
            if (string.IsNullOrEmpty(receipt.PaymentAccount)||String.IsNullOrEmpty(receipt.Category))
            {
                throw new AccountEmptyException();
            }

            Account accountUID = new Account();
            TaxCode TaxCodeUID = new TaxCode();
            // The category's account supplies both the line's account UID and its tax code UID.
            for (int i = 0; i < accountInfos?.Count(); i++)
            {
                if (receipt.Category == accountInfos[i].accountName)
                {
                    accountUID.UID = accountInfos[i].accountURL;
                    TaxCodeUID.UID = accountInfos[i].accountTaxCode;
                    break;
                }
            }

            Account bankaccountUID = new Account();
            // bankaccountName is filled only for Bank and CreditCard accounts, so only those can
            // match the payment account.
            for (int i = 0; i < accountInfos?.Count(); i++)
            {
                if (receipt.PaymentAccount == accountInfos[i].bankaccountName)
                {
                    bankaccountUID.UID = accountInfos[i].bankaccountUID;
                    break;
                }
            }
            // Checks the combined case first, so a receipt with neither name found reports both
            // together rather than only the first problem.
            if (accountUID.UID == null && bankaccountUID.UID == null)
            {
                throw new BankAndAccountNotFoundException();
            }
            else if (accountUID.UID == null)
            {
                throw new AccountNotFoundException();
            }
            else if (bankaccountUID.UID == null)
            {
                throw new BankAccountNotFoundException();
            }
            Contact contactUID = new Contact();
            for (int i = 0; i < supplierInfos.Count; i++)
            {
                if (receipt.Vendor == supplierInfos[i].supplierName)
                {
                    contactUID.UID = supplierInfos[i].supplierUID;
                    break;
                }
            }
            // A vendor that is not in the list is created and the list fetched again. If it still
            // does not match, the contact keeps a null UID.
            if (contactUID.UID == null)
            {
                if (String.IsNullOrEmpty(receipt.Vendor))
                {
                    receipt.Vendor = null;
                }
                else
                {
                    await CreateAutoSupplier(receipt.Vendor);
                    supplierInfos = await GetVendorListAsync();
                    for (int i = 0; i < supplierInfos.Count; i++)
                    {
                        if (receipt.Vendor == supplierInfos[i].supplierName)
                        {
                            contactUID.UID = supplierInfos[i].supplierUID;
                            break;
                        }
                    }
                }
            }
            // An empty vendor, including one just turned into null, sends no contact at all.
            if (String.IsNullOrEmpty(receipt.Vendor))
            {
                contactUID = null;
            }
            //Create Http Model
            var lineData = new SpendMoneyLine
            {
                Account = accountUID,
                Amount = receipt.Total.ToString(),
                TaxCode = TaxCodeUID,
                Memo = String.IsNullOrEmpty(receipt.Comments) ? null : receipt.Comments
            };

            var lines = new List<SpendMoneyLine>();
            lines.Add(lineData);
            // The date is formatted as year-month-day. A receipt without DateIssued sends a null
            // date.
            var modelData = new MyObForSpendMoney
            {
                Contact = contactUID,
                BankAccount = bankaccountUID,
                Date = receipt.DateIssued?.ToString("yyyy-MM-dd"),
                Lines = lines
            };
            // Marks the single line amount, which is the receipt total, as including tax.
            modelData.IsTaxInclusive = true;
            //upload
            var res = await UploadSpendMoney(modelData, files);
            return res;
        }
        /// <summary>
        /// Spend Money API call.
        /// </summary>
        public async Task<bool> UploadSpendMoney(object model, string[] files = null)
        {
            // Holds the response body, which is read before the status check so that a rejected
            // post reports the server's own message.
            var result = "";

            try
            {
                var jsonString = JsonConvert.SerializeObject(model);
                using (StringContent content = new StringContent(jsonString, Encoding.UTF8, "application/json"))
                {
                    using (HttpClient client = CreateHttpClient())
                    {
                        String strApiPath = AppGlobalSettings.Instance.MyobDesktopCompanyURI + "/Banking/SpendMoneyTxn";

                        using (HttpResponseMessage response = await client.PostAsync(
                            strApiPath, content))
                        {
                            result = await response.Content.ReadAsStringAsync();

                            // Throws on a non-success status. The catch below turns that, or any
                            // earlier serialization or network error, into MyObUploadException
                            // carrying the body, which is empty if the failure came before the
                            // body was read.
                            var responseResult = response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw new MyObUploadException(result);
            }
            return true;
        }

        /// <summary>
        /// Used by every send path. A non-success status throws HttpRequestException without
        /// wrapping. A response with no Items array gives an empty list, and the callers then
        /// report the accounts as not found.
        /// </summary>
        public async Task<List<AccountInfo>> GetAccountListListAsync()
        {

            List<AccountInfo> accountInfoList = new List<AccountInfo>();
            using (HttpClient client = CreateHttpClient())
            {
                String strApiPath = AppGlobalSettings.Instance.MyobDesktopCompanyURI + "/GeneralLedger/Account";
                using (HttpResponseMessage response = await client.GetAsync(strApiPath))
                {
                    var con = response.EnsureSuccessStatusCode();
                    var content = await response.Content.ReadAsStringAsync();
                    JObject result = JObject.Parse(content);
                    var root = result["Items"];
                    if (root == null)
                    {
                        return accountInfoList;
                    }

                    AddAccountInfos(root, accountInfoList);
                }
            }
            return accountInfoList;
        }

        /// <summary>
        /// Retrieve the account list, reporting the server response on failure.
        /// </summary>
        public async Task<List<AccountInfo>> GetAccountListAsync()
        {
            List<AccountInfo> accountInfoList = new List<AccountInfo>();
            string accountresult = string.Empty;
            using (HttpClient client = CreateHttpClient())
            {
                String strApiPath = AppGlobalSettings.Instance.MyobDesktopCompanyURI + "/GeneralLedger/Account";
                try
                {
                    using (HttpResponseMessage response = await client.GetAsync(strApiPath))
                    {
                        accountresult = await response.Content.ReadAsStringAsync();
                        response.EnsureSuccessStatusCode();
                        JObject result = JObject.Parse(accountresult);
                        AddAccountInfos(result["Items"], accountInfoList);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    if (!string.IsNullOrEmpty(accountresult))
                    {
                        throw new Exception(accountresult);
                    }
                    throw new Exception(ex.Message);
                }
            }
            return accountInfoList;
        }

        /// <summary>
        /// Add the accounts that have a tax code to the list.
        /// </summary>
        private static void AddAccountInfos(JToken root, List<AccountInfo> accountInfoList)
        {
            // Accounts whose TaxCode has no child values or no UID are left out entirely, so they
            // can match neither a category nor a payment account.
            foreach (var item in root)
            {
                if (!item["TaxCode"].HasValues || item["TaxCode"]["UID"] == null)
                {
                    continue;
                }

                AccountInfo datas = new AccountInfo();
                datas.accountName = item["Name"]?.ToString();
                datas.accountURL = item["UID"]?.ToString();
                datas.accountTaxCode = item["TaxCode"]["UID"]?.ToString();
                datas.taxName = item["TaxCode"]["Code"]?.ToString();
                var type = item["Type"]?.ToString();
                // A Bank or CreditCard account is stored once with its name and UID in both the
                // category fields and the bank fields. For example, a Bank account named Cheque
                // matches both Category == "Cheque" and PaymentAccount == "Cheque".
                if (type == "Bank" || type == "CreditCard")
                {
                    datas.bankaccountName = item["Name"]?.ToString();
                    datas.bankaccountUID = item["UID"]?.ToString();
                }
                accountInfoList.Add(datas);
            }
        }



        /// <summary>
        /// One entry per account returned by AddAccountInfos. accountURL is filled from the item's
        /// UID.
        /// </summary>
        public class AccountInfo
        {
            //Category
            public string accountName { get; set; }
            public string accountURL { get; set; }

            public string bankaccountName { get; set; }
            public string bankaccountUID { get; set; }
            public string taxName { get; set; }
            public string accountTaxCode { get; set; }

        }
        /// <summary>
        /// Bill API call.
        /// </summary>
        public async Task<bool> SendBillCreateJson(ReceiptInfo receipt, string[] files = null)
        {
            //get account list
            var accountInfos = await GetAccountListListAsync();
            //get supplier list
            var supplierInfos = await GetVendorListAsync();


            // A bill needs a supplier, so an empty vendor throws before any lookup. This differs
            // from spend money, where the contact is optional.
            if (string.IsNullOrEmpty(receipt.Vendor))
            {
                throw new SupplierEmptyException();
            }
            //Receipt Configuration of supplier lookup uid
            Supplier supplierUID = new Supplier();
            for (int i = 0; i < supplierInfos?.Count; i++)
            {
                if (receipt.Vendor == supplierInfos[i].supplierName)
                {
                    supplierUID.UID = supplierInfos[i].supplierUID;
                    break;
                }
            }
            //Settings under the supplier list, if supplier is not found, supplier is automatically created
            if (supplierUID.UID == null)
            {
                await CreateAutoSupplier(receipt.Vendor);
                supplierInfos = await GetVendorListAsync();
                for (int i = 0; i < supplierInfos?.Count; i++)
                {
                    if (receipt.Vendor == supplierInfos[i].supplierName)
                    {
                        supplierUID.UID = supplierInfos[i].supplierUID;
                        break;
                    }
                }
            }
            TaxCode taxCodeUID = new TaxCode();
            Account accountUID = new Account();
            FreightTaxCode freightTaxCode = new FreightTaxCode();
            // The matched category supplies the account, the line tax code, and the freight tax
            // code, which all share one UID.
            for (int i = 0; i < accountInfos?.Count(); i++)
            {
                if (receipt.Category == accountInfos[i].accountName)
                {
                    taxCodeUID.UID = accountInfos[i].accountTaxCode;
                    accountUID.UID = accountInfos[i].accountURL;
                    freightTaxCode.UID = accountInfos[i].accountTaxCode;
                    break;
                }
            }
            if (accountUID.UID == null)
            {
                throw new AccountNotFoundException();
            }
            // due is null when either date is missing. The branch below recomputes it only when
            // both are present, and otherwise falls back to Terms.
            var due = receipt.DueDate - receipt.DateIssued;

            double? paymentTime = due?.TotalDays;
            //Check Terms and DueDate
            if (receipt.DateIssued != null && receipt.DueDate != null)
            {
                due = receipt.DueDate - receipt.DateIssued;
                paymentTime = due?.TotalDays;

            }
            else
            {
                // Used only when a date is missing. The receipt's Terms value, converted to
                // double, becomes the number of days.
                paymentTime = (double)receipt.Terms;
            }
            // The day count goes through text before int.Parse. For example, issued on the 1st and
            // due on the 31st gives 30 days, the text "30", and BalanceDueDate 30.
            var modelTermsData = new Terms
            {
                BalanceDueDate = int.Parse(paymentTime.ToString()),
            };
            // When Terms renders as empty text, no terms object is sent, even if the two dates
            // produced a day count.
            if (String.IsNullOrEmpty(receipt.Terms.ToString()))
            {
                modelTermsData = null;
            }
            var lineData = new Line
            {
                Description = String.IsNullOrEmpty(receipt.Description) ? null : receipt.Description,
                Total = receipt.Total,
                TaxCode = taxCodeUID,
                Account = accountUID,
            };
            var lines = new List<Line>();
            lines.Add(lineData);
            // The bill has one service line. The invoice number and comments are copied without
            // change, and the date uses the same year-month-day format as spend money.
            var modelData = new MyObForBill
            {
                Date = receipt.DateIssued?.ToString("yyyy-MM-dd"),
                SupplierInvoiceNumber = receipt.InvoiceNo,
                Supplier = supplierUID,
                Lines = lines,
                FreightTaxCode = freightTaxCode,
                Comment = receipt.Comments,
            };
            modelData.IsTaxInclusive = true;
            var res = await UploadBill(modelData, files);
            return res;
        }

        /// <summary>
        /// Bill API call.
        /// </summary>
        public async Task<bool> UploadBill(object model, string[] files = null)
        {
            // Works like UploadSpendMoney but posts to the service-bill endpoint. The body read
            // before the status check becomes the MyObUploadException message on any failure.
            var result = "";

            try
            {
                var jsonString = JsonConvert.SerializeObject(model);
                using (StringContent content = new StringContent(jsonString, Encoding.UTF8, "application/json"))
                {
                    using (HttpClient client = CreateHttpClient())
                    {
                        String strApiPath = AppGlobalSettings.Instance.MyobDesktopCompanyURI + "/Purchase/Bill/Service";

                        using (HttpResponseMessage response = await client.PostAsync(
                            strApiPath, content))
                        {
                            result = await response.Content.ReadAsStringAsync();

                            var responseResult = response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw new MyObUploadException(result);
            }
            return true;
        }
        /// <summary>
        /// Create supplier.
        /// </summary>
        public async Task<bool> CreateAutoSupplier(string supplier)
        {

            // Fetches accounts only to choose the new supplier's buying tax code. The first
            // account whose tax code is named GST sets both the tax code and the freight tax code.
            var accountinfo = await GetAccountListListAsync();
            CreateSupplierTaxCode taxCodeUID = new CreateSupplierTaxCode();
            CreateSupplierFreightTaxCode freightTaxCode = new CreateSupplierFreightTaxCode();
            for (int i = 0; i < accountinfo?.Count(); i++)
            {
                Console.WriteLine(accountinfo[i].taxName);
                if (accountinfo?[i].taxName == "GST")
                {

                    taxCodeUID.UID = accountinfo[i].accountTaxCode;
                    freightTaxCode.UID = accountinfo[i].accountTaxCode;
                    break;
                }

            }
            // Without a GST account, the first account's tax code is used. With an empty account
            // list, indexing element 0 throws ArgumentOutOfRangeException, which DoSend catches
            // and ends without saving.
            if (taxCodeUID.UID == null)
            {
                taxCodeUID.UID = accountinfo?[0].accountTaxCode;
                freightTaxCode.UID = accountinfo?[0].accountTaxCode;
            }
            var buying = new BuyingDetails
            {
                taxCode = taxCodeUID,
                FreightTaxCode = freightTaxCode
            };
            // Only the company name and buying details are sent. The name is the receipt vendor
            // text, so a later exact-match lookup in GetVendorListAsync can find it.
            var modelData = new MyObForCreateSupplier
            {
                CompanyName = supplier,
                BuyingDetails = buying
            };
            var jsonString = JsonConvert.SerializeObject(modelData);
            using (var content = new StringContent(jsonString, Encoding.UTF8, "application/json"))
            {
                using (var client = CreateHttpClient())
                {
                    String strApiPath = AppGlobalSettings.Instance.MyobDesktopCompanyURI + "/Contact/Supplier";
                    using (var response = await client.PostAsync(strApiPath, content))
                    {

                        var result = await response.Content.ReadAsStringAsync();
                        try
                        {
                            var responseResult = response.EnsureSuccessStatusCode();
                            //　If the function is successful, add it to the file
                            MyObConfig.LoadFromXmlFile();
                            MyObConfig.Instance.CreateSupplierList.Add(modelData.CompanyName);
                            MyObConfig.SaveToXmlFile();
                        }
                        catch (HttpRequestException)
                        {
                            throw new MyObUploadException(result);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// One entry per supplier from GetVendorListAsync. The UID is the value the send paths
        /// place in the transaction.
        /// </summary>
        public class SupplierInfo
        {
            public string supplierName { get; set; }
            public string supplierUID { get; set; }
        }
        // List of suppliers obtained
        public async Task<List<SupplierInfo>> GetVendorListAsync()
        {
            List<SupplierInfo> supplierInfoList = new List<SupplierInfo>();
            using (HttpClient client = CreateHttpClient())
            {
                String strApiPath = AppGlobalSettings.Instance.MyobDesktopCompanyURI + "/Contact/Supplier";
                using (HttpResponseMessage response = await client.GetAsync(strApiPath))
                {
                    var con = response.EnsureSuccessStatusCode();
                    var content = await response.Content.ReadAsStringAsync();
                    JObject result = JObject.Parse(content);
                    var root = result["Items"];
                    foreach (var item in root)
                    {
                        SupplierInfo supplierInfo = new SupplierInfo();
                        var data = item["CompanyName"];
                        // An item with a FirstName key is treated as an individual and named first
                        // and last name joined by one space, for example "Ann" and "Lee" become
                        // "Ann Lee". Items with neither that key nor CompanyName are skipped.
                        if (item["FirstName"] != null)
                        {
                            supplierInfo.supplierName = item["FirstName"]?.ToString() + " " + item["LastName"]?.ToString();
                            supplierInfo.supplierUID = item["UID"]?.ToString();
                        }
                        else if (data == null)
                            continue;
                        else
                        {
                            supplierInfo.supplierName = item["CompanyName"]?.ToString();
                            supplierInfo.supplierUID = item["UID"]?.ToString();
                        }
                        supplierInfoList.Add(supplierInfo);
                    }
                }
            }
            return supplierInfoList;
        }
        /// <summary>
        /// logout
        /// </summary>
        public void Logout()
        {
            MyObConfig.DeleteSettingFile();
            AppGlobalSettings.Instance.MyobDesktopCompanyURI = string.Empty;
            AppGlobalSettings.Instance.MyobDesktopCompanyName = string.Empty;
            AppGlobalSettings.Instance.MyobDesktop_Username = string.Empty;
            AppGlobalSettings.Instance.MyobDesktop_Password = string.Empty;
        }
        /// <summary>
        /// Retrieve a list of companies with file information set
        /// </summary>
        public async Task<List<MyObUploadHelper.CompanyInfo>> GetCompanyInfoAsync()
        {
            var itemInfoList = new List<MyObUploadHelper.CompanyInfo>();
            var productLevel = string.Empty;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string strRequestURL = "http://localhost:8080/accountright/";
                    using (HttpResponseMessage response = await client.GetAsync(strRequestURL))
                    {
                        response.EnsureSuccessStatusCode();

                        string strResult = await response.Content.ReadAsStringAsync();
                        JArray objResult = JArray.Parse(strResult);
                        foreach (var item in objResult)
                        {
                            MyObUploadHelper.CompanyInfo info = new MyObUploadHelper.CompanyInfo();
                            info.CompanyName = item["Name"]?.ToString();
                            info.CompanyURL = item["Uri"]?.ToString();

                            // Restricted use of MYOB Basic
                            productLevel = item["ProductLevel"]["Name"]?.ToString();
                            if (info.CompanyName != null && info.CompanyURL != null && productLevel!="Basic")
                            {
                                info.CompanyName = info.CompanyName + " (" + productLevel + ") ";
                                itemInfoList.Add(info);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new MyObUploadException(e.ToString());
            }

            return itemInfoList;
        }
        /// <summary>
        /// Create HttpClient.
        /// </summary>
        private HttpClient CreateHttpClient()
        {
            var httpClient = new HttpClient();
            var myob_username = MyObConfig.DecryptString(AppGlobalSettings.Instance.MyobDesktop_Username);
            var myob_password = MyObConfig.DecryptString(AppGlobalSettings.Instance.MyobDesktop_Password);
            var username = myob_username + ":" + myob_password;

            httpClient.DefaultRequestHeaders.Add($"x-myobapi-cftoken", Base64Encode(username));
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer");
            httpClient.DefaultRequestHeaders.Add("x-myobapi-key", Setting.kClientID);
            httpClient.DefaultRequestHeaders.Add("x-myobapi-version", "v2");
            return httpClient;
        }
        /// <summary>
        /// Base64 encode
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            // Encodes the UTF-8 bytes of the text. For example, "a:b" becomes "YTpi".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }
        /// <summary>
        /// Releases the controller through the base class Dispose.
        /// </summary>
        private void CloseWindow()
        {
            Dispose();
        }
    }
}
