/*
 * Configures a scanner for this PC from the command line by storing the chosen scanner's
 * data-source name, address and serial number in the shared application settings, and optionally
 * pairing the scanner with this PC. AddDevice and ResetDevice both load the settings, return
 * resultNotSupportDevice when DeviceManager has no info for the name, and save the settings back,
 * ignoring load and save errors. AddDevice then may read the pairing status, set this PC's unique
 * ID on the scanner directly or through a modal window, and return the status read afterward.
 */
using System;
using ScanManager;
using System.Windows;
using DocumentCaptureCore;

namespace ScanManagerConfig
{
    class ConfigManager
    {
        /// <summary>
        /// Reads the Name entry of the NSM section in NSMInfo.ini under the event-manager data
        /// folder; the file is reread on each call, and the value is the ID that both pairing and
        /// status checks send to the scanner.
        /// </summary>
        string LoadPCUniqueIdOfThisPC()
        {
            IniDocument ini = new IniDocument();
            string path = System.IO.Path.Combine(SpecialPath.EventManagerDataFolder, "NSMInfo.ini");
            ini.Load(path);

            return ini.GetValueAsString("NSM", "Name", "");


        }
        public int AddDevice(string dsName, string address, string password, bool NeedParing, bool Silent)
        {
            try
            {
                // A failed load is swallowed, so the method goes on with whatever
                // AppGlobalSettings.Instance then holds.
                DocumentCaptureCore.AppGlobalSettings.LoadFromXmlFile();
            }
            catch (Exception)
            {

            }

            DeviceManager mgr = new DeviceManager();
            if (mgr.GetDeviceInfo(dsName) != null)
            {
                DocumentCaptureCore.AppGlobalSettings.Instance.LastSelectedScannerDSName = dsName;
                DocumentCaptureCore.AppGlobalSettings.Instance.LastSelectedScannerAddress = address;

                // The serial number is written only when the capability query returns a non-empty
                // one; otherwise the serial already in the settings stays.
                DeviceCapability capa = mgr.GetScannerInfosAsync(dsName, address, mgr.GetDeviceInfo(dsName));
                if (capa != null)
                {
                    if (!string.IsNullOrEmpty(capa.SerialNumber))
                    {
                        DocumentCaptureCore.AppGlobalSettings.Instance.LastSelectedScannerSerialNumber = capa.SerialNumber;
                    }
                }

            }
            else
            {
                // Returns before the save below, so nothing is written for an unknown device.
                return (int)EXIT_CODE.resultNotSupportDevice;
            }
            try
            {
                DocumentCaptureCore.AppGlobalSettings.SaveToXmlFile();
            }
            catch (Exception)
            {

            }
            if (NeedParing)
            {
                int ret = CheckPairing(dsName, address);
                // Statuses 0 through 6 are pairing states and go on to pairing, including the ones
                // for already paired with this PC; 10 and above are returned as they are.
                if (ret >= (int)EXIT_CODE.resultNotSupportDevice)
                {
                    return ret;
                }
                else
                {
                    if (Silent)
                    {
                        SMDeviceFinderController finder = new SMDeviceFinderController();
                        // A zero result from setting the ID counts as success, and the caller then
                        // gets the fresh pairing status; any other result becomes
                        // resultGenerarlError (11).
                        if (finder.Finder_SetUniqueID(address, LoadPCUniqueIdOfThisPC(), password) == 0)
                        {
                            return CheckPairing(dsName, address);
                        }
                        else
                        {
                            return (int)EXIT_CODE.resultGenerarlError;
                        }

                    }
                    else
                    {
                        SMDeviceFinderController finder = new SMDeviceFinderController();
                        int MIBRevision = finder.Finder_GetMIBRevision(address);
                        int PushScanEnable = -1;

                        // Scan-to-computer state is read only from scanners reporting MIB revision
                        // 4 or later; for older ones the window gets -1.
                        if (MIBRevision >= 4)
                        {

                            PushScanEnable = finder.Finder_GetScanToComputerEnable(address);

                        }
                        

                        // The window's USB mode is chosen only when the status was
                        // resultConnectWithOtherIS (5).
                        bool isUSB = ret == (int)EXIT_CODE.resultConnectWithOtherIS;

                        ShowPairingWindow(finder, address, password, isUSB, MIBRevision, PushScanEnable);


                        // Runs after the modal window closes, so the returned status reflects
                        // whatever pairing the user did in it.
                        return CheckPairing(dsName, address);
                    }
                }
            }
            return (int)EXIT_CODE.resultSuccess;
        }

        /// <summary>
        /// Shows the pairing window of AddDevice. It stands in its own method so that AddDevice's
        /// other paths (/silent, /nopairing) run where the window's WPF types cannot load.
        /// </summary>
        void ShowPairingWindow(SMDeviceFinderController finder, string address, string password, bool isUSB, int MIBRevision, int PushScanEnable)
        {
            PairingWindow wind = new PairingWindow(isUSB);
            wind.MIBRevision = MIBRevision;
            wind.PushScanEnable = PushScanEnable;
            wind.Password = password;
            wind.DoPairingDelegate = new PairingWindow.DoPairingAction(() =>
            {

                // Runs on a thread-pool task so the window's thread is not blocked, and reads
                // wind.Password when the action runs, so a password edited in the window is the
                // one sent.
                return System.Threading.Tasks.Task.Run(() =>
                    finder.Finder_SetUniqueID(address, LoadPCUniqueIdOfThisPC(), wind.Password)
                );

            });
            wind.Topmost = true;
            wind.ShowDialog();
        }

        public int ResetDevice(string dsName)
        {
            try
            {
                DocumentCaptureCore.AppGlobalSettings.LoadFromXmlFile();
            }
            catch (Exception)
            {

            }

            DeviceManager mgr = new DeviceManager();
            if (mgr.GetDeviceInfo(dsName) != null)
            {
                DocumentCaptureCore.AppGlobalSettings.Instance.LastSelectedScannerDSName = dsName;
                // The scanner is always selected as USB-attached and no pairing is done, so the
                // method returns only resultSuccess or resultNotSupportDevice.
                DocumentCaptureCore.AppGlobalSettings.Instance.LastSelectedScannerAddress = "USB";

                DeviceCapability capa = mgr.GetScannerInfosAsync(dsName, "USB", mgr.GetDeviceInfo(dsName));
                if (capa != null)
                {
                    if (!string.IsNullOrEmpty(capa.SerialNumber))
                    {
                        DocumentCaptureCore.AppGlobalSettings.Instance.LastSelectedScannerSerialNumber = capa.SerialNumber;
                    }
                }

            }
            else
            {
                return (int)EXIT_CODE.resultNotSupportDevice;
            }
            try
            {
                DocumentCaptureCore.AppGlobalSettings.SaveToXmlFile();
            }
            catch (Exception)
            {

            }
            return (int)EXIT_CODE.resultSuccess;
        }



        public int CheckPairing(string dsName, string address)
        {
            // Returns the scanner's raw pairing status for this PC's ID, which Program returns as
            // the exit code in /CHKPAIRNG mode and AddDevice compares against EXIT_CODE values.
            string UUID = LoadPCUniqueIdOfThisPC();
            SMDeviceFinderController finder = new SMDeviceFinderController();
            return finder.Finder_GetPairingStatus(address, UUID);
        }
    }
}
