/*
 * Runs the network profile program's non-public static Main in the same process against a
 * temporary network list. It checks that only the connected public entry is rewritten as private,
 * and that the disconnected public entry and the already private one stay as written.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Suite.Tests
{
    public class NetworkProfileChangerTests
    {
        // The network list stand-in reads the networks from the file NETWORK_LIST_FILE names.
        [Fact]
        public void MainTurnsConnectedPublicNetworksPrivate()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "Connected Public Cafe WiFi", "Disconnected Public Airport", "Connected Private Home" });
            // Set before Main runs so the list is read from this temporary file, and cleared in
            // finally so later tests in the same process do not inherit it.
            Environment.SetEnvironmentVariable("NETWORK_LIST_FILE", file);
            try
            {
                MethodInfo main = Assembly.Load("NetworkProfileChanger").GetType("NetworkProfileChanger.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                main.Invoke(null, new object[] { new string[0] });
                Assert.Equal(new[] { "Connected Private Cafe WiFi", "Disconnected Public Airport", "Connected Private Home" }, File.ReadAllLines(file));
            }
            finally
            {
                Environment.SetEnvironmentVariable("NETWORK_LIST_FILE", null);
                File.Delete(file);
            }
        }
    }
}
