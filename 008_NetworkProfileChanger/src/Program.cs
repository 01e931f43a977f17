/*
 * Switches connected Public networks to Private, stopping silently at the first error.
 */
using Microsoft.WindowsAPICodePack.Net;
using System.Collections.Generic;
using System.Linq;
namespace NetworkProfileChanger
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // Only currently connected networks are changed.
            List<Network> networks = NetworkListManager.GetNetworks(NetworkConnectivityLevels.Connected).ToList();

            // One failing assignment ends the loop, skipping the remaining networks.
            try
            {
                foreach (var network in networks)
                {
                    if (network.Category == NetworkCategory.Public)
                    {
                        network.Category = NetworkCategory.Private;
                    }
                }
            }
            catch
            {
                // Exceptions are discarded; the program exits without reporting.
                ;
            }
        }
    }
}
