/*
 * Records licence steps and chosen destinations as Google Analytics 4 events. Each info object
 * turns its properties into a parameter dictionary. Send checks consent, wraps the parameters with
 * this installation's client id into one Measurement Protocol body, and appends it as JSON to a
 * queue kept in the user settings. It then flushes the queue on a worker thread or on the
 * caller's, posting the oldest entry first and keeping unsent entries in order for a later flush.
 * queueLock serializes every read and write of the queue made through this instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace ScanManager
{
    /// <summary>
    /// Usage events (licence steps, chosen destinations) for Google Analytics 4. Each event is
    /// queued in the user settings (GA4_SendData) and the queue is sent to the Measurement
    /// Protocol endpoint; what cannot be sent stays queued. Nothing is queued or sent unless the
    /// user agreed to the usage survey, and a refusal empties the queue.
    /// </summary>
    public class GoogleAnalytics4Manager
    {
        /// <summary>
        /// The api secret and measurement id below are appended to this URL as escaped query
        /// parameters on every post.
        /// </summary>
        private const string Analytics_URL = "https://www.google-analytics.com/mp/collect";
        private const string API_Secret = "YOUR_API_SECRET";
        private const string Measurement_ID = "YOUR_MEASUREMENT_ID";
        private const string CustomEvent_ScanSmart = "ScanSmart";

        /// <summary>Consent of the usage survey (1 = agreed): the user's answer (current user), else the installer's (machine).</summary>
        private const string ConsentRegPath = @"SOFTWARE\MIVOLIX\CXGA";
        /// <summary>
        /// Read as an int (DWORD); 0 means refused, and any other int means agreed.
        /// </summary>
        private const string ConsentRegValue = "Accepted";

        /// <summary>This installation's analytics id, created on first use.</summary>
        private const string ClientIdRegPath = @"Software\MIVOLIX\MivolixScanManager";
        private const string ClientIdRegValue = "GAClientId";

        private static GoogleAnalytics4Manager _instance;
        private readonly object queueLock = new object();

        public static GoogleAnalytics4Manager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new GoogleAnalytics4Manager();
            }
            return _instance;
        }

        /// <summary>
        /// With isAsync the call returns once the event is queued, before any network traffic.
        /// </summary>
        public void SendLicense(AnalyticsLicenseInfo info, bool isAsync = true)
        {
            Send(info.sendParams(), isAsync);
        }

        public void SendDestination(AnalyticsDestinationInfo info, bool isAsync = true)
        {
            Send(info.sendParams(), isAsync);
        }

        private void Send(Dictionary<string, object> eventParams, bool isAsync)
        {
            // Consent is checked on every event; without it the event is dropped and anything
            // already queued is discarded too.
            if (!GetPermissionGA())
            {
                ClearData();
                return;
            }
            // Example body:
            // {"client_id":"<id>","events":[{"name":"ScanSmart","params":{"model":...,"trial_dates":"3"}}]};
            // each queue entry is one whole request carrying one event.
            var payload = new Dictionary<string, object>
            {
                { "client_id", GetClientID() },
                { "events", new[] { new Dictionary<string, object> { { "name", CustomEvent_ScanSmart }, { "params", eventParams } } } },
            };
            // Read, add and save happen under one lock so a flush running on another thread cannot
            // overwrite the added entry; a null setting (new or cleared) starts a fresh
            // collection.
            lock (queueLock)
            {
                var queue = Properties.Settings.Default.GA4_SendData ?? new StringCollection();
                queue.Add(JsonConvert.SerializeObject(payload));
                Properties.Settings.Default.GA4_SendData = queue;
                Properties.Settings.Default.Save();
            }
            if (isAsync)
            {
                // Fire and forget: a failure is not reported, it only leaves entries queued for
                // the next Send.
                Task.Run(() => SendUnsentData());
            }
            else
            {
                SendUnsentData();
            }
        }

        /// <summary>
        /// Sends the queued events in order and keeps those from the first failure on.
        /// </summary>
        private void SendUnsentData()
        {
            lock (queueLock)
            {
                var queue = Properties.Settings.Default.GA4_SendData;
                // Stops at the first failed post. Example: queue [a, b, c], a posts and b fails,
                // so [b, c] is saved and c waits for b. The posts run while the lock is held, so a
                // concurrent Send waits for them.
                while (queue != null && queue.Count > 0 && SendDataToAnalytics(queue[0]))
                {
                    queue.RemoveAt(0);
                }
                Properties.Settings.Default.GA4_SendData = queue;
                Properties.Settings.Default.Save();
            }
        }

        private bool SendDataToAnalytics(string data)
        {
            try
            {
                var url = Analytics_URL + "?api_secret=" + Uri.EscapeDataString(API_Secret) + "&measurement_id=" + Uri.EscapeDataString(Measurement_ID);
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json";
                var body = Encoding.UTF8.GetBytes(data);
                // Length in UTF-8 bytes, which differs from the string length for non-ASCII text.
                request.ContentLength = body.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    // Only 200 and 204 count as delivered; GetResponse throws for error statuses,
                    // and the catch turns that into false.
                    return response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent;
                }
            }
            catch
            {
                return false;
            }
        }

        public void ClearData()
        {
            lock (queueLock)
            {
                // Set to null rather than an empty collection; the next Send creates a new one.
                Properties.Settings.Default.GA4_SendData = null;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// The user's own answer to the usage survey (the survey dialog of the settings) comes
        /// before the installer's.
        /// </summary>
        public bool GetPermissionGA()
        {
            try
            {
                using (var userKey = Registry.CurrentUser.OpenSubKey(ConsentRegPath))
                {
                    // A current-user value of type int decides alone, whatever the machine value;
                    // a missing key, a missing value or a non-int value falls through to the
                    // machine setting.
                    if (userKey?.GetValue(ConsentRegValue) is int answer)
                    {
                        return answer != 0;
                    }
                }
                // Read through the 32-bit registry view, which on 64-bit Windows is the redirected
                // WOW6432Node branch.
                using (var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var key = localKey.OpenSubKey(ConsentRegPath))
                {
                    return key?.GetValue(ConsentRegValue) is int accepted && accepted != 0;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Keeps the user's answer to the usage survey; a refusal empties the queue.</summary>
        public void SetPermissionGA(bool accepted)
        {
            // Written per user, where GetPermissionGA looks first, so this answer overrides the
            // machine one.
            using (var key = Registry.CurrentUser.CreateSubKey(ConsentRegPath))
            {
                key.SetValue(ConsentRegValue, accepted ? 1 : 0, RegistryValueKind.DWord);
            }
            // A refusal also drops events queued under an earlier consent.
            if (!accepted)
            {
                ClearData();
            }
        }

        private static string GetClientID()
        {
            // CreateSubKey opens the key or creates it; a missing or empty id is replaced by a new
            // GUID and stored, so later events of this Windows user share the id.
            using (var key = Registry.CurrentUser.CreateSubKey(ClientIdRegPath))
            {
                var id = key.GetValue(ClientIdRegValue) as string;
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString();
                    key.SetValue(ClientIdRegValue, id);
                }
                return id;
            }
        }
    }

    /// <summary>A licence step: trial start, activation, purchase, or a trial notice shown.</summary>
    public class AnalyticsLicenseInfo
    {
        public string Model { get; set; }
        public string ActionType { get; set; }
        /// <summary>Days spent in the trial before activating; 0 when not known.</summary>
        public int TrialDates { get; set; }

        public Dictionary<string, object> sendParams()
        {
            var values = new Dictionary<string, object>();
            AddIfNotNull(values, "model", Model);
            AddIfNotNull(values, "license_action", ActionType);
            // Always sent, as text: a TrialDates of 12 gives "12", and the unknown 0 gives "0".
            values.Add("trial_dates", TrialDates.ToString());
            return values;
        }

        /// <summary>
        /// Null values are left out instead of being sent as null; Dictionary.Add throws on a
        /// repeated key, so each key may be added only once.
        /// </summary>
        internal static void AddIfNotNull(Dictionary<string, object> values, string key, object value)
        {
            if (value != null)
            {
                values.Add(key, value);
            }
        }
    }

    /// <summary>A destination the scanned pages were sent to.</summary>
    public class AnalyticsDestinationInfo
    {
        public string Model { get; set; }
        public string Connection { get; set; }
        public string DestinationType { get; set; }
        public string FileType { get; set; }
        public string SettingType { get; set; }
        public int DestinationCount { get; set; }

        public Dictionary<string, object> sendParams()
        {
            var values = new Dictionary<string, object>();
            AnalyticsLicenseInfo.AddIfNotNull(values, "model", Model);
            AnalyticsLicenseInfo.AddIfNotNull(values, "connection", Connection);
            AnalyticsLicenseInfo.AddIfNotNull(values, "destination_type", DestinationType);
            AnalyticsLicenseInfo.AddIfNotNull(values, "file_type", FileType);
            AnalyticsLicenseInfo.AddIfNotNull(values, "setting_type", SettingType);
            values.Add("destination_count", DestinationCount.ToString());
            return values;
        }
    }

    public static class GALabel
    {
        public const string SCANNER_UNKNOWN = "Unknown";
        public const string CONNECTION_USB = "USB";
        public const string CONNECTION_WIFI = "Wi-Fi";
        public const string CONNECTION_WIFI_IPADDR = "Wi-Fi (IP address)";
        public const string CONNECTION_UNKNOWN = "Unknown";
        public const string DESTINATION_RECEIPTMANAGER = "ReceiptManager";
        public const string LICENSE_TRIAL = "Trial";
        public const string LICENSE_ACTIVATE = "Activate";
        public const string LICENSE_PURCHASE = "Purchase";
        public const string LICENSE_SHOW_TRIAL = "ShowTrial";
        public const string LICENSE_SHOW_STARTTRIAL = "ShowStartTrial";
    }
}
