// Stand-in for the Windows API Code Pack's network list (Microsoft.WindowsAPICodePack.Net), which
// reads and sets Windows' network profiles. Here the networks come from a text file named by the
// environment variable NETWORK_LIST_FILE, one network a line: its state, its category and its name,
// e.g. "Connected Public Cafe WiFi". Setting a network's Category writes its line back to the file.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.WindowsAPICodePack.Net
{
    [Flags]
    public enum NetworkConnectivityLevels
    {
        Connected = 1,
        Disconnected = 2,
    }

    public enum NetworkCategory
    {
        Public,
        Private,
    }

    public static class NetworkListManager
    {
        private const string FileVariable = "NETWORK_LIST_FILE";

        /// <summary>The networks of the file whose state is among the given levels, in file order.</summary>
        public static IEnumerable<Network> GetNetworks(NetworkConnectivityLevels level)
        {
            string path = Environment.GetEnvironmentVariable(FileVariable);
            if (string.IsNullOrEmpty(path))
            {
                throw new InvalidOperationException(FileVariable + " does not name the network list file.");
            }
            var networks = new List<Network>();
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                string[] fields = lines[i].Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length < 3)
                {
                    continue;
                }
                var state = (NetworkConnectivityLevels)Enum.Parse(typeof(NetworkConnectivityLevels), fields[0], true);
                if ((level & state) != 0)
                {
                    networks.Add(new Network(path, i, state, (NetworkCategory)Enum.Parse(typeof(NetworkCategory), fields[1], true), fields[2]));
                }
            }
            return networks;
        }
    }

    public class Network
    {
        private readonly string path;
        private readonly int line;
        private readonly NetworkConnectivityLevels state;
        private readonly string name;
        private NetworkCategory category;

        internal Network(string path, int line, NetworkConnectivityLevels state, NetworkCategory category, string name)
        {
            this.path = path;
            this.line = line;
            this.state = state;
            this.category = category;
            this.name = name;
        }

        public NetworkCategory Category
        {
            get
            {
                return category;
            }
            set
            {
                string[] lines = File.ReadAllLines(path);
                lines[line] = state + " " + value + " " + name;
                File.WriteAllLines(path, lines);
                category = value;
            }
        }
    }
}
