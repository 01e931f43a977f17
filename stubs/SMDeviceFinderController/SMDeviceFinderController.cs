// Stand-in for the network scanner finder (SMDeviceFinderController), which reads and writes a network
// scanner's pairing with a PC. No scanner is reached here: the scanners are the lines of a text file
// named by the environment variable NETWORK_SCANNER_FILE, one scanner a line: its address, the unique ID
// of the PC it is paired with ("-" for none), its pairing password ("-" for none), its MIB revision and
// whether scan to computer is on (1 or 0), e.g. "127.0.0.1 - secret 4 1". Pairing writes the line back.
using System;
using System.IO;

namespace ScanManager
{
    public class SMDeviceFinderController
    {
        private const string FileVariable = "NETWORK_SCANNER_FILE";
        private const string None = "-";

        // Pairing states, as ScanManagerConfig passes them on for its exit code.
        private const int StatusPairedWithThisPC = 1;
        private const int StatusNotPaired = 3;
        private const int StatusPairedWithOtherPC = 5;

        private const int Success = 0;
        private const int ErrorPassword = 1;
        private const int ErrorNotFound = -1;

        public int Finder_GetPairingStatus(string address, string pcUniqueId)
        {
            string[] scanner = Find(address, out _, out _);
            if (scanner == null || scanner[1] == None)
            {
                return StatusNotPaired;
            }
            return scanner[1] == pcUniqueId ? StatusPairedWithThisPC : StatusPairedWithOtherPC;
        }

        /// <summary>Pairs the scanner with the PC of the given unique ID when the password fits.</summary>
        public int Finder_SetUniqueID(string address, string pcUniqueId, string password)
        {
            string[] scanner = Find(address, out string[] lines, out int line);
            if (scanner == null || string.IsNullOrEmpty(pcUniqueId))
            {
                return ErrorNotFound;
            }
            if (scanner[2] != None && scanner[2] != password)
            {
                return ErrorPassword;
            }
            scanner[1] = pcUniqueId;
            lines[line] = string.Join(" ", scanner);
            File.WriteAllLines(Environment.GetEnvironmentVariable(FileVariable), lines);
            return Success;
        }

        public int Finder_GetMIBRevision(string address)
        {
            string[] scanner = Find(address, out _, out _);
            return scanner == null ? ErrorNotFound : int.Parse(scanner[3]);
        }

        public int Finder_GetScanToComputerEnable(string address)
        {
            string[] scanner = Find(address, out _, out _);
            return scanner == null ? ErrorNotFound : int.Parse(scanner[4]);
        }

        /// <summary>The fields of the scanner at the address, or null when the file lists none there.</summary>
        private static string[] Find(string address, out string[] lines, out int line)
        {
            string path = Environment.GetEnvironmentVariable(FileVariable);
            lines = string.IsNullOrEmpty(path) || !File.Exists(path) ? new string[0] : File.ReadAllLines(path);
            for (line = 0; line < lines.Length; line++)
            {
                string[] fields = lines[line].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 5 && fields[0] == address)
                {
                    return fields;
                }
            }
            return null;
        }
    }
}
