/*
 * Queues usage events for the GA4 Measurement Protocol and posts them to the collect endpoint, as
 * long as the user has allowed analytics. Each public Send method turns an info object's
 * parameters into one event. SendAnalytics then wraps the event with a client id and user
 * properties, serializes it to JSON and appends it to the GA4_SendData user setting.
 * SendUnsentData then drains that stored queue, newest first, posting one payload per request.
 * Payloads that fail to send are written back to the setting for a later attempt. Permission is
 * read once from a global setting or the registry and cached. If it is denied, the stored queue is
 * cleared.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.IO;
using System.Windows;
using DocumentCaptureCore;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ReceiptDB.Model;
using System.Net.NetworkInformation;
using System.ComponentModel;

namespace DralaNia
{
    /// <summary>
    /// Holds the queued-send state for one instance. GetInstance hands out a shared one, but the
    /// constructor is public, so other instances each get their own _isSending flag and user
    /// properties.
    /// </summary>
    class GoogleAnalytics4Manager
    {
        #region　Const Values

        #region Analytics
        /// <summary>
        /// Production endpoint. GetSendURI adds the api_secret and measurement_id query parameters
        /// to it.
        /// </summary>
        private static string Analytics_URL = "https://www.google-analytics.com/mp/collect";

        /// <summary>
        /// Validation endpoint, chosen only when GetSendURI is called with isVerifyServer true. No
        /// call in this class passes true.
        /// </summary>
        private static string Analytics_URL_Debug = "https://www.google-analytics.com/debug/mp/collect";
        private static string API_Secret = "YOUR_API_SECRET";
        private static string Measurement_ID = "YOUR_MEASUREMENT_ID";
        /// <summary>
        /// Query-string keys that GetSendURI pairs with API_Secret and Measurement_ID.
        /// </summary>
        private static string ParamKey_Apisecret = "api_secret";
        private static string ParamKey_Measurementid = "measurement_id";
        /// <summary>
        /// Top-level JSON keys of the payload built in SendAnalytics, plus the name and params keys
        /// of the event object built in CreateEventData.
        /// </summary>
        private static string Paramkey_ClientId = "client_id";
        private static string Paramkey_UserProperties = "user_properties";
        private static string Paramkey_Events = "events";
        private static string Paramkey_Name = "name";
        private static string Paramkey_Params = "params";
        #endregion

        #region Event Names
        /// <summary>
        /// Every Send method in this class reports under this single event name. The kind of action
        /// is told apart only by the parameter keys.
        /// </summary>
        private static string CustomEvent_Receipt = "Receipt";
        #endregion

        #region Other
        /// <summary>
        /// Cap on how many stored payloads GetSendData returns for one drain round.
        /// </summary>
        private static int SendData_Max = 50;
        #endregion
        #endregion

        #region Instance Value
        /// <summary>
        /// Lazily filled by GetInstance on first call and reused afterwards.
        /// </summary>
        private static GoogleAnalytics4Manager _instance = null;
        #endregion

        #region RegistryKey
        /// <summary>
        /// Subkey opened under HKEY_LOCAL_MACHINE in the 32-bit registry view by GetPermissionGA.
        /// The value named by RegValueKey is read as an int.
        /// </summary>
        private static string RegPath => @"SOFTWARE\MIVOLIX\CXGA";
        private static string RegValueKey => "Accepted";
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the shared instance on first use. Each later call returns the same object.
        /// </summary>
        public static GoogleAnalytics4Manager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new GoogleAnalytics4Manager();
            }
            return _instance;
        }

        /// <summary>
        /// Collects country, language, OS and app version once here. Every later payload reuses
        /// those values.
        /// </summary>
        public GoogleAnalytics4Manager()
        {
            _userProperty = new AnalyticsUserProperty();
        }
        #endregion

        #region Public Analytics
        /// <summary>
        /// Same pattern as the other Send methods: when permission is denied, any queued payloads
        /// are discarded rather than kept. Otherwise the export parameters become one event, which
        /// is stored and then flushed.
        /// </summary>
        public void SendExport(AnalyticsExportInfo analyticsExportInfo, bool isAsync = true)
        {
            if (!GetPermissionGA())
            {
                ClearData();
                return;
            }
            Dictionary<string, object> eventV = CreateEventData(CustomEvent_Receipt, analyticsExportInfo.sendParams());
            SendAnalytics(eventV, isAsync);
        }

        public void SendImport(AnalyticsImportInfo analyticsImportInfo, bool isAsync = true)
        {
            if (!GetPermissionGA())
            {
                ClearData();
                return;
            }
            Dictionary<string, object> eventV = CreateEventData(CustomEvent_Receipt, analyticsImportInfo.sendParams());
            SendAnalytics(eventV, isAsync);
        }

        public void SendInput(AnalyticsInputInfo analyticsInputInfo, bool isAsync = true)
        {
            if (!GetPermissionGA())
            {
                ClearData();
                return;
            }
            Dictionary<string, object> eventV = CreateEventData(CustomEvent_Receipt, analyticsInputInfo.sendParams());
            SendAnalytics(eventV, isAsync);
        }

        public void SendVendor(AnalyticsVendorInfo analyticsVendorInfo, bool isAsync = true)
        {
            if (!GetPermissionGA())
            {
                ClearData();
                return;
            }
            Dictionary<string, object> eventV = CreateEventData(CustomEvent_Receipt, analyticsVendorInfo.sendParams());
            SendAnalytics(eventV, isAsync);
        }

        public void SendOcr(AnalyticsOcrInfo analyticsOcrInfo, bool isAsync = true)
        {
            if (!GetPermissionGA())
            {
                ClearData();
                return;
            }
            Dictionary<string, object> eventV = CreateEventData(CustomEvent_Receipt, analyticsOcrInfo.sendParams());
            SendAnalytics(eventV, isAsync);
        }
        /// <summary>
        /// Sends one separate event per changed field, each with edit_count 1, so editing three
        /// fields produces three queued payloads and three flush attempts.
        /// </summary>
        public void SendEditData(ReceiptInfo editInfo, ReceiptInfo orgInfo, bool isAsync = true)
        {
            if (!GetPermissionGA())
            {
                ClearData();
                return;
            }
            String subKey_EditType = "edit_type";
            String subKey_EditCount = "edit_count";
            // Field labels for every difference between the edited and original receipt, in the
            // fixed order of the comparisons.
            ArrayList eventParamString = SendEditParamString(editInfo, orgInfo);
            foreach (object item in eventParamString)
            {
                // Built fresh per label so each event carries exactly one edit_type.
                CustomDictionary<string, object> eventParams = new CustomDictionary<string, object>();
                eventParams.AddIfNotNull(subKey_EditType, item);
                eventParams.AddIfNotNull(subKey_EditCount, 1);
                Dictionary<string, object> eventV = CreateEventData(CustomEvent_Receipt, eventParams);
                SendAnalytics(eventV, isAsync);
            }
        }
        #endregion

        /// <summary>
        /// Compares edited and original receipt field by field and returns the GALabel names of the
        /// fields that changed. For reference-like fields, a change is counted only when the edited
        /// value is non-null. Clearing a field to null therefore adds nothing. The remaining fields
        /// are compared with Equals directly, without a null check. The list can be empty, and then
        /// SendEditData sends nothing.
        /// </summary>
        ArrayList SendEditParamString(ReceiptInfo editInfo, ReceiptInfo orgInfo)
        {
            ArrayList editTypeList = new ArrayList();

            // A document type change is labeled by its new type. For example, changing to Bill
            // yields "DocumentType - RtoI" and changing to Receipt yields "DocumentType - ItoR".
            // Any other new type adds no label.
            if (!editInfo.DocumentType.Equals(orgInfo.DocumentType))
            {
                if (editInfo.DocumentType == AccountingDocumentType.Bill)
                {
                    editTypeList.Add(GALabel.EDIT_DOCUMENT_TYPE + GALabel.EDIT_DOCUMENT_TYPE_TRANSACTION_RECEIPT_TO_INVOICE);
                }
                else if (editInfo.DocumentType == AccountingDocumentType.Receipt)
                {
                    editTypeList.Add(GALabel.EDIT_DOCUMENT_TYPE + GALabel.EDIT_DOCUMENT_TYPE_TRANSACTION_INVOICE_TO_RECEIPT);
                }
            }
            if (editInfo.DateIssued != null)
            {
                if (!editInfo.DateIssued.Equals(orgInfo.DateIssued))
                {
                    editTypeList.Add(GALabel.EDIT_DATE);
                }
            }
            if (editInfo.Vendor != null)
            {
                if (!editInfo.Vendor.Equals(orgInfo.Vendor))
                {
                    editTypeList.Add(GALabel.EDIT_VENDOR);
                }
            }
            if (editInfo.InvoiceNo != null)
            {
                if (!editInfo.InvoiceNo.Equals(orgInfo.InvoiceNo))
                {
                    editTypeList.Add(GALabel.EDIT_INVOICE_NUMBER);
                }
            }
            // Terms, amounts, taxes, tip, expense type and tax category are compared without a
            // null check on the edited value.
            if (!editInfo.Terms.Equals(orgInfo.Terms))
            {
                editTypeList.Add(GALabel.EDIT_TERMS);
            }
            if (editInfo.DueDate != null)
            {
                if (!editInfo.DueDate.Equals(orgInfo.DueDate))
                {
                    editTypeList.Add(GALabel.EDIT_DUE_DATE);
                }
            }
            if (editInfo.Currency != null)
            {
                if (!editInfo.Currency.Equals(orgInfo.Currency))
                {
                    editTypeList.Add(GALabel.EDIT_CURRENCY);
                }
            }
            if (!editInfo.Total.Equals(orgInfo.Total))
            {
                editTypeList.Add(GALabel.EDIT_TOTAL);
            }
            if (!editInfo.Tax.Equals(orgInfo.Tax))
            {
                editTypeList.Add(GALabel.EDIT_TAX);
            }
            if (!editInfo.Tax_GST.Equals(orgInfo.Tax_GST))
            {
                editTypeList.Add(GALabel.EDIT_TAX_GST);
            }
            if (!editInfo.Tax_HST.Equals(orgInfo.Tax_HST))
            {
                editTypeList.Add(GALabel.EDIT_TAX_HST);
            }
            if (!editInfo.Tax_PST.Equals(orgInfo.Tax_PST))
            {
                editTypeList.Add(GALabel.EDIT_TAX_PST);
            }
            if (!editInfo.Tax_QST.Equals(orgInfo.Tax_QST))
            {
                editTypeList.Add(GALabel.EDIT_TAX_QST);
            }
            if (!editInfo.Tax_Other.Equals(orgInfo.Tax_Other))
            {
                editTypeList.Add(GALabel.EDIT_TAX_OTHER);
            }
            if (!editInfo.Tip.Equals(orgInfo.Tip))
            {
                editTypeList.Add(GALabel.EDIT_TIP);
            }
            if (!editInfo.ExpenseType.Equals(orgInfo.ExpenseType))
            {
                editTypeList.Add(GALabel.EDIT_TYPE);
            }
            if (!editInfo.TaxCategory.Equals(orgInfo.TaxCategory))
            {
                editTypeList.Add(GALabel.EDIT_TAXCATEGORY);
            }
            if (editInfo.Category != null)
            {
                if (!editInfo.Category.Equals(orgInfo.Category))
                {
                    editTypeList.Add(GALabel.EDIT_CLASSIFICATION);
                }
            }
            if (editInfo.SubCategory != null)
            {
                if (!editInfo.SubCategory.Equals(orgInfo.SubCategory))
                {
                    editTypeList.Add(GALabel.EDIT_SUBCLASSIFICATION);
                }
            }
            if (editInfo.PaymentMethod != null)
            {
                if (!editInfo.PaymentMethod.Equals(orgInfo.PaymentMethod))
                {
                    editTypeList.Add(GALabel.EDIT_PAYMETHOD);
                }
            }
            if (editInfo.PaymentAccount != null)
            {
                if (!editInfo.PaymentAccount.Equals(orgInfo.PaymentAccount))
                {
                    editTypeList.Add(GALabel.EDIT_PAYACCOUNT);
                }
            }
            if (editInfo.CardType != null)
            {
                if (!editInfo.CardType.Equals(orgInfo.CardType))
                {
                    editTypeList.Add(GALabel.EDIT_CARDTYPE);
                }
            }
            if (editInfo.CardNumber != null)
            {
                if (!editInfo.CardNumber.Equals(orgInfo.CardNumber))
                {
                    editTypeList.Add(GALabel.EDIT_CARDNUMBER);
                }
            }
            if (editInfo.Comments != null)
            {
                if (!editInfo.Comments.Equals(orgInfo.Comments))
                {
                    editTypeList.Add(GALabel.EDIT_COMMENT);
                }
            }
            return editTypeList;
        }

        /// <summary>
        /// Drains the stored queue. didEnd runs once the queue is empty, when permission is denied,
        /// when another drain is already running, or when a round fails. The callback may therefore
        /// run on the caller's thread or on a background worker thread.
        /// </summary>
        public void SendUnsentData(Action didEnd, bool isAsync = true)
        {
            if (!GetPermissionGA())
            {
                didEnd?.Invoke();
                return;
            }

            // Guard against overlapping drains. A second caller returns immediately and relies on
            // the running drain to pick up anything it queued.
            if (_isSending)
            {
                didEnd?.Invoke();
                return;
            }

            // GetSendData also wipes the stored collection. From here on, the in-memory list is
            // the only copy of these payloads until they are sent or written back.
            var sendDataList = GetSendData();
            if (sendDataList.Count == 0)
            {
                didEnd?.Invoke();
                return;
            }

            // Set before the work starts so a call made during the send sees the guard.
            _isSending = true;
            if (!isAsync)
            {
                DoSendUnsentData();
            }
            else
            {
                // With isAsync the round runs on a BackgroundWorker thread and this method returns
                // at once.
                using (BackgroundWorker worker = new BackgroundWorker())
                {
                    worker.WorkerReportsProgress = false;
                    worker.WorkerSupportsCancellation = false;
                    worker.DoWork += (s, evt) => { DoSendUnsentData(); };
                    worker.RunWorkerAsync();
                }
            }
            // Performs one round. After a fully successful round it calls SendUnsentData again
            // with the default async mode, so rounds of up to SendData_Max payloads repeat until
            // the stored queue is empty.
            void DoSendUnsentData()
            {
                bool isSuccess = true;
                // Enumerable.Reverse buffers the list before yielding, so removing items from
                // sendDataList inside the loop does not disturb the iteration. Newest payloads are
                // sent first.
                foreach (string data in sendDataList.Reverse<string>())
                {
                    // The first failure stops the round. Payloads not yet attempted stay in
                    // sendDataList.
                    bool ret = SendDataToAnalytics(data);
                    if (!ret)
                    {
                        isSuccess = false;
                        break;
                    }
                    // Removing each sent payload leaves only unsent ones for the write-back below.
                    sendDataList.Remove(data);
                }
                // Cleared before the recursive call, otherwise that call would see the guard and
                // stop.
                _isSending = false;
                if (isSuccess)
                {
                    SendUnsentData(didEnd);
                    return;
                }

                // On failure, unsent payloads go back to the setting in their original order,
                // after anything queued during this round. Each append saves the settings.
                foreach (string data in sendDataList)
                {
                    AddDataToAppConfig(data);
                }
                didEnd?.Invoke();
            }
        }

        /// <summary>
        /// 送信データ取得
        /// </summary>
        /// <returns></returns>
        List<string> GetSendData()
        {
            // 文字列リストを取得する
            List<string> ret = new List<string>();
            // A null setting means nothing is queued, and the empty list is returned without
            // touching storage.
            if (Settings().GA4_SendData != null)
            {
                ret = Settings().GA4_SendData.Cast<string>().ToList();
                // Take keeps the oldest entries, because new payloads are appended at the end. For
                // example, with 60 stored only the first 50 come back, and the clear below removes
                // all 60.
                if (ret.Count > SendData_Max)
                {
                    // 送信データ件数が送信最大件数より大きい場合、送信データ件数を送信最大件数に制限する
                    ret = ret.Take(SendData_Max).ToList();
                }
                // 未送信データを削除する
                ClearData();
            }

            return ret;
        }

        /// <summary>
        /// Drops every queued payload and persists that at once. The Send methods call it when
        /// permission is denied.
        /// </summary>
        public void ClearData()
        {
            Settings().GA4_SendData = null;
            Settings().Save();
        }

        /// <summary>
        /// Analytics送信
        /// </summary>
        /// <param name="events">イベント情報</param>
        /// <param name="isAsync">非同期で送信するか</param>
        private void SendAnalytics(Dictionary<string, object> events, bool isAsync = true)
        {
            // Payload shape: {"client_id": id, "events": {"name": ..., "params": {...}},
            // "user_properties": {...}}. A null events value from CreateEventData leaves the
            // events key out.
            CustomDictionary<string, object> paramV = new CustomDictionary<string, object>();
            paramV.AddIfNotNull(Paramkey_ClientId, GetClientID());
            paramV.AddIfNotNull(Paramkey_Events, events);
            if (_userProperty != null)
            {
                paramV.AddIfNotNull(Paramkey_UserProperties, _userProperty.sendParams());
            }
            // The JSON is stored before any network attempt, so the event survives a failed send
            // or a closed app and goes out with a later drain.
            string strData = JsonConvert.SerializeObject(paramV);
            AddDataToAppConfig(strData);
            // No completion callback. With isAsync false the whole drain, including connectivity
            // checks, runs on the caller's thread.
            SendUnsentData(null, isAsync);
        }

        /// <summary>
        /// 未送信データをサーバーへ送信
        /// </summary>
        /// <returns></returns>
        private bool SendDataToAnalytics(string sendData)
        {
            // Skips the request entirely when the connectivity probe fails, which saves waiting on
            // a doomed POST.
            if (!IsConnected())
            {
                return false;
            }
            Uri uri = GetSendURI();
            if (uri == null)
            {
                return false;
            }
            HttpWebRequest httpWebReq = null;
            HttpWebResponse httpWebResp = null;
            try
            {
                httpWebReq = GetSendRequest(uri, sendData);
                if (httpWebReq == null)
                {
                    return false;
                }

                // StreamWriter writes UTF-8 without a byte order mark by default, so the bytes
                // written match the ContentLength computed from Encoding.UTF8 in GetSendRequest.
                using (var sw = new StreamWriter(httpWebReq.GetRequestStream()))
                {
                    sw.Write(sendData);
                    sw.Close();
                }

                // HttpWebRequest throws WebException for 4xx and 5xx responses, which the catch
                // turns into false. The explicit status check covers any other non-error code.
                httpWebResp = (HttpWebResponse)httpWebReq.GetResponse();
                if (httpWebResp.StatusCode != HttpStatusCode.NoContent && httpWebResp.StatusCode != HttpStatusCode.OK)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                // Releases the connection and response on every path, including the early returns
                // inside the try.
                httpWebReq?.Abort();
                httpWebResp?.Close();
            }
            return true;
        }

        /// <summary>
        /// Two-step probe. First the OS network availability flag, then a HEAD request whose
        /// success proves real internet access. Any exception, such as DNS failure or timeout,
        /// counts as offline.
        /// </summary>
        private bool IsConnected()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return false;
            }
            HttpWebRequest httpWebReq = null;
            HttpWebResponse httpWebResp = null;
            try
            {
                // Plain HTTP HEAD to a well-known host. Only whether a response arrives matters;
                // its status is not inspected.
                httpWebReq = (HttpWebRequest)WebRequest.Create("http://www.google.com");
                httpWebReq.Method = "HEAD";
                httpWebResp = (HttpWebResponse)httpWebReq.GetResponse();
                httpWebReq.Abort();
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                httpWebReq?.Abort();
                httpWebResp?.Close();
            }
        }

        /// <summary>
        /// サーバーURI取得
        /// </summary>
        /// <param name="isVerifyServer"></param>
        /// <returns></returns>
        private Uri GetSendURI(bool isVerifyServer = false)
        {
            // ParseQueryString(string.Empty) returns a collection whose ToString URL-encodes the
            // pairs, giving "api_secret=...&measurement_id=..." for UriBuilder.Query.
            var query = HttpUtility.ParseQueryString(string.Empty);
            query.Add(ParamKey_Apisecret, API_Secret);
            query.Add(ParamKey_Measurementid, Measurement_ID);

            string url = Analytics_URL;
            if (isVerifyServer)
            {
                url = Analytics_URL_Debug;
            }

            var uri = new UriBuilder(url);
            uri.Query = query.ToString();
            return uri.Uri;
        }

        /// <summary>
        /// Analiticsサーバーに送信する設定を行う
        /// </summary>
        /// <param name="sendUri">URI</param>
        /// <param name="httpBody">送信データ</param>
        /// <returns></returns>
        private HttpWebRequest GetSendRequest(Uri sendUri, string httpBody)
        {
            // リクエストの生成
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(GetSendURI());
            if (request == null)
            {
                return null;
            }
            // リクエストに対する設定
            request.Method = "POST";
            request.ContentType = "application/json";
            // Must equal the bytes actually written. A mismatch makes the request stream throw or
            // the request fail when it is closed.
            request.ContentLength = Encoding.UTF8.GetByteCount(httpBody);

            return request;
        }

        #region AppConfig
        /// <summary>
        /// 送信データ追加
        /// </summary>
        /// <param name="sendData"></param>
        private void AddDataToAppConfig(string sendData)
        {
            // Null payloads are ignored, so a failed serialization cannot insert a null entry into
            // the collection.
            if (sendData == null)
            {
                return;
            }

            // Reads, appends and writes back the whole StringCollection, then saves. The queue
            // therefore lives in the user settings file and persists across restarts.
            StringCollection sendDataList = Settings().GA4_SendData;
            if (sendDataList == null)
            {
                sendDataList = new StringCollection();
            }
            sendDataList.Add(sendData);
            Settings().GA4_SendData = sendDataList;
            Settings().Save();
        }


        /// <summary>
        /// Every queue read and write goes through the application's default Settings instance.
        /// </summary>
        private Properties.Settings Settings()
        {
            return Properties.Settings.Default;
        }
        #endregion

        /// <summary>
        /// Builds the {"name", "params"} event object. It returns null for an empty name or null
        /// params, and SendAnalytics then omits the events key.
        /// </summary>
        private Dictionary<string, object> CreateEventData(string eventName, Dictionary<string, object> eventParams)
        {
            if (eventName == null || eventName.Length == 0)
            {
                return null;
            }
            if (eventParams == null)
            {
                return null;
            }
            return new Dictionary<string, object>
            {
                { Paramkey_Name, eventName },
                { Paramkey_Params, eventParams }
            };
        }

        /// <summary>
        /// Creates a random GUID the first time and stores it in the global settings. Every later
        /// payload carries the same client id. The check assumes the stored value is never null,
        /// only possibly empty.
        /// </summary>
        private string GetClientID()
        {
            string value = DocumentCaptureCore.AppGlobalSettings.Instance.AnalyticsUserID;
            if (value.Length == 0)
            {
                value = Guid.NewGuid().ToString();
                DocumentCaptureCore.AppGlobalSettings.Instance.AnalyticsUserID = value;
            }
            return value;
        }

        /// <summary>
        /// Stores 1 or 0, which also replaces the -1 "not yet read" state, so GetPermissionGA stops
        /// consulting the registry. It always returns true.
        /// </summary>
        public bool SetPermissionGA(bool accept)
        {
            DocumentCaptureCore.AppGlobalSettings.Instance.IsAcceptedGA = accept ? 1 : 0;
            return true;
        }

        /// <summary>
        /// IsAcceptedGA of -1 means the choice is not known yet. In that case the registry value is
        /// read once and cached, and any read error caches 0. Later calls only test whether the
        /// cached value is greater than zero.
        /// </summary>
        public bool GetPermissionGA()
        {
            if (DocumentCaptureCore.AppGlobalSettings.Instance.IsAcceptedGA == -1)
            {
                try
                {
                    int acceptFlag = 0;
                    // Uses the 32-bit registry view explicitly, so a 64-bit process reads the same
                    // key as a 32-bit one.
                    using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    {
                        using (RegistryKey rKey = localKey.OpenSubKey(RegPath))
                        {
                            if (rKey != null)
                            {
                                // A missing value makes GetValue return null, and the unboxing
                                // cast then throws NullReferenceException. A missing subkey leaves
                                // acceptFlag at 0.
                                acceptFlag = (int)rKey.GetValue(RegValueKey);
                                rKey.Close();
                            }
                        }
                        localKey.Close();
                    }
                    // Any non-zero value counts as accepted on this call. Later calls test for
                    // greater than zero, so a negative stored value would read as denied, or as -1
                    // would trigger a new registry read.
                    DocumentCaptureCore.AppGlobalSettings.Instance.IsAcceptedGA = acceptFlag;
                    return acceptFlag != 0;
                }
                catch (NullReferenceException)
                {
                    // Both catch branches cache 0, so a failed read is not retried on later calls.
                    DocumentCaptureCore.AppGlobalSettings.Instance.IsAcceptedGA = 0;
                }
                catch (Exception)
                {
                    DocumentCaptureCore.AppGlobalSettings.Instance.IsAcceptedGA = 0;
                }
                return false;
            }
            else
            {
                return DocumentCaptureCore.AppGlobalSettings.Instance.IsAcceptedGA > 0;
            }
        }

        /// <summary>
        /// Built once in the constructor and attached to every payload.
        /// </summary>
        private AnalyticsUserProperty _userProperty;
        /// <summary>
        /// True while a drain round is in progress. It is shared between the caller and the
        /// background worker without locking.
        /// </summary>
        private bool _isSending;
    }

    /// <summary>
    /// Captures environment details once and exposes them in the GA4 user_properties shape, where
    /// each property is an object with a single "value" key.
    /// </summary>
    public class AnalyticsUserProperty
    {
        private static string Paramkey_Value = "value";

        private static string CustomParamKey_Country = "country";
        private static string CustomParamKey_Language = "language";
        private static string CustomParamKey_OSVersion = "os_version";
        private static string CustomParamKey_AppVersion = "app_version";

        private string Country { get; set; }
        private string Language { get; set; }
        private string OSVersion { get; set; }
        private string ApplicationVersion { get; set; }

        public AnalyticsUserProperty()
        {
            Country = GetCountryString();
            Language = System.Globalization.CultureInfo.CurrentCulture.Name;
            OSVersion = GetOSVersionString();
            ApplicationVersion = GetAppVersionString();
        }

        public Dictionary<string, object> sendParams()
        {
            // Wraps a value as {"value": value}. It returns null for a null value, so AddIfNotNull
            // skips that property. An empty string is still sent.
            Dictionary<string, object> PropertyValue(string value)
            {
                Dictionary<string, object> PV = null;
                if (value != null)
                {
                    PV = new Dictionary<string, object>
                    {
                        { Paramkey_Value, value }
                    };
                }
                return PV;
            }

            CustomDictionary<string, object> paramV = new CustomDictionary<string, object>();
            paramV.AddIfNotNull(CustomParamKey_Country, PropertyValue(Country));
            paramV.AddIfNotNull(CustomParamKey_Language, PropertyValue(Language));
            paramV.AddIfNotNull(CustomParamKey_OSVersion, PropertyValue(OSVersion));
            paramV.AddIfNotNull(CustomParamKey_AppVersion, PropertyValue(ApplicationVersion));
            return paramV;
        }

        /// <summary>
        /// Uses the region of the current culture's LCID. Cultures that RegionInfo rejects, such as
        /// neutral ones, throw, and the country then stays an empty string.
        /// </summary>
        private string GetCountryString()
        {
            string countryStr = String.Empty;
            try
            {
                var region = new System.Globalization.RegionInfo(System.Globalization.CultureInfo.CurrentCulture.LCID);
                countryStr = region.TwoLetterISORegionName;
            }
            catch
            {
            }
            return countryStr;
        }

        /// <summary>
        /// Queries WMI Win32_OperatingSystem and keeps the Caption of the first instance only. It
        /// returns an empty string if WMI yields no instances.
        /// </summary>
        private string GetOSVersionString()
        {
            string asCaption = "";
            using (System.Management.ManagementClass mc = new System.Management.ManagementClass("Win32_OperatingSystem"))
            {
                using (System.Management.ManagementObjectCollection moc = mc.GetInstances())
                {
                    foreach (System.Management.ManagementObject mo in moc)
                    {
                        // Assumes the Caption property is present. A null value here throws out of
                        // the constructor.
                        asCaption = mo["Caption"].ToString();
                        break;
                    }
                }
            }

            return asCaption;
        }

        /// <summary>
        /// Reports the file version resource of the assembly containing this code. A null
        /// FileVersion means the property is omitted from the payload.
        /// </summary>
        private string GetAppVersionString()
        {
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            var fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(asm.Location);
            var version = fileVersionInfo.FileVersion;
            return version;
        }
    }
    /// <summary>
    /// Parameters of an export event. The same three-key pattern is repeated by the import and
    /// input info classes.
    /// </summary>
    public class AnalyticsExportInfo
    {
        public static string CustomParamKey_Export = "export_type";
        public static string CustomParamKey_Transaction = "export_transaction";
        public static string CustomParamKey_ExportCount = "export_count";

        public string Export { get; set; }
        public string Transaction { get; set; }
        public int ExportCount { get; set; }

        public Dictionary<string, object> sendParams()
        {
            CustomDictionary<string, object> exportKeys = new CustomDictionary<string, object>();
            {
                exportKeys.AddIfNotNull(CustomParamKey_Export, Export);
                exportKeys.AddIfNotNull(CustomParamKey_Transaction, Transaction);
                // The count is sent as a string, so it is never null and is always included, even
                // when it is 0.
                exportKeys.AddIfNotNull(CustomParamKey_ExportCount, ExportCount.ToString());
            }
            return exportKeys;
        }
    }
    public class AnalyticsImportInfo
    {
        public static string CustomParamKey_Import = "import_type";
        public static string CustomParamKey_Transaction = "import_transaction";
        public static string CustomParamKey_ImportCount = "import_count";

        public string Import { get; set; }
        public string Transaction { get; set; }
        public int ImportCount { get; set; }

        public Dictionary<string, object> sendParams()
        {
            CustomDictionary<string, object> importKeys = new CustomDictionary<string, object>();
            {
                importKeys.AddIfNotNull(CustomParamKey_Import, Import);
                importKeys.AddIfNotNull(CustomParamKey_Transaction, Transaction);
                importKeys.AddIfNotNull(CustomParamKey_ImportCount, ImportCount.ToString());
            }
            return importKeys;
        }
    }
    public class AnalyticsInputInfo
    {
        public static string CustomParamKey_Input = "input_type";
        public static string CustomParamKey_Transaction = "input_transaction";
        public static string CustomParamKey_InputCount = "input_count";

        public string Input { get; set; }
        public string Transaction { get; set; }
        public int InputCount { get; set; }

        public Dictionary<string, object> sendParams()
        {
            CustomDictionary<string, object> inputKeys = new CustomDictionary<string, object>();
            {
                inputKeys.AddIfNotNull(CustomParamKey_Input, Input);
                inputKeys.AddIfNotNull(CustomParamKey_Transaction, Transaction);
                inputKeys.AddIfNotNull(CustomParamKey_InputCount, InputCount.ToString());
            }
            return inputKeys;
        }
    }
    public class AnalyticsVendorInfo
    {
        public static string CustomParamKey_Vendor = "vendor";
        public static string CustomParamKey_VendorCount = "vendor_count";

        public string Vendor { get; set; }
        /// <summary>
        /// Defaults to 1, so a vendor event counts one occurrence unless the caller overrides it.
        /// </summary>
        public int VendorCount { get; set; } = 1;

        public Dictionary<string, object> sendParams()
        {
            CustomDictionary<string, object> vendorKeys = new CustomDictionary<string, object>();
            {
                vendorKeys.AddIfNotNull(CustomParamKey_Vendor, Vendor);
                vendorKeys.AddIfNotNull(CustomParamKey_VendorCount, VendorCount.ToString());
            }
            return vendorKeys;
        }
    }
    public class AnalyticsOcrInfo
    {
        public static string CustomParamKey_Ocr = "OCR";
        public static string CustomParamKey_OcrCount = "ocr_count";

        public string Ocr { get; set; }
        /// <summary>
        /// Defaults to 1, mirroring the vendor count.
        /// </summary>
        public int OcrCount { get; set; } = 1;

        public Dictionary<string, object> sendParams()
        {
            CustomDictionary<string, object> ocrKeys = new CustomDictionary<string, object>();
            {
                ocrKeys.AddIfNotNull(CustomParamKey_Ocr, Ocr);
                ocrKeys.AddIfNotNull(CustomParamKey_OcrCount, OcrCount.ToString());
            }
            return ocrKeys;
        }
    }
    /// <summary>
    /// Dictionary that silently skips null keys or values. A duplicate key still throws
    /// ArgumentException from Add. For non-nullable value types the null test is always true, so
    /// such values are always added.
    /// </summary>
    public class CustomDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public void AddIfNotNull(TKey key, TValue value)
        {
            if (key != null && value != null)
            {
                base.Add(key, value);
            }
        }
    }
    /// <summary>
    /// Label strings used as parameter values. Several constants share the same text, for example
    /// "Bill", so the label alone does not say which target produced it.
    /// </summary>
    static class GALabel
    {
        public static string INPUT_SCAN = "Scan";
        public static string INPUT_PDF = "PDF";
        public static string INPUT_JPEG = "Jpeg";
        public static string INPUT_TRANSACTION_RECEIPT = "Receipt";
        public static string INPUT_TRANSACTION_INVOICE = "Invoice";
        public static string EXPORT_IMAGE = "Image";
        public static string EXPORT_CSV = "CSV";
        public static string EXPORT_QUICKBOOKS_ONLINE = "QuickBooks Online";
        public static string EXPORT_QUICKBOOKS_DESKTOP = "QuickBooks Desktop";
        public static string EXPORT_QUICKEN = "Quicken";
        public static string EXPORT_TURBOTAX = "TurboTax";
        public static string EXPORT_XERO = "Xero";
        public static string EXPORT_MYOB = "Myob";
        public static string EXPORT_MYOB_DESKTOP = "Myob Desktop";
        public static string EXPORT_QBO_TRANSACTION_BILL = "Bill";
        public static string EXPORT_QBO_TRANSACTION_EXPENCE = "Expence";
        public static string EXPORT_QBO_TRANSACTION_CHECK = "Check";
        public static string EXPORT_QBO_TRANSACTION_VendorCredit = "VendorCredit";
        public static string EXPORT_Xero_TRANSACTION_BILL = "Bill";
        public static string EXPORT_Xero_TRANSACTION_CREDITNOTE = "CreditNote";
        public static string EXPORT_Myob_TRANSACTION_BILL = "Bill";
        public static string EXPORT_Myob_TRANSACTION_CREDITNOTE = "CreditNote";
        public static string EXPORT_MyobDesktop_TRANSACTION_BILL = "Bill";
        public static string EXPORT_MyobDesktop_TRANSACTION_CREDITNOTE = "CreditNote";
        public static string EXPORT_QBD_TRANSACTION_BILL = "BillsBill";
        public static string EXPORT_QBD_TRANSACTION_BILL_CREDIT = "BillsCredit";
        public static string EXPORT_QBD_TRANSACTION_CHECKS = "Checks";
        public static string EXPORT_QBD_TRANSACTION_CREDIT_CHARGES = "CreditCardCharges";
        public static string IMPORT_QUICKBOOKS_ONLINE = "QuickBooks Online";
        public static string IMPORT_QUICKBOOKS_DESKTOP = "QuickBooks Desktop";
        public static string IMPORT_XERO = "Xero";
        public static string IMPORT_MYOB = "Myob";
        public static string IMPORT_MYOB_DESKTOP = "Myob Desktop";
        public static string IMPORT_VENDOR = "Vendor";
        public static string IMPORT_CATEGORY = "Categtory";
        public static string IMPORT_SUB_CATEGORY = "Sub-Category";
        public static string IMPORT_PAYACCOUNT = "PayAccount";
        public static string IMPORT_PAYMETHOD = "PayMethod";
        public static string VENDOR_UNKNOWN = "Unknown";

        public static string EDIT_DOCUMENT_TYPE = "DocumentType";
        public static string EDIT_DATE = "Date";
        public static string EDIT_VENDOR = "Vendor";
        public static string EDIT_INVOICE_NUMBER = "InvoiceNumber";
        public static string EDIT_TERMS = "Terms";
        public static string EDIT_DUE_DATE = "DueDate";
        public static string EDIT_CURRENCY = "Currency";
        public static string EDIT_TOTAL = "Total";
        public static string EDIT_TAX = "Tax";
        public static string EDIT_TAX_GST = "GST";
        public static string EDIT_TAX_HST = "HST";
        public static string EDIT_TAX_PST = "PST";
        public static string EDIT_TAX_QST = "QST";
        public static string EDIT_TAX_OTHER = "Other";
        public static string EDIT_TIP = "Tip";
        public static string EDIT_TYPE = "Type";
        public static string EDIT_TAXCATEGORY = "TaxCategory";
        public static string EDIT_CLASSIFICATION = "Classification";
        public static string EDIT_SUBCLASSIFICATION = "Sub-Classification";
        public static string EDIT_PAYDATE = "PayDate";
        public static string EDIT_PAYMETHOD = "PayMethod";
        public static string EDIT_PAYACCOUNT = "PayAccount";
        public static string EDIT_CARDTYPE = "CardType";
        public static string EDIT_CARDNUMBER = "CardNumber";
        public static string EDIT_COMMENT = "Comment";

        /// <summary>
        /// Appended to EDIT_DOCUMENT_TYPE by SendEditParamString, giving "DocumentType - ItoR" or
        /// "DocumentType - RtoI".
        /// </summary>
        public static string EDIT_DOCUMENT_TYPE_TRANSACTION_INVOICE_TO_RECEIPT = " - ItoR";
        public static string EDIT_DOCUMENT_TYPE_TRANSACTION_RECEIPT_TO_INVOICE = " - RtoI";

        public static string OCR_LANGUAGE_UNKNOWN = "Unknown";
        public static string OCR_LANGUAGE_EN_US = "EN-US";
        public static string OCR_LANGUAGE_EN_CA = "EN-CA";
        public static string OCR_LANGUAGE_FR_CA = "FR-CA";
        public static string OCR_LANGUAGE_EN_AU = "EN-AU";
    }
}
