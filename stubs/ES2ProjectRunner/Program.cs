// Stand-in for ES2ProjectRunner.exe, the scanner driver's helper that DeviceManager (009) starts to
// list the scanners (/d) and to read a scanner's values (/getvals), each written to the /out: file.
// No driver is installed here: the scanners are the lines of a text file named by the environment
// variable SCANNER_DEVICE_FILE, one scanner a line: its scanner ID, its serial number, its device IDs
// (comma-separated) and its driver name, e.g. "0x012B X5E0001 USB\VID_04B8&PID_012B MIVOLIX DS-1".
// Exit code 0 when done, 1 when the scanner or the request is unknown, 2 for bad arguments.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ES2ProjectRunner
{
    internal static class Program
    {
        private const string FileVariable = "SCANNER_DEVICE_FILE";

        private static int Main(string[] args)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string arg in args)
            {
                int colon = arg.IndexOf(':');
                options[colon < 0 ? arg : arg.Substring(0, colon)] = colon < 0 ? string.Empty : arg.Substring(colon + 1).Trim('"');
            }
            if (!options.TryGetValue("/out", out string outPath) || outPath.Length == 0)
            {
                Console.Error.WriteLine("usage: ES2ProjectRunner /d|/getvals [/ds:name] /out:file");
                return 2;
            }
            List<string[]> scanners = ReadScanners();
            if (options.ContainsKey("/d"))
            {
                // The scanner list as an INI file: [Devices] DeviceCount and n.dispName, n.deviceID, n.scannerID.
                var ini = new StringBuilder("[Devices]\r\nDeviceCount=" + scanners.Count + "\r\n");
                for (int i = 0; i < scanners.Count; i++)
                {
                    ini.AppendFormat("{0}.dispName={1}\r\n{0}.deviceID={2}\r\n{0}.scannerID={3}\r\n", i + 1, scanners[i][3], scanners[i][2], scanners[i][0]);
                }
                File.WriteAllText(outPath, ini.ToString(), Encoding.Unicode);
                return 0;
            }
            if (options.ContainsKey("/getvals") && options.TryGetValue("/ds", out string ds))
            {
                string[] scanner = scanners.Find(s => s[3] == ds);
                if (scanner == null)
                {
                    return 1;
                }
                // The values as the driver's JSON: the functional units, then each unit's values (the
                // document feeder, unit 1, with the serial number).
                File.WriteAllText(outPath, "{\"kDrvFunctionalUnitType\":{\"array\":[1]},\"1\":[{\"kDrvSerialNumber\":{\"string\":\"" + scanner[1] + "\"}}]}");
                return 0;
            }
            return 1;
        }

        private static List<string[]> ReadScanners()
        {
            var scanners = new List<string[]>();
            string path = Environment.GetEnvironmentVariable(FileVariable);
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] fields = line.Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
                    if (fields.Length == 4)
                    {
                        scanners.Add(fields);
                    }
                }
            }
            return scanners;
        }
    }
}
