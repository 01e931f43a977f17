/*
 * Reports whether the local accounting service and a required database component are present. An
 * HTTP probe of a fixed localhost endpoint tests whether the service is listening. A scan of the
 * machine's uninstall registry entries finds installed programs by display name. The component
 * check is built on that scan and, when the component is missing, shows the user a dialog with an
 * install link before returning.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.Win32;
using DralaNia.Properties;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

namespace DralaNia.MYOB
{
    public class MyobDesktopUtility
    {
        public async Task<bool> IsExistMyobAsync()
        {
            bool IsExist = false;
            // Every failure, including a refused connection or a non-success status, is swallowed,
            // so the method returns false.
            try
            {
                using (var myClient = new System.Net.Http.HttpClient())
                {
                    string uri = @"http://localhost:8080/accountright/";

                    using (HttpResponseMessage response = await myClient.GetAsync(uri))
                    {
                        // EnsureSuccessStatusCode throws on a non-2xx status, so the next line
                        // runs only for a successful response.
                        response?.EnsureSuccessStatusCode();
                        IsExist = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return IsExist;
        }

        public bool IsInstalledRequiredObject(string appName)
        {
            String displayName;
            string registry_key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registry_key))
            {
                if (key != null)
                {
                    // Each subkey is reopened by its full path under LocalMachine.
                    foreach (String subkey_name in key.GetSubKeyNames())
                    {
                        using (RegistryKey subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registry_key + "\\" + subkey_name))
                        {
                            if (subKey.GetValue("DisplayName") != null)
                            {
                                displayName = subKey.GetValue("DisplayName").ToString();
                                System.Console.WriteLine(displayName);

                                // This is a case-sensitive substring test, so an entry such as
                                // "Microsoft SQL Server Compact 3.5 SP2 ENU" matches "Microsoft
                                // SQL Server Compact 3.5".
                                if (displayName.Contains(appName))
                                {
                                    if (subKey.GetValue("DisplayVersion") == null)
                                    {
                                        // The break leaves the whole loop, so a match without a
                                        // DisplayVersion ends the scan and the method returns
                                        // false without checking the remaining entries.
                                        break;
                                    }
                                    subKey.GetValue("DisplayVersion").ToString();
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        public bool IsInstalledSQLCompact35()
        {
            var isSQlCompactInstalled = IsInstalledRequiredObject("Microsoft SQL Server Compact 3.5");
            if (!isSQlCompactInstalled)
            {
                // SingleOrDefault throws if more than one window reports IsActive.
                var interopHelper = new WindowInteropHelper(Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive == true));

                var dlg = new TaskDialog
                {
                    OwnerWindowHandle = interopHelper.Handle,
                    Caption = Resources.MainWindowTitle,
                    InstructionText = @"The required components are not installed.",
                    Text = "Please install<a href=\"https://downloads.example/redirect.aspx?LG2=EN&CN2=AU&CTI=14&PRN=ScanSmart_with_Receipt_Manager&OSV=WIN64_10.0\"> Microsoft SQL Server Compact 3.5 for Windows Desktop</a>, and then restart your computer.",
                    HyperlinksEnabled = true
                };
                // Clicking the link passes its LinkText to Process.Start.
                dlg.HyperlinkClick += (sender1, arguments) => { System.Diagnostics.Process.Start(arguments.LinkText); };
                dlg.Show();
            }

            // The registry result is returned unchanged, whatever the user does in the dialog.
            return isSQlCompactInstalled;
        }
    }
}
