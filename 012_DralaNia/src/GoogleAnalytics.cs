/*
 * Builds Google Analytics Measurement Protocol event hits for receipt-handling actions and sends
 * them as HTTP GET requests to the collect endpoint. Each public Send method first probes the
 * network with Isconnect. It then turns its arguments into a list of query strings and hands that
 * list to RequestSend, which sends them one at a time on background workers. Every query string
 * starts with the shared part from PrepareParamsString (protocol version, tracking ID, client ID,
 * region, language, application, OS) and adds the event category, action, label and value. The
 * client ID comes from the global application settings, where the constructor stores a new GUID if
 * none is set yet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using ReceiptDB.Model;
namespace DralaNia
{
    /// <summary>
    /// Instances hold only the per-environment values passed in plus the client ID; the endpoint,
    /// protocol version, tracking ID and event names are static and shared by all instances.
    /// </summary>
    public class GoogleAnalytics
    {
        // The address where Google reads information.
        private static String Url = "http://www.google-analytics.com/collect?";
        // Get the version of Google Analytics Protocol.
        private static int Version = 1;
        // Get the id of the application.
        private static String TrackingID = "UA-XXXXXXXX-X";
        // ActionCategory（Input / Export / Vendor / Edit / OCR)
        private static String Category = "Receipt";
        /// <summary>
        /// Event action names: each hit builder puts one of these after &amp;ea=, while Category
        /// always goes after &amp;ec=.
        /// </summary>
        private static String ActionInput = "Input";
        private static String ActionExport = "Export";
        private static String ActionVendor = "Vendor";
        private static String ActionEdit = "Edit";
        private static String ActionOCR = "OCR";

        // Get the id where google recognize a single user.
        private String UserID { get; set; }
        // Get the country code for the execution environment.
        private String Country { get; set; }
        // Get the language code for the execution environment.
        private String Language { get; set; }
        // Get the operating system information for the execution environment.
        private String OsVersion { get; set; }
        // Get the name of the application.
        private String ApplicationName { get; set; }
        // Get the version of the application.
        private String ApplicationVersion { get; set; }

        /// <summary>
        /// No argument is checked; in C# a null string concatenates as empty, so a null country,
        /// for example, yields &amp;geoid= with nothing after it.
        /// </summary>
        public GoogleAnalytics(
            String country,
            String language,
            String osVersion,
            String applicationName,
            String applicationVersion)
        {
            // Resolved once per instance, so every hit from this instance carries the same cid.
            UserID = LoadGUID();
            Country = country;
            Language = language;
            OsVersion = osVersion;
            ApplicationName = applicationName;
            ApplicationVersion = applicationVersion;
        }

        /// <summary>
        /// Load guid from the application settings. If guid is empty, create new guid value. And save that in the settings.
        /// </summary>
        /// <returns>guid</returns>
        private String LoadGUID()
        {
            // A stored ID lets the collector see hits as coming from the same client; null and
            // empty both count as unset.
            String result = DocumentCaptureCore.AppGlobalSettings.Instance.AnalyticsUserID;

            if (result == null || result.Length == 0)
            {
                // Generated in the 36-character hyphenated GUID form and written back, so later
                // reads of AnalyticsUserID from these settings return this ID instead of making
                // another.
                result = Guid.NewGuid().ToString();
                DocumentCaptureCore.AppGlobalSettings.Instance.AnalyticsUserID = result;
            }

            return result;
        }

        /// <summary>
        /// Check whether an it is possible to connect.
        /// </summary>
        /// <returns>true=can connect false=cannot connect</returns>
        private Boolean Isconnect()
        {
            // Cheap local check first: with no usable network interface the HTTP probe is skipped
            // entirely.
            if (!NetworkInterface.GetIsNetworkAvailable()) {
                return false;
            }
            HttpWebResponse resp = null;
            try
            {
                // HEAD fetches only headers from the analytics host, enough to show it answers
                // without downloading a page.
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://www.google-analytics.com");
                req.Method = "HEAD";
                // GetResponse blocks the calling thread until the server answers or the request
                // times out, so every Send method waits here before anything moves to a background
                // worker.
                resp = (HttpWebResponse)req.GetResponse();

                return true; 
            }
            catch
            {
                // Any exception counts as no connection, including DNS failures, timeouts and the
                // WebException HttpWebRequest raises for error status codes.
                return false;
            }
            finally {
                // Runs after either return value is chosen; closing the response releases the
                // connection.
                if (resp != null) {
                    resp.Close();
                }
            }
        }
        /// <summary>
        /// Parameter necessary for collecting the hit.
        /// </summary>
        private String PrepareParamsString()
        {
            // With Country "US", Language "en-US", ApplicationName "App", ApplicationVersion "1.0"
            // and OS "Microsoft Windows NT 6.2.9200.0", the result is v=1&tid=(tracking
            // ID)&cid=(guid)&geoid=US&ul=en-US&an=App&av=1.0&ua=Mozilla/5.0 (compatible; Microsoft
            // Windows NT 6.2.9200.0;)&t=event.
            String requestBuilder = "v=" + Version;

            requestBuilder += "&tid=" + TrackingID;
            requestBuilder += "&cid=" + UserID;
            requestBuilder += "&geoid=" + Country;
            requestBuilder += "&ul=" + Language;
            requestBuilder += "&an=" + ApplicationName;
            requestBuilder += "&av=" + ApplicationVersion;

            // The ua parameter is left out altogether when the OS string is null or empty, rather
            // than sent blank.
            if (OsVersion != null && OsVersion.Length > 0)
            {
                requestBuilder += "&ua=Mozilla/5.0 (compatible; " + OsVersion + ";)";
            }

            // t=event marks the hit as an event, which each caller completes with ec, ea, el and
            // ev.
            requestBuilder += "&t=event";

            return requestBuilder;
        }

        /// <summary>
        /// HttpWebResponse sends list in HttpWebRequest.
        /// </summary>
        /// <param name="list">これから送るデータのリスト</param>
        private void RequestSend(ArrayList list)
        {
            // A new worker is created for each hit; neither progress nor cancellation is used, and
            // no RunWorkerCompleted handler is attached.
            BackgroundWorker bw = new BackgroundWorker
            {
                WorkerReportsProgress = false,
                WorkerSupportsCancellation = false
            };
            bw.DoWork += (s, evt) =>
            {
                // Base case of the chain: once every hit has been removed, the last worker simply
                // ends.
                if (list.Count == 0)
                {
                    return;
                }
                // Always sends the head of the list, so hits leave in the order the builders added
                // them.
                String requestJson = (String)list[0];
                // Escaping the whole URL at once turns spaces, such as those in the ua text, into
                // %20, while & and = pass unchanged and keep separating the parameters.
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Uri.EscapeUriString(Url + requestJson));
                req.Method = "GET";

                // If this throws, DoWork ends before RemoveAt; BackgroundWorker keeps the
                // exception for RunWorkerCompleted, which nothing here handles, and the rest of
                // the list is not sent.
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();

                // Only reaching the collector matters here; the response body is never read.
                req.Abort();

                // Removing before recursing shrinks the shared list in place, so the next worker
                // finds the following hit at index 0.
                list.RemoveAt(0);
                // Starts the next worker from inside this one, so hits go out one after another
                // rather than in parallel.
                RequestSend(list);
            };

            // Returns at once; the caller carries on while the first request is still in flight.
            bw.RunWorkerAsync();
        }

        /// <summary>
        ///  ScanSmart入力したデータをGoogleAnalyticsに送信する。
        /// </summary>
        public void SendInputData(Dictionary<String, int> dictionary) 
        {
            // Without a connection the hits are dropped, not queued for a later attempt.
            if (!Isconnect()) {
                return;
            }

            // An empty dictionary sends nothing, though the connectivity probe has already run.
            if (dictionary.Count > 0)
            {
                ArrayList arrayList = SendInputParamString(dictionary);
                
                RequestSend(arrayList);
            }
        }

        /// <summary>
        /// Parameter to send posting data.
        /// </summary>
        private ArrayList SendInputParamString(Dictionary<String, int> dictionary)
        {
            ArrayList arrayList = new ArrayList();
            foreach (var entry in dictionary) 
            {
                // One hit per entry, with the key as label and the count as value; e.g. {"A": 3,
                // "B": 1} gives two hits with el=A&ev=3 and el=B&ev=1, in the dictionary's
                // enumeration order.
                arrayList.Add(InputParamsString(entry.Key, entry.Value));
            }

            return arrayList;
        }

        /// <summary>
        /// Parameter necessary for collecting the hit.
        /// </summary>
        private String InputParamsString(String Input, int numberOfSheets)
        {
            // Label and value are appended as given, so for input hits the value is the caller's
            // sheet count.
            String requestBuilder = PrepareParamsString() + "&ec=" + Category;

            requestBuilder += "&ea=" + ActionInput;
            requestBuilder += "&el=" + Input;
            requestBuilder += "&ev=" + numberOfSheets;

            return requestBuilder;
        }

        /// <summary>
        /// Export the data and send the data to GoogleAnalytics.
        /// </summary>
        /// <param name="export"></param>
        public void SendExportData(String export, int pages) 
        {
            if (!Isconnect()) {
                return;
            }

            // An export always produces exactly one hit.
            ArrayList arrayList = SendExportParamString(export, pages);

            RequestSend(arrayList);
        }

        /// <summary>
        /// Import the data and send the data to GoogleAnalytics.
        /// </summary>
        /// <param name="import"></param>
        public void SendImportData(String import, int dataNum)
        {
            if (!Isconnect()) {
                return;
            }

            ArrayList arrayList = SendImportParamString(import, dataNum);

            RequestSend(arrayList);
        }

        /// <summary>
        /// Parameter to export the data.
        /// </summary>
        /// <param name="export"></param>
        private ArrayList SendExportParamString(String export, int pages)
        {
            ArrayList arrayList = new ArrayList();
            arrayList.Add(ExportParamsString(export, pages));

            return arrayList;
        }

        /// <summary>
        /// Parameter to import the data.
        /// </summary>
        /// <param name="import"></param>
        private ArrayList SendImportParamString(String import, int dataNum)
        {
            ArrayList arrayList = new ArrayList();
            arrayList.Add(ImportParamsString(import, dataNum));

            return arrayList;
        }

        /// <summary>
        /// Parameter necessary for collecting the hit.
        /// </summary>
        /// <param name="Export"></param>
        private String ExportParamsString(String Export, int numberOfSheets)
        {
            String requestBuilder = PrepareParamsString() + "&ec=" + Category;

            requestBuilder += "&ea=" + ActionExport;
            requestBuilder += "&el=" + Export;
            // ev carries the page count given to SendExportData, e.g. 5 pages gives &ev=5.
            requestBuilder += "&ev=" + numberOfSheets;

            return requestBuilder;
        }

        /// <summary>
        /// Parameter necessary for collecting the hit.
        /// </summary>
        /// <param name="Import"></param>
        private String ImportParamsString(String Import, int dataNum)
        {
            String requestBuilder = PrepareParamsString() + "&ec=" + Category;

            requestBuilder += "&ea=" + ActionExport;
            requestBuilder += "&el=" + Import;
            // ev carries dataNum unchanged.
            requestBuilder += "&ev=" + dataNum;

            return requestBuilder;
        }

        /// <summary>
        /// Vendor and send the data to GoogleAnalytics.
        /// </summary>
        /// <param name="vendor"></param>
        public void SendVendorData(String vendor)
        {
            if (!Isconnect()) {
                return;
            }

            ArrayList arrayList = SendVendorParamString(vendor);

            RequestSend(arrayList);
        }

        /// <summary>
        /// Parameter to vendor the data.
        /// </summary>
        /// <param name="vendor"></param>
        private ArrayList SendVendorParamString(String vendor)
        {
            ArrayList arrayList = new ArrayList();
            arrayList.Add(VendorParamsString(vendor));

            return arrayList;
        }

        /// <summary>
        /// Parameter necessary for collecting the hit.
        /// </summary>
        /// <param name="vendor"></param>
        private String VendorParamsString(String vendor)
        {
            String requestBuilder = PrepareParamsString() + "&ec=" + Category;

            requestBuilder += "&ea=" + ActionVendor;
            requestBuilder += "&el=" + vendor;
            // A vendor hit always counts one occurrence.
            requestBuilder += "&ev=" + 1;

            return requestBuilder;
        }
        /// <summary>
        /// Edit_Panel（DralaNia）で修正した項目を送信する。
        /// </summary>
        public void SendEditData(ReceiptInfo editInfo, ReceiptInfo orgInfo)
        {
            if (!Isconnect()) {
                return;
            }

            ArrayList arrayList = SendEditParamString(editInfo, orgInfo);

            RequestSend(arrayList);
        }

        /// <summary>
        /// Parameter to edit the data.
        /// </summary>
        private ArrayList SendEditParamString(ReceiptInfo editInfo, ReceiptInfo orgInfo)
        {
            // Compares the edited receipt with the original field by field and adds one hit per
            // changed field, each with ev=1; e.g. if only Vendor and Total differ, the list holds
            // EDIT_VENDOR then EDIT_TOTAL, and an unchanged receipt yields an empty list.
            ArrayList arrayList = new ArrayList();

            // Document Type
            if (!editInfo.DocumentType.Equals(orgInfo.DocumentType))
            {
                // A changed type that is neither Invoice nor Receipt adds no hit.
                if (editInfo.DocumentType == AccountingDocumentType.Invoice)
                {
                    arrayList.Add(EditParamsString(GALabel.EDIT_DOCUMENT_TYPE + GALabel.EDIT_DOCUMENT_TYPE_TRANSACTION_RECEIPT_TO_INVOICE, 1));
                }
                else if (editInfo.DocumentType == AccountingDocumentType.Receipt)
                {
                    arrayList.Add(EditParamsString(GALabel.EDIT_DOCUMENT_TYPE + GALabel.EDIT_DOCUMENT_TYPE_TRANSACTION_INVOICE_TO_RECEIPT, 1));
                }
            }

            // Date
            if (editInfo.DateIssued.HasValue)
            {
                // Nullable Equals compares the dates themselves; a date removed in the edit is not
                // reported because of the HasValue check above.
                if (!editInfo.DateIssued.Equals(orgInfo.DateIssued))
                {
                    arrayList.Add(EditParamsString(GALabel.EDIT_DATE, 1));
                }
            }

            // Vendor
            if (editInfo.Vendor != null && !editInfo.Vendor.Equals(orgInfo.Vendor))
            {
                // The edited value is checked for null first, so clearing a field to null produces
                // no hit, while a null original with a new value still counts as a change.
                arrayList.Add(EditParamsString(GALabel.EDIT_VENDOR, 1));
            }

            // Invoice Number
            if (editInfo.InvoiceNo != null && !editInfo.InvoiceNo.Equals(orgInfo.InvoiceNo))
            {
                arrayList.Add(EditParamsString(GALabel.EDIT_INVOICE_NUMBER, 1));
            }

            // Terms
            if (!editInfo.Terms.Equals(orgInfo.Terms))
            {
                // Fields like this one are compared without any null check on the edited side.
                arrayList.Add(EditParamsString(GALabel.EDIT_TERMS, 1));
            }

            // Due Date
            if (editInfo.DueDate.HasValue)
            {
                if (!editInfo.DueDate.Equals(orgInfo.DueDate))
                {
                    arrayList.Add(EditParamsString(GALabel.EDIT_DUE_DATE, 1));
                }
            }

            // Currency
            if (editInfo.Currency != null && !editInfo.Currency.Equals(orgInfo.Currency))
            {
                arrayList.Add(EditParamsString(GALabel.EDIT_CURRENCY, 1));
            }

            // Total
            if (!editInfo.Total.Equals(orgInfo.Total))
            {
                arrayList.Add(EditParamsString(GALabel.EDIT_TOTAL, 1));
            }

            // Tax
            if (!editInfo.Tax.Equals(orgInfo.Tax))
            {
                arrayList.Add(EditParamsString(GALabel.EDIT_TAX, 1));
            }

            // Tax GST
            if (!editInfo.Tax_GST.Equals(orgInfo.Tax_GST))
            {
                arrayList.Add(EditParamsString(GALabel.EDIT_TAX_GST, 1));
            }

            // Tax HST
            if (!editInfo.Tax_HST.Equals(orgInfo.Tax_HST))
            {
                arrayList.Add(EditParamsString(GALabel.EDIT_TAX_HST, 1));
            }

            // Tax PST
            if (!editInfo.Tax_PST.Equals(orgInfo.Tax_PST))
            {
                arrayList.Add(EditParamsString(GALabel.EDIT_TAX_PST, 1));
            }

            // Tax QST
            if (!editInfo.Tax_QST.Equals(orgInfo.Tax_QST))
            {
                arrayList.Add(EditParamsString(GALabel.EDIT_TAX_QST, 1));
            }

            // Tax Other
            if (!editInfo.Tax_Other.Equals(orgInfo.Tax_Other))
            {
                arrayList.Add(EditParamsString(GALabel.EDIT_TAX_OTHER, 1));
            }

            // Tip
            if (!editInfo.Tip.Equals(orgInfo.Tip))
            {
                arrayList.Add(EditParamsString(GALabel.EDIT_TIP, 1));
            }

            // Expense Type
            if (!editInfo.ExpenseType.Equals(orgInfo.ExpenseType))
            {
                arrayList.Add(EditParamsString(GALabel.EDIT_TYPE, 1));
            }

            // Tax Category
            if (!editInfo.TaxCategory.Equals(orgInfo.TaxCategory))
            {
                arrayList.Add(EditParamsString(GALabel.EDIT_TAXCATEGORY, 1));
            }

            // Category
            if (editInfo.Category != null && !editInfo.Category.Equals(orgInfo.Category))
            {
                arrayList.Add(EditParamsString(GALabel.EDIT_CLASSIFICATION, 1));
            }

            // Sub-Category
            if (editInfo.SubCategory != null && !editInfo.SubCategory.Equals(orgInfo.SubCategory))
            {
                arrayList.Add(EditParamsString(GALabel.EDIT_SUBCLASSIFICATION, 1));
            }

            // Payment Method
            if (!editInfo.PaymentMethod.Equals(orgInfo.PaymentMethod))
            {
                arrayList.Add(EditParamsString(GALabel.EDIT_PAYMETHOD, 1));
            }

            // Payment Account
            if (editInfo.PaymentAccount != null && !editInfo.PaymentAccount.Equals(orgInfo.PaymentAccount))
            {
                arrayList.Add(EditParamsString(GALabel.EDIT_PAYACCOUNT, 1));
            }

            // Card Type
            if (editInfo.CardType != null && !editInfo.CardType.Equals(orgInfo.CardType))
            {
                arrayList.Add(EditParamsString(GALabel.EDIT_CARDTYPE, 1));
            }

            // Card Number
            if (editInfo.CardNumber != null && !editInfo.CardNumber.Equals(orgInfo.CardNumber))
            {
                arrayList.Add(EditParamsString(GALabel.EDIT_CARDNUMBER, 1));
            }

            // Comment
            if (editInfo.Comments != null && !editInfo.Comments.Equals(orgInfo.Comments))
            {
                arrayList.Add(EditParamsString(GALabel.EDIT_COMMENT, 1));
            }
            
            // May be empty; RequestSend then starts one worker that returns at once.
            return arrayList;
        }

        /// <summary>
        /// Parameter necessary for collecting the hit.
        /// </summary>
        /// <param name="Edit"></param>
        private String EditParamsString(String Edit, int numberOfEdits)
        {
            // The label is the GALabel text chosen by the caller, e.g. EDIT_DOCUMENT_TYPE followed
            // by a transition suffix.
            String requestBuilder = PrepareParamsString() + "&ec=" + Category;

            requestBuilder += "&ea=" + ActionEdit;
            requestBuilder += "&el=" + Edit;
            requestBuilder += "&ev=" + numberOfEdits;

            return requestBuilder;
        }

        /// <summary>
        /// Send information about the OCRSettingForm setting language to GoogleAnalytics.
        /// </summary>
        public void SendOCRLanguageData(String language)
        {
            if (!Isconnect()) {
                return;
            }

            ArrayList arrayList = SendOCRLanguageParamString(language);

            RequestSend(arrayList);
        }

        /// <summary>
        /// Language to post.
        /// </summary>
        /// <param name="language"></param>
        private ArrayList SendOCRLanguageParamString(String language)
        {
            ArrayList arrayList = new ArrayList();
            arrayList.Add(OCRLanguageParamsString(language));

            return arrayList;
        }

        /// <summary>
        /// Parameter necessary for collecting the hit.
        /// </summary>
        /// <param name="Language"></param>
        private String OCRLanguageParamsString(String Language)
        {
            String requestBuilder = PrepareParamsString() + "&ec=" + Category;

            // Same shape as the other hits, with the OCR action and the chosen recognition
            // language as label.
            requestBuilder += "&ea=" + ActionOCR;
            requestBuilder += "&el=" + Language;
            // Each OCR language choice counts once.
            requestBuilder += "&ev=" + 1;

            return requestBuilder;
        }
    }
}
