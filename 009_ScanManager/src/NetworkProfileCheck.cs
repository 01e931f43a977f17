using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Net;

namespace ScanManager
{
    /// <summary>
    /// Before a scan with a network scanner: while this computer's network is public, the scanner
    /// cannot reach it, so NetworkProfileWindow offers to make the network private (with
    /// NetworkProfileChanger.exe, as administrator), unless the user said not to ask again.
    /// </summary>
    internal static class NetworkProfileCheck
    {
        private const string SettingKey = @"HKEY_CURRENT_USER\Software\MIVOLIX\MivolixScanManager\";
        private const string NotNeededValue = "NWProfileSettingNotNeededByUser";
        private const string ChangerExe = "NetworkProfileChanger.exe";

        /// <summary>False stops the scan.</summary>
        public static bool ConfirmBeforeScan(Window owner, string address)
        {
            if (string.IsNullOrEmpty(address) || address == "USB")
            {
                return true;
            }
            if (Registry.GetValue(SettingKey, NotNeededValue, 0) is int notNeeded && notNeeded != 0)
            {
                return true;
            }
            try
            {
                if (!NetworkListManager.GetNetworks(NetworkConnectivityLevels.Connected).Any(network => network.Category == NetworkCategory.Public))
                {
                    return true;
                }
            }
            catch
            {
                // Without the network list nothing is asked.
                return true;
            }

            var window = new NetworkProfileWindow
            {
                Owner = owner,
                DoChangeProfileDelegate = ChangeProfile,
                DoDisableChangerDelegate = () => Registry.SetValue(SettingKey, NotNeededValue, 1, RegistryValueKind.DWord),
            };
            return window.ShowDialog() == true;
        }

        /// <summary>Runs the changer beside this program as administrator; false when refused or failed.</summary>
        private static bool ChangeProfile()
        {
            var start = new ProcessStartInfo(Path.Combine(SpecialPath.ExecutingAssemblyDirectory, ChangerExe))
            {
                UseShellExecute = true,
                Verb = "runas",
            };
            try
            {
                using (var process = Process.Start(start))
                {
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (Win32Exception)
            {
                // The user did not allow it, or the changer is missing.
                return false;
            }
        }
    }
}
