/*
 * Counts drop and clip actions per type and keeps the totals as integer values under a
 * current-user registry key, together with the application version that last registered them. An
 * in-memory counter per CountType holds the pending amount. Add sets it, Regist writes the file
 * version and adds each in-memory count to its registry value, and ResetAll zeroes both memory and
 * registry. GetCount and GetAppVersionFromReg read the registry, so they see counts written by any
 * instance, and registry errors are swallowed throughout.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32;
using System.Collections.Generic;

namespace EPPlus.Util
{
    public class GoogleAnalyticsForTool
    {
        public enum CountType
        {
            DropPhoto,
            DropDocument,
            ClipBlock,
            ClipWindow,
            ClipFull
        };

        private enum UpdateCountFlag
        {
            ucfIncrease,
            ucfUpdate
        }

        private static readonly string GA_REG_KEY = @"Software\MIVOLIX\Mivolix Photo+ Tool";
        private static readonly string GA_REGENTRY_APPVER = "App_Version";
        private static readonly string GA_REGENTRY_DROP_PHOTO = "Drop_Photo";
        private static readonly string GA_REGENTRY_DROP_DOC = "Drop_Document";
        private static readonly string GA_REGENTRY_CLIP_BLOCK = "Clip_Block";
        private static readonly string GA_REGENTRY_CLIP_WINDOW = "Clip_Window";
        private static readonly string GA_REGENTRY_CLIP_FULL = "Clip_Full";
        private static GoogleAnalyticsForTool _instance = null;

        /// <summary>
        /// Counter uses for GoogleAnalytics
        /// </summary>
        private class GACounter
        {
            public GACounter(CountType type, int count, string regEntry)
            {
                Type = type;
                Count = count;
                RegEntry = regEntry;
            }
            public CountType Type { get; private set; }
            public int Count { get; set; }
            public string RegEntry { get; private set; }
        }

        private List<GACounter> listGACounter;
        
        /// <summary>
        /// Returns one shared instance, created on the first call. The constructor is public, so
        /// other instances can still be made, and they share only the registry data.
        /// </summary>
        public static GoogleAnalyticsForTool GetInstance()
        {
            if (_instance == null)
            {
                _instance = new GoogleAnalyticsForTool();
            }
            return _instance;
        }

        /// <summary>
        /// The getter reads the registry on every access and the private setter writes it, so this
        /// property holds no value of its own.
        /// </summary>
        public string AppVersion
        {
            get
            {
                return GetAppVersionFromReg();
            }
            private set
            {
                SetAppVersionToReg(value);
            }
        }

        public GoogleAnalyticsForTool()
        {
            listGACounter = new List<GACounter>();
            listGACounter.Add(new GACounter(CountType.DropPhoto, 0, GA_REGENTRY_DROP_PHOTO));
            listGACounter.Add(new GACounter(CountType.DropDocument, 0, GA_REGENTRY_DROP_DOC));
            listGACounter.Add(new GACounter(CountType.ClipBlock, 0, GA_REGENTRY_CLIP_BLOCK));
            listGACounter.Add(new GACounter(CountType.ClipWindow, 0, GA_REGENTRY_CLIP_WINDOW));
            listGACounter.Add(new GACounter(CountType.ClipFull, 0, GA_REGENTRY_CLIP_FULL)); 
        }

        /// <summary>
        /// Accumulate count for the parameter
        /// </summary>
        /// <param name="type">count type</param>
        public void Add(CountType type)
        {
            // Every counter is zeroed and only the matching one is then set to 1, so after a call
            // exactly one pending count is 1. Followed by Regist, this raises that type's registry
            // total by one. Example: with a stored Drop_Photo of 4, Add(DropPhoto) then Regist
            // gives 5.
            foreach (GACounter counter in listGACounter)
            {
                counter.Count = 0; // Reset to zero for each timing of Transmit 

                if (counter.Type == type)
                {
                    counter.Count++;
                }
            }
        }

        /// <summary>
        /// Get the count of parameter
        /// </summary>
        /// <param name="type">Count type</param>
        public int GetCount(CountType type)
        {
            // Reads the stored total rather than the in-memory count. A missing key, a missing or
            // non-integer value, or a registry error all give 0.
            int? count = 0;
            GACounter counter = listGACounter.Find(o => o.Type == type);
            if (counter == null)
            {
                return 0;
            }  

            // Read reg value of count
            try
            {
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey(GA_REG_KEY);

                if (regKey != null)
                {
                    count = regKey.GetValue(counter.RegEntry) as int?; 
                }
            }
            catch (Exception)
            {
                // If Error occurs, count is set 0
            }

            if (!count.HasValue)
            {
                return 0;
            }
            return count.Value;
        }

        public void Regist()
        {
            // Stores the full file version, which GoogleAnalytics.Send compares against its own
            // version before it sends tool counts.
            FileVersionInfo assemblyInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            AppVersion = assemblyInfo.FileVersion;
            foreach (GACounter counter in listGACounter)
            {
                UpdateCounter(counter, UpdateCountFlag.ucfIncrease);
            }
        }

        /// <summary>
        /// set zero to all count without Regist
        /// </summary>
        public void ResetAll()
        {
            // Overwrites every registry total with 0, whereas Regist adds to the stored totals.
            foreach (GACounter counter in listGACounter)
            {
                counter.Count = 0;
                UpdateCounter(counter, UpdateCountFlag.ucfUpdate);
            }
        }

        /// <summary>
        /// Get App version from registry
        /// </summary>
        /// <returns>Version Number</returns>
        public string GetAppVersionFromReg()
        {
            // Gives an empty string when the key is missing or reading fails, but null when the
            // key exists and the value is missing or not a string.
            string str = "";
            try
            {
                RegistryKey regKey = Registry.CurrentUser.OpenSubKey(GA_REG_KEY);

                if (regKey != null)
                {
                    str = regKey.GetValue(GA_REGENTRY_APPVER) as string;
                }
            }
            catch (Exception)
            {
            }
            return str;
        }

        /// <summary>
        /// Store AppVersion Info into registry
        /// </summary>
        /// <param name="appVersion">AppVersion match Application version</param>
        public void SetAppVersionToReg(string appVersion)
        {
            try
            {
                // CreateSubKey opens the key with write access, creating it first if it is absent.
                RegistryKey regKey = Registry.CurrentUser.CreateSubKey(GA_REG_KEY);
                if (regKey != null)
                {
                    regKey.SetValue(GA_REGENTRY_APPVER, appVersion);
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Update count of Registry 
        /// </summary>
        /// <param name="counter">Counter to write</param>
        /// <param name="flag">ucfIncrease: add the count to the registry value, ucfUpdate: overwrite the registry value with the count</param>
        /// <returns>false if writing to the registry failed</returns>
        private bool UpdateCounter(GACounter counter, UpdateCountFlag flag)
        {
            try
            {
                RegistryKey regKey = Registry.CurrentUser.CreateSubKey(GA_REG_KEY);
                if (regKey == null)
                {
                    // CreateSubKey is failed
                    throw new Exception();
                }

                int? value = null;
                switch (flag)
                {
                    case UpdateCountFlag.ucfIncrease:
                        // Increase reads the current total, treats a missing or non-integer value
                        // as 0 and adds the in-memory count, so a stored 4 plus a count of 1
                        // writes 5. Update writes the count as it is.
                        value = regKey.GetValue(counter.RegEntry) as int?;
                        if (!value.HasValue)
                        {
                            value = 0;
                        }
                        value += counter.Count;
                        break;
                    case UpdateCountFlag.ucfUpdate:
                        value = counter.Count;
                        break;
                    default:
                        throw new Exception();
                }
                // A boxed int is written, so the value is stored as a 32-bit integer that the
                // later "as int?" reads accept.
                regKey.SetValue(counter.RegEntry, value);
            }
            catch (Exception)
            {
                // If Error occurs, Return false;
                return false;
            }

            return true;

        }

    }
}
