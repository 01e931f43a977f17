/*
 * Keeps per-printer and per-template sheet counts in application settings and reports them as
 * Google Analytics measurement-protocol events. Counts are stored as key-sorted "key=value" pairs
 * joined by commas, read into dictionaries by GetAnalyticsDictionary and written by
 * SaveAnalyticsData, while drop and clip counts come from GoogleAnalyticsForTool. Send spends a
 * request quota that is refilled to 50 once 300 seconds have passed since the stored send time. It
 * moves up to that many pending entries into a request list, writes the rest back, and hands the
 * list to RequestSend, which issues the GETs one by one on background workers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.ComponentModel;
using System.Linq;
using Microsoft.Win32;

namespace EPPlus.Util
{
    public class GoogleAnalytics
    {
        /// <summary>
        /// The client ID is loaded, or generated and saved, here, so constructing an instance can
        /// write the settings file.
        /// </summary>
        public GoogleAnalytics(string country, string language, string osVersion, string applicationName, string applicationVersion)
        {
            UserID = LoadGUID();
            Country = country;
            Language = language;
            OsVersion = osVersion;
            ApplicationName = applicationName;
            ApplicationVersion = applicationVersion;
        }

        static string Url = "http://www.google-analytics.com/collect?";
        static int Version = 1;
        static string TrackingID = "UA-XXXXXXXX-X";
        static string Category = "Print";
        static string ActionPrinter = "Printer";
        static string ActionTemplate = "Template";
        static string ActionDrop = "Drop";
        static string ActionClip = "Clip";
        static string LabelDrop_Photo = "Photo";
        static string LabelDrop_Document = "Document";
        static string LabelClip_Block = "Block";
        static string LabelClip_Window = "Window";
        static string LabelClip_Full = "Full";
        static int RequestMax = 50;
        static string DataSeparator = ",";
        static string ValueSeparator = "=";
        /// <summary>
        /// GA_SendDate is stored as seconds elapsed since this reference date in UTC.
        /// </summary>
        static DateTime CommonDate = new DateTime(2001, 1, 1);

        private string UserID { get; set; }
        private string Country { get; set; }
        private string Language { get; set; }
        private string OsVersion { get; set; }
        private string ApplicationName { get; set; }
        private string ApplicationVersion { get; set; }

        /// <summary>
        /// An empty settings value gets a new GUID that is saved at once, so later runs reuse the
        /// same client ID.
        /// </summary>
        private string LoadGUID()
        {
            string result = Properties.Settings.Default.GA_AnalyticsUserID;
            if (result.Length == 0)
            {
                result = Guid.NewGuid().ToString();
                Properties.Settings.Default.GA_AnalyticsUserID = result;
                PropertiesSave();
            }
            return result;
        }

        /// <summary>
        /// ネット接続状態確認
        /// </summary>
        private bool IsConnect()
        {
            // Reachability is checked with a HEAD request to the analytics host. Any exception,
            // including an error status, counts as offline, and the response is closed in finally
            // when one was received.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return false;
            }

            HttpWebResponse httpWebRes = null;
            try
            {
                HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create("http://www.google-analytics.com");
                webReq.Method = "HEAD";
                httpWebRes = (HttpWebResponse)webReq.GetResponse();
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (httpWebRes != null)
                {
                    httpWebRes.Close();
                }
            }
        }

        /// <summary>
        /// パラメータを作成する
        /// </summary>
        private string PrepareParamsString()
        {
            string result;
            // Builds the fields shared by every hit: protocol version, tracking ID, client ID,
            // region, language, app name and version, an optional user agent taken from the OS
            // caption, and hit type event. Values are joined without escaping, and the whole URL
            // is escaped later in RequestSend.
            result = "v=" + Version.ToString();
            result = result + "&tid=" + TrackingID;
            result = result + "&cid=" + UserID;
            result = result + "&geoid=" + Country;
            result = result + "&ul=" + Language;
            result = result + "&an=" + ApplicationName;
            result = result + "&av=" + ApplicationVersion;
            if (OsVersion != null && OsVersion.Length > 0)
            {
                result = result + "&ua=" + OsVersion;
            }
            result += "&t=event";
            return result;
        }

        /// <summary>
        /// 送信用のパラメーターを作成する
        /// </summary>
        private string MakeSendParamsString(string action, string label, int value)
        {
            // Example: action Printer, label XP-1 and value 5 append
            // "&ec=Print&ea=Printer&el=XP-1&ev=5" to the shared fields.
            return PrepareParamsString()
                + "&ec=" + Category
                + "&ea=" + action
                + "&el=" + label
                + "&ev=" + value.ToString();
        }

        /// <summary>
        /// Adds numberOfSheets to both the printer's and the template's running totals and saves
        /// each right away. Example: with GA_Printer "XP-1=3", Add("T", "XP-1", 2) leaves "XP-1=5"
        /// and adds "T=2" to the template totals.
        /// </summary>
        public void Add(string templateName, string printerID, int numberOfSheets)
        {
            Dictionary<string, int> dic;
            int count = 0;
            dic = GetAnalyticsDictionary(ActionPrinter);
            if (dic.ContainsKey(printerID))
            {
                count = dic[printerID];
            }
            dic[printerID] = count + numberOfSheets;
            SaveAnalyticsData(ActionPrinter, dic);

            dic = GetAnalyticsDictionary(ActionTemplate);
            count = 0;
            if (dic.ContainsKey(templateName))
            {
                count = dic[templateName];
            }
            dic[templateName] = count + numberOfSheets;
            SaveAnalyticsData(ActionTemplate, dic);
        }

        /// <summary>
        /// アナリティクスレポートを辞書型にして返す
        /// </summary>
        private Dictionary<string, int> GetAnalyticsDictionary(string type)
        {
            Dictionary<string, int> dic = new Dictionary<string, int>();
            // Printer and template data are read from the settings entry named "GA_" plus the
            // type. Each comma-separated item is split at '=' and its count is parsed with the
            // invariant culture. Drop and clip data come from the tool's registry counters,
            // leaving out zero counts, and any other type gives an empty dictionary.
            if (type == ActionTemplate || type == ActionPrinter)
            {
                string value = (string)Properties.Settings.Default["GA_" + type];
                if (value.Length > 0)
                {
                    foreach (string rex in value.Split(DataSeparator[0]))
                    {
                        string[] tmp = rex.Split(ValueSeparator[0]);
                        dic.Add(tmp[0], int.Parse(tmp[1], CultureInfo.InvariantCulture));
                    }
                }
            }
            else if (type == ActionDrop)
            {
                GoogleAnalyticsForTool instance = GoogleAnalyticsForTool.GetInstance();
                if (instance != null)
                {
                    int count = instance.GetCount(GoogleAnalyticsForTool.CountType.DropPhoto);
                    if (count > 0) dic.Add(LabelDrop_Photo, count);
                    count = instance.GetCount(GoogleAnalyticsForTool.CountType.DropDocument);
                    if (count > 0) dic.Add(LabelDrop_Document, count);
                }
            }
            else if (type == ActionClip)
            {
                GoogleAnalyticsForTool instance = GoogleAnalyticsForTool.GetInstance();
                if (instance != null)
                {
                    int count = instance.GetCount(GoogleAnalyticsForTool.CountType.ClipBlock);
                    if (count > 0) dic.Add(LabelClip_Block, count);
                    count = instance.GetCount(GoogleAnalyticsForTool.CountType.ClipWindow);
                    if (count > 0) dic.Add(LabelClip_Window, count);
                    count = instance.GetCount(GoogleAnalyticsForTool.CountType.ClipFull);
                    if (count > 0) dic.Add(LabelClip_Full, count);
                }
            }
            return dic;
        }

        /// <summary>
        /// アナリティクスレポートを作成して保存する
        /// </summary>
        private void SaveAnalyticsData(string type, Dictionary<string, int> dic)
        {
            string value = "";
            // Copying into a SortedDictionary writes the pairs ordered by key, and an empty
            // dictionary writes an empty string. Only printer and template types are stored, but
            // settings are saved for every type.
            SortedDictionary<string, int> sorted = new SortedDictionary<string, int>(dic);
            if (sorted.Count > 0)
            {
                foreach (string key in sorted.Keys.ToList())
                {
                    if (value.Length > 0)
                    {
                        value += DataSeparator;
                    }
                    value += key + ValueSeparator + sorted[key];
                }
            }
            if (type == ActionPrinter)
            {
                Properties.Settings.Default.GA_Printer = value;
            }
            else if (type == ActionTemplate)
            {
                Properties.Settings.Default.GA_Template = value;
            }
            PropertiesSave();
        }

        public void Send()
        {
            if (!IsConnect()) return;

            int requestMax = Properties.Settings.Default.GA_RequestMax;
            double sendDate = Properties.Settings.Default.GA_SendDate;
            if (sendDate != 0)
            {
                // Seconds since the reference date minus the stored send time equals the seconds
                // elapsed since that send. Example: a stamp 400 seconds old gives span 400, which
                // restarts the window with a full quota of 50 and clears sendDate so a new stamp
                // is written below. A stamp 100 seconds old keeps the remaining quota.
                double span = DateTime.UtcNow.AddSeconds(0 - sendDate).Subtract(CommonDate).TotalSeconds;
                if (span >= 300)
                {
                    sendDate = 0;
                    requestMax = RequestMax;
                }
            }
            // A spent quota inside the current window stops here, leaving all counts stored for a
            // later call.
            if (requestMax == 0)
            {
                return;
            }

            ArrayList requestList = new ArrayList();
            requestList = RequestSendDataList(ActionPrinter, requestList, requestMax);
            requestList = RequestSendDataList(ActionTemplate, requestList, requestMax);

            // Check the Start from Tool or main Application.
            if (GoogleAnalyticsForTool.GetInstance().GetAppVersionFromReg() == this.ApplicationVersion)
            {
                // Tool counts are queued only when the version the tool wrote to the registry
                // equals this application's file version.
                requestList = RequestSendDataList(ActionDrop, requestList, requestMax);
                requestList = RequestSendDataList(ActionClip, requestList, requestMax);
            }

            // The quota drops by the number of queued requests. Each RequestSendDataList call
            // stops at requestMax, so the result cannot go below zero.
            requestMax -= requestList.Count;
            Properties.Settings.Default.GA_RequestMax = requestMax;
            RequestSend(requestList);
            // The window start is stamped only when a new window opens, so the 300-second interval
            // counts from the first send in the window, not from the latest.
            if (sendDate == 0)
            {
                Properties.Settings.Default.GA_SendDate = DateTime.UtcNow.Subtract(CommonDate).TotalSeconds;
            }
            PropertiesSave();

            //After all Transmit request, reset count all
            GoogleAnalyticsForTool.GetInstance().ResetAll();
        }

        private void RequestSend(ArrayList list)
        {
            using (BackgroundWorker worker = new BackgroundWorker())
            {
                worker.WorkerReportsProgress = false;
                worker.WorkerSupportsCancellation = false;
                worker.DoWork += (s, evt) =>
                {
                    // Each worker sends the first queued parameter string with a random z value
                    // appended, disposes the response, removes the entry and calls RequestSend
                    // again for the rest. Requests therefore go out one at a time in list order,
                    // and an empty list ends the chain.
                    if (list.Count == 0)
                    {
                        return;
                    }
                    string param = (string)list[0];
                    Random r = new Random(Environment.TickCount);
                    HttpWebRequest httpWebReq = (HttpWebRequest)System.Net.WebRequest.Create(Uri.EscapeUriString(Url + param + "&z=" + (r.Next())));
                    httpWebReq.Method = "GET";
                    // HTTP送信
                    ((HttpWebResponse)httpWebReq.GetResponse()).Dispose();
                    // リクエスト中止
                    httpWebReq.Abort();
                    list.RemoveAt(0);
                    RequestSend(list);
                };
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Takes entries in the dictionary's key order until the shared list reaches max, then
        /// saves the untaken entries back. Example: max 3 with two printer entries and four
        /// template entries queues both printers and one template, and three templates stay stored.
        /// </summary>
        private ArrayList RequestSendDataList(string Action, ArrayList list, int max)
        {
            Dictionary<string, int> dic = GetAnalyticsDictionary(Action);
            while (list.Count < max && dic.Count > 0)
            {
                string label = new List<string>(dic.Keys)[0];
                int value = dic[label];
                list.Add(MakeSendParamsString(Action, label, value));
                dic.Remove(label);
            }
            SaveAnalyticsData(Action, dic);
            return list;
        }

        /// <summary>
        /// Empties only the printer and template totals; the tool's drop and clip counters in the
        /// registry are left as they are.
        /// </summary>
        public void Clear()
        {
            Properties.Settings.Default.GA_Printer = "";
            Properties.Settings.Default.GA_Template = "";
            PropertiesSave();
        }

        private void PropertiesSave()
        {
            Properties.Settings.Default.Save();
        }

        public static bool ExistsCXGARegistryKey()
        {
            // True only if the machine-wide subkey can be opened; its values are not read.
            RegistryKey subKey = Registry.LocalMachine.OpenSubKey(@"Software\MIVOLIX\CXGA");

            return subKey != null;
        }

        public static int? GetCXGARegistryValue()
        {
            // Null when the key is missing, when the value is missing, or when the value is not
            // stored as a 32-bit integer.
            int? acceptedValue = Registry.LocalMachine.OpenSubKey(@"Software\MIVOLIX\CXGA")?.GetValue("Accepted") as int?;

            return acceptedValue;
        }
    }
}
