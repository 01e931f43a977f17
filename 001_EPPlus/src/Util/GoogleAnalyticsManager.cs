/*
 * Owns the single GoogleAnalytics reporter and ties it to the survey setting in AppConfig. At
 * construction and on each change of that setting, it either creates the reporter and sends
 * pending data, or clears stored counts and drops the reporter. Send records a print job and sends
 * at once, and does nothing while the reporter is absent.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Globalization;
using System.Management;

namespace EPPlus.Util
{
    class GoogleAnalyticsManager
    {
        private static GoogleAnalyticsManager _instance;

        private GoogleAnalytics _googleAnalytics;

        public static GoogleAnalyticsManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new GoogleAnalyticsManager();
            }
            return _instance;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so _appConfig is already set when
        /// Intialize reads it.
        /// </summary>
        private AppConfig _appConfig = AppConfig.GetInstance();

        public GoogleAnalyticsManager()
        {
            Intialize();
            _appConfig.UseSurveyChanged += AppConfig_UseServeyChanged;
        }

        private void AppConfig_UseServeyChanged(object sender, EventArgs e)
        {
            Intialize();
        }

        private void Intialize()
        {
            // The reporter is built once with the current region, culture name, OS caption,
            // assembly name and file version, and is reused while the setting stays valid.
            if (_googleAnalytics == null)
            {
                string country = new RegionInfo(CultureInfo.CurrentCulture.LCID).TwoLetterISORegionName;
                string language = CultureInfo.CurrentCulture.Name;
                string osVersion = GetOSVersionString();
                string applicationName = Assembly.GetExecutingAssembly().GetName().Name;
                string applicationVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                _googleAnalytics = new GoogleAnalytics(country, language, osVersion, applicationName, applicationVersion);
            }

            if (_appConfig.IsUseSurveyValid)
            {
                _googleAnalytics.Send();
                return;
            }

            // With the setting off, stored printer and template totals are erased and the reporter
            // is dropped, so Send does nothing until the setting becomes valid again.
            _googleAnalytics.Clear();
            _googleAnalytics = null;
        }

        /// <summary>
        /// GAアドオン分も含めて送信
        /// </summary>
        public void Send(string templateName, string printerId, int pages)
        {
            // 「Mivolix Photo Print TWAIN Printer」等の名称など
            if (_googleAnalytics != null)
            {
                // Googleアナリティクスに送る「Mivolix」を除いたアプリケーションのプリンタ名
                if (!string.IsNullOrEmpty(printerId))
                {
                    // Strips a leading "MIVOLIX " case-insensitively, so "Mivolix XP-1" is counted
                    // as "XP-1".
                    printerId = System.Text.RegularExpressions.Regex.Replace(printerId, "^MIVOLIX ", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }

                _googleAnalytics.Add(templateName, printerId, pages);
                _googleAnalytics.Send();    // アプリケーション起動時や施策ダイアログOKボタンの押下などでSendを呼び出すとログがポーリングするようになる。
            }
        }

        private string GetOSVersionString()
        {
            // Takes the Caption of the first Win32_OperatingSystem instance from WMI. When there
            // is none, the result stays "", and PrepareParamsString then leaves out the user
            // agent.
            string name = "";
            using (ManagementClass osInfo = new ManagementClass("Win32_OperatingSystem"))
            {
                using (ManagementObjectCollection options = osInfo.GetInstances())
                {
                    foreach (ManagementObject option in options)
                    {
                        name = option["Caption"].ToString();
                        break;
                    }
                }   
            }
            return name;
        }
    }
}
