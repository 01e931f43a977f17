/*
 * Reads command-line switches naming a scanner, its serial and an optional key, then asks the
 * license manager singleton to either activate that scanner or start its trial. The outcome is
 * returned as the process exit code. Each switch only arms a flag, and the argument after it is
 * taken as its value. Missing values or no mode switch give 2, an exception from the license work
 * gives 0x100, and otherwise the manager's own result is returned.
 */
using System;

namespace SSRegist
{
    class Program
    {
        static int Main(string[] args)
        {
            int result = 0;

            // Switches are matched as case-insensitive prefixes, so "/ds:anything" counts as
            // "/DS:" and any text after the colon is ignored; the value must be the next argument.
            string activateParam = "/ACTIVATE:";
            string trialParam = "/TRIAL:";
            string scannerDisplayNameParam = "/DS:";
            bool findscannerDisplayName = false;
            string scannerSerialParam = "/SS:";
            bool findscannerSerial = false;
            string activationKeyParam = "/SK:";
            bool findactivationKey = false;

            bool activation = false;
            bool trial = false;

            string scannerDisplayName = string.Empty;
            string scannerSerial = string.Empty;
            string activationKey = string.Empty;
            // Values are captured before the switch test, so an argument following "/DS:" is
            // stored even if it is itself a switch, and it then also arms its own flag. For args
            // "/DS:" "Cam1" "/SS:" "42", the loop stores Cam1 and 42. A repeated switch overwrites
            // the earlier value.
            foreach (string s in args)
            {
                if (findscannerDisplayName)
                {
                    scannerDisplayName = s;
                    findscannerDisplayName = false;
                }
                if (findscannerSerial)
                {
                    scannerSerial = s;
                    findscannerSerial = false;
                }
                if (findactivationKey)
                {
                    activationKey = s;
                    findactivationKey = false;
                }

                if (s.StartsWith(activateParam, StringComparison.OrdinalIgnoreCase))
                {
                    activation = true;
                    continue;
                }
                else if (s.StartsWith(trialParam, StringComparison.OrdinalIgnoreCase))
                {
                    trial = true;
                    continue;
                }
                else if (s.StartsWith(scannerDisplayNameParam, StringComparison.OrdinalIgnoreCase))
                {
                    findscannerDisplayName = true;
                    continue;
                }
                else if (s.StartsWith(scannerSerialParam, StringComparison.OrdinalIgnoreCase))
                {
                    findscannerSerial = true;
                    continue;
                }
                else if (s.StartsWith(activationKeyParam, StringComparison.OrdinalIgnoreCase))
                {
                    findactivationKey = true;
                    continue;
                }
            }
            // The key is required only for activation; a trial needs just the name and serial.
            if (string.IsNullOrEmpty(scannerDisplayName) ||
                string.IsNullOrEmpty(scannerSerial) ||
                (activation && string.IsNullOrEmpty(activationKey)))
            {
                result = 2;
            }
            else
            {
                // When both /ACTIVATE: and /TRIAL: are given, activation wins and the trial branch
                // is not run.
                if (activation)
                {
                    try
                    {
                        ScanManager.LicenseDll.SEPCWScanner item = new ScanManager.LicenseDll.SEPCWScanner()
                        {
                            scannerDisplayName = scannerDisplayName,
                            scannerSerial = scannerSerial,

                        };

                        result = ScanManager.LicenseManager.Instance.DoActivation(item, activationKey);
                    }
                    catch (System.Exception)
                    {
                        // An exception from building the scanner item or from the manager call is
                        // turned into 0x100 instead of escaping Main.
                        result = 0x100;
                    }

                }
                else if (trial)
                {
                    try
                    {
                        ScanManager.LicenseDll.SEPCWScanner item = new ScanManager.LicenseDll.SEPCWScanner()
                        {
                            scannerDisplayName = scannerDisplayName,
                            scannerSerial = scannerSerial,
                        };

                        result = ScanManager.LicenseManager.Instance.DoStartTrial(item);
                    }
                    catch (System.Exception)
                    {
                        result = 0x100;
                    }
                }
                else
                {
                    // A valid name and serial with no mode switch is still reported as bad input.
                    result = 2;
                }
            }
            return result;
        }
    }
}
