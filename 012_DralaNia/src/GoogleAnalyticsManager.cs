using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using Microsoft.Win32;
using ReceiptDB.Model;
using DocumentCaptureCore;

namespace DralaNia
{
    /// <summary>
    /// Single entry point for usage hits. Every send is gated on the user's consent, read from the
    /// registry once and then cached in AppGlobalSettings.
    /// </summary>
    class GoogleAnalyticsManager
    {
        private static GoogleAnalyticsManager _instance;
        private GoogleAnalytics _googleAnalytics;

        private string RegPath
        {
            get { return @"SOFTWARE\MIVOLIX\CXGA"; }
        }

        private string RegValueKey
        {
            get { return "Accepted"; }
        }

        /// <summary>
        /// Lazily creates one shared instance on first use. Later calls return that same object.
        /// </summary>
        public static GoogleAnalyticsManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new GoogleAnalyticsManager();
            }
            return _instance;
        }

        public GoogleAnalyticsManager()
        {
            Initialize();
        }

        /// <summary>
        /// Set the parameter for each hit and create a instance for class GoogleAnalytics.
        /// </summary>
        private void Initialize()
        {
            // Builds the sender once; the environment values gathered here stay fixed for the life
            // of the instance.
            if (_googleAnalytics == null)
            {
                String country = string.Empty; ;

                // RegionInfo cannot be built from a neutral culture such as "en", so the country
                // stays empty there. For "en-US" it yields "US".
                if (!CultureInfo.CurrentCulture.IsNeutralCulture) {
                    country = (new RegionInfo(CultureInfo.CurrentCulture.LCID)).TwoLetterISORegionName;
                }

                String language = CultureInfo.CurrentCulture.Name;
                String osVersion = GetOSVersionString();
                String applicationName = Assembly.GetExecutingAssembly().GetName().Name;
                // Reads the file version of this assembly's file on disk, not the assembly
                // version.
                String applicationVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

                _googleAnalytics = new GoogleAnalytics(country, language, osVersion, applicationName, applicationVersion);
            }
        }

        /// <summary>
        /// Get the information about finding the execution environment.
        /// </summary>
        /// <returns></returns>
        private String GetOSVersionString()
        {
            // Microsoft Windows NT 6.2.9200.0
            return Environment.OSVersion.ToString();
        }

        /// <summary>
        /// Send information about input to GoogleAnalytics.
        /// </summary>
        public void SendInputData(Dictionary<string, int> dictionary)
        {
            // Consent is checked on every call, but after the first call it comes from the cache
            // rather than the registry.
            if (_googleAnalytics != null && GetPermissionGA())
            {
                _googleAnalytics.SendInputData(dictionary);
            }
        }

        /// <summary>
        /// Send information about export to GoogleAnalytics.
        /// </summary>
        /// <param name="export"></param>
        public void SendExportData(String export, int pages)
        {
            if (_googleAnalytics != null && GetPermissionGA())
            {
                _googleAnalytics.SendExportData(export, pages);
            }
        }

        /// <summary>
        /// Send information about import to GoogleAnalytics.
        /// </summary>
        /// <param name="import"></param>
        public void SendImportData(String import, int dataNum)
        {
            if (_googleAnalytics != null && GetPermissionGA())
            {
                _googleAnalytics.SendImportData(import, dataNum);
            }
        }

        /// <summary>
        /// Send information abount vendor to GoogleAnalytics.
        /// </summary>
        /// <param name="vendor"></param>
        public void SendVendorData(String vendor)
        {
            if (_googleAnalytics != null && GetPermissionGA())
            {
                _googleAnalytics.SendVendorData(vendor);
            }
        }

        /// <summary>
        /// Send information abount EDIT_PANEL from ScanSmart and ReceiptViewer to GoogleAnalytics. 
        /// </summary>
        /// <param name="editInfo"></param>
        /// <param name="orgInfo"></param>
        public void SendEditData(ReceiptInfo editInfo, ReceiptInfo orgInfo)
        {
            if (_googleAnalytics != null && GetPermissionGA())
            {
                _googleAnalytics.SendEditData(editInfo, orgInfo);
            }
        }

        /// <summary>
        /// Send information about the recognition language from OCRSettingForm to GoogleAnalytics.
        /// </summary>
        /// <param name="language"></param>
        public void SendOCRLanguageData(String language)
        {
            if (_googleAnalytics != null && GetPermissionGA()) {
                _googleAnalytics.SendOCRLanguageData(language);
            }
        }

        /// <summary>
        /// Set permission of the GA.
        /// </summary>
        /// <param name="accept">
        /// true  GA
        /// false GA
        /// </param>
        /// <returns>
        /// true アクセス権あり
        /// false アクセス権なし
        /// </returns>
        public bool SetPermissionGA(bool accept)
        {
            // Only updates the cached flag (1 or 0) and never writes the registry. Always returns
            // true.
            DocumentCaptureCore.AppGlobalSettings.Instance.IsAcceptedGA = accept ? 1 : 0;

            return true;
        }

        /// <summary>
        /// Get permission of the GA from the registry.
        /// </summary>
        /// <returns>
        /// true アクセス権あり
        /// false アクセス権なし
        /// </returns>
        public bool GetPermissionGA()
        {
            // -1 means consent has not been read yet. Any other value is the cached answer, where
            // greater than 0 means accepted.
            if (DocumentCaptureCore.AppGlobalSettings.Instance.IsAcceptedGA != -1){  // Get information of permission from cache that is in class AppGlobalSettings
                return DocumentCaptureCore.AppGlobalSettings.Instance.IsAcceptedGA > 0 ? true : false;
            }

            try
            {
                Int32 value = 0;
                // Registry32 reads the 32-bit view of HKLM, so the same key is found whether this
                // process runs as 32-bit or 64-bit.
                using (RegistryKey local = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (RegistryKey regkey = local.OpenSubKey(RegPath))
                    {
                        // A missing key leaves value at 0, which is cached below as "not
                        // accepted".
                        if (regkey != null) {
                            // A missing value makes GetValue return null, and unboxing that
                            // throws. A value that is not a DWORD fails the cast. Both land in the
                            // catches below.
                            value = (Int32)regkey.GetValue(RegValueKey);
                            regkey.Close();
                        }
                    }
                    local.Close();
                }
                // Set Information of permission in class AppGlobalSettings cache.
                DocumentCaptureCore.AppGlobalSettings.Instance.IsAcceptedGA = value;

                return value != 0;
            }
            catch (NullReferenceException) {
                // Caching 0 on failure means the registry is not read again until SetPermissionGA
                // changes the cache.
                DocumentCaptureCore.AppGlobalSettings.Instance.IsAcceptedGA = 0;
            }
            catch (Exception) {
                DocumentCaptureCore.AppGlobalSettings.Instance.IsAcceptedGA = 0;
            }

            return false;
        }
    }
}
