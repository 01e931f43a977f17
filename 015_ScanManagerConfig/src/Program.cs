/*
 * Command-line entry point that parses a mode switch, options and keyword/value pairs, resolves
 * which installed scanner driver they refer to, and runs the matching ConfigManager operation,
 * returning its result as the process exit code. Parsing is a single pass in which a keyword such
 * as IP arms a flag and the next argument that is not itself a switch or keyword becomes its
 * value. Device resolution starts from DNAME and lets a model-ID or device-ID match override it.
 * With no resolved device the exit code is resultNotSupportDevice; with a device but no mode it is
 * resultGenerarlError.
 */
using System;
using System.Linq;
using ScanManager;



namespace ScanManagerConfig
{
    class Program
    {
        enum ActionMode
        {
            modeAddDevice,
            modeResetDevice,
            modeCheckPairing,
            modeUnknonwn

        }
        /// <summary>
        /// WPF windows such as the pairing window need a single-threaded apartment.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            ActionMode actionMode = ActionMode.modeUnknonwn;
            bool optionSilent = false;
            bool optionNoParing = false;
            bool NextID = false;
            bool NextName = false;
            bool NextDName = false;
            bool NextIP = false;
            bool NextPW = false;

            string optionIP = null;
            string optionID = null;
            string optionName = null;
            string optionDName = null;
            string optionPW = "";

            // Mode switches overwrite each other, so the last one given wins.
            foreach (string arg in args)
            {
                if (arg.Equals("/ADD", StringComparison.OrdinalIgnoreCase))
                {
                    actionMode = ActionMode.modeAddDevice;
                }
                else if (arg.Equals("/RESETPREFDEV", StringComparison.OrdinalIgnoreCase))
                {
                    actionMode = ActionMode.modeResetDevice;
                }
                else if (arg.Equals("/CHKPAIRNG", StringComparison.OrdinalIgnoreCase))
                {
                    actionMode = ActionMode.modeCheckPairing;
                }
                else if (arg.Equals("/silent", StringComparison.OrdinalIgnoreCase))
                {
                    optionSilent = true;
                }
                else if (arg.Equals("/nopairing", StringComparison.OrdinalIgnoreCase))
                {
                    optionNoParing = true;
                }
                else if (arg.Equals("ID", StringComparison.OrdinalIgnoreCase))
                {
                    NextID = true;
                }
                else if (arg.Equals("NAME", StringComparison.OrdinalIgnoreCase))
                {
                    NextName = true;
                }
                else if (arg.Equals("DNAME", StringComparison.OrdinalIgnoreCase))
                {
                    NextDName = true;
                }
                else if (arg.Equals("IP", StringComparison.OrdinalIgnoreCase))
                {
                    NextIP = true;
                }
                else if (arg.Equals("PW", StringComparison.OrdinalIgnoreCase))
                {
                    NextPW = true;
                }
                else if (NextID)
                {
                    optionID = arg;
                    NextID = false;
                }
                else if (NextName)
                {
                    optionName = arg;
                    NextName = false;
                }
                else if (NextDName)
                {
                    optionDName = arg;
                    NextDName = false;
                }
                else if (NextIP)
                {
                    // The IP comes as eight hex digits, two per octet: C0A80001 gives 192.168.0.1.
                    // Any other length consumes the value but leaves optionIP null.
                    if (arg.Length == 8)
                    {
                        optionIP = string.Format("{0}.{1}.{2}.{3}", System.Convert.ToInt32(arg.Substring(0, 2), 16), System.Convert.ToInt32(arg.Substring(2, 2), 16), System.Convert.ToInt32(arg.Substring(4, 2), 16), System.Convert.ToInt32(arg.Substring(6, 2), 16));

                    }
                    NextIP = false;
                }
                else if (NextPW)
                {
                    optionPW = arg;
                    NextPW = false;
                }
            }

            DeviceManager mgr = new DeviceManager();
            string dev_get = optionDName;
            foreach (DeviceInfo info in mgr.Devices)
            {
                // The first two characters of ID are skipped and the rest is read as hex, so
                // 0x0123 matches ModelId 291; a model-ID match ends the search at once.
                if (!string.IsNullOrEmpty(optionID) &&
                    info.ModelId == System.Convert.ToInt32(optionID.Substring(2), 16))
                {
                    dev_get = info.DriverInfo.Name;
                    break;
                }
                else if (!string.IsNullOrEmpty(optionName) &&
                   info.DeviceIDs.Contains(optionName))
                {
                    dev_get = info.DriverInfo.Name;
                }
            }

            if (!string.IsNullOrEmpty(dev_get))
            {
                ConfigManager config = new ConfigManager();
                switch (actionMode)
                {   
                    case ActionMode.modeAddDevice:
                        return config.AddDevice(dev_get, optionIP,optionPW, !optionNoParing, optionSilent);
                    case ActionMode.modeResetDevice:
                        return config.ResetDevice(dev_get);
                    case ActionMode.modeCheckPairing:
                        // The raw pairing status becomes the exit code.
                        return config.CheckPairing(dev_get, optionIP);
                    case ActionMode.modeUnknonwn:
                        return (int)EXIT_CODE.resultGenerarlError;
                }
            }
            return (int)EXIT_CODE.resultNotSupportDevice;
        }
    }

    enum EXIT_CODE
    {
        resultSuccess = 0, /* パス Apply successfully */
        resultPairingWithMeWifi,  /*  /* パス Paired with this PC  wifi */
        resultPairingWithMeUSB,  /*  /* パス Paired with this PC  USB */
        resultScannerNotConnected,  /* パス Not paired */
        resultConnectWithOtherUSB,  /* パス USB scanner has been connected with other PC */
        resultConnectWithOtherIS,  /* パス Paired with other computer */
        resultPairingWithOther,  /* 別のPCとペアリング中です */

        /// <summary>
        /// AddDevice returns any status at or above this value straight away instead of treating it
        /// as a pairing state.
        /// </summary>
        resultNotSupportDevice = 10,
        resultGenerarlError = 11
    }
}
