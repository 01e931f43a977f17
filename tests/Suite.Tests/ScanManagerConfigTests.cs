/*
 * Runs the scanner configuration program as a separate process from bin/ and checks its exit codes
 * and the settings it writes. Run points each process at a config folder of the test's own and at
 * two plain-text device lists through environment variables, so a run sees only this test's data.
 * Setting then reads one element of the settings XML the program wrote under that folder. The
 * tests cover choosing a preferred scanner by id or name, and checking and making network
 * pairings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Suite.Tests
{
    // ScanManagerConfig runs as the README says, from bin/: the driver's runner stand-in is then
    // core/ES2ProjectRunner.exe, with the scanners of SCANNER_DEVICE_FILE; the network finder stand-in
    // reads NETWORK_SCANNER_FILE. The settings and this PC's ID (NSMInfo.ini) live in the application
    // data folder, here a folder of the test's own (XDG_CONFIG_HOME).
    public class ScanManagerConfigTests : IDisposable
    {
        /// <summary>
        /// Three folders up from the test assembly's folder, then into bin/.
        /// </summary>
        static readonly string BinDir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(ScanManagerConfigTests).Assembly.Location), "..", "..", "..", "bin"));
        readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        readonly string scanners;
        readonly string networkScanners;

        public ScanManagerConfigTests()
        {
            Directory.CreateDirectory(dir);
            scanners = Path.Combine(dir, "scanners.txt");
            networkScanners = Path.Combine(dir, "network-scanners.txt");
            // The first scanner's serial is written X5e0001 here, while the /ADD check expects
            // X5E0001 in the settings.
            File.WriteAllText(scanners, "0x012B X5e0001 USB\\VID_04B8&PID_012B MIVOLIX DS-1\n0x0150 X7A0002 USB\\VID_04B8&PID_0150 MIVOLIX DS-2\n");
        }

        public void Dispose() => Directory.Delete(dir, true);

        int Run(string arguments)
        {
            var start = new ProcessStartInfo(Path.Combine(BinDir, "ScanManagerConfig.exe"), arguments) { UseShellExecute = false, WorkingDirectory = BinDir };
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = dir;
            start.EnvironmentVariables["SCANNER_DEVICE_FILE"] = scanners;
            start.EnvironmentVariables["NETWORK_SCANNER_FILE"] = networkScanners;
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// The middle part keeps its backslash, so where '/' is the separator it names a single
        /// directory; the result is null when the element is absent.
        /// </summary>
        string Setting(string name) => XDocument.Load(Path.Combine(dir, "Mivolix", "ScanSmart\\Core", "AppGlobalSettings.xml")).Root.Element(name)?.Value;

        [Fact]
        public void ResetPrefDevMakesTheScannerOfTheIdPreferredOverUsb()
        {
            // The id selects the second scanner, which is stored with USB as its address.
            Assert.Equal(0, Run("/RESETPREFDEV ID 0x0150"));
            Assert.Equal("MIVOLIX DS-2", Setting("LastSelectedScannerDSName"));
            Assert.Equal("USB", Setting("LastSelectedScannerAddress"));
            Assert.Equal("X7A0002", Setting("LastSelectedScannerSerialNumber"));

            // An unknown display name gives 10, and a command without the /RESETPREFDEV switch
            // gives 11.
            Assert.Equal(10, Run("/RESETPREFDEV DNAME \"MIVOLIX DS-9\""));
            Assert.Equal(11, Run("DNAME \"MIVOLIX DS-1\""));
        }

        [Fact]
        public void PairingIsReportedAndMadeThroughTheFinder()
        {
            Directory.CreateDirectory(Path.Combine(dir, "Mivolix", "Event Manager"));
            // This PC's name, PC-1; after a paired /ADD it appears in the second field of the
            // matching finder line.
            File.WriteAllText(Path.Combine(dir, "Mivolix", "Event Manager", "NSMInfo.ini"), "[NSM]\nName=PC-1\n");
            File.WriteAllText(networkScanners, "127.0.0.1 - secret 4 1\n127.0.0.2 PC-2 - 4 1\n");

            // The first address has no PC name yet and gives 3; the second, already held by PC-2,
            // gives 5.
            Assert.Equal(3, Run("/CHKPAIRNG DNAME \"MIVOLIX DS-1\" IP 7F000001"));
            Assert.Equal(5, Run("/CHKPAIRNG DNAME \"MIVOLIX DS-1\" IP 7F000002"));

            // /nopairing selects the scanner without changing the finder list, and the address is
            // stored as 127.0.0.1.
            Assert.Equal(0, Run("/ADD /nopairing DNAME \"MIVOLIX DS-1\" IP 7F000001"));
            Assert.Equal("127.0.0.1", Setting("LastSelectedScannerAddress"));
            Assert.Equal("X5E0001", Setting("LastSelectedScannerSerialNumber"));

            // A wrong password gives 11. The right one pairs and exits with 1, and it writes PC-1
            // into the first finder line, after which the check also answers 1.
            Assert.Equal(11, Run("/ADD /silent DNAME \"MIVOLIX DS-1\" IP 7F000001 PW wrong"));
            Assert.Equal(1, Run("/ADD /silent DNAME \"MIVOLIX DS-1\" IP 7F000001 PW secret"));
            Assert.Equal("127.0.0.1 PC-1 secret 4 1", File.ReadLines(networkScanners).First());
            Assert.Equal(1, Run("/CHKPAIRNG DNAME \"MIVOLIX DS-1\" IP 7F000001"));
        }
    }
}
