/*
 * Answers local network questions for the installer: whether a TCP port is free, and which IPv4
 * address the machine has on a given kind of interface.
 */
using Microsoft.Web.Administration;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace WpfSetup.Controller
{
    public static class NetworkController
    {
        /// <summary>
        /// Returns true when no active TCP listener uses the port, meaning the port is free. For
        /// example, with a web server listening on 80, CheckPortConnection(80) returns false. Only
        /// listening TCP sockets are checked, not UDP.
        /// </summary>
        public static bool CheckPortConnection(int portNumber)
        {
            bool output = false;

            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] endPoints = ipGlobalProperties.GetActiveTcpListeners();

            foreach (IPEndPoint item in endPoints)
            {
                if (item.Port == portNumber)
                {
                    output = true;
                    break;
                }
            }

            return !output;
        }

        private static IPAddress LocalIPAddress()
        {
            // Returns null when no network is available; otherwise returns the first IPv4 address
            // from the DNS lookup of the host name.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return null;
            }

            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            return host.AddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);
        }

        public static string GetLocalIPv4(NetworkInterfaceType _type)
        {
            string output = string.Empty;
            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.NetworkInterfaceType == _type && item.OperationalStatus == OperationalStatus.Up)
                {
                    IPInterfaceProperties ipProperties = item.GetIPProperties();

                    // Interfaces without any gateway address are skipped.
                    if (ipProperties.GatewayAddresses.FirstOrDefault() != null)
                    {
                        foreach (UnicastIPAddressInformation ip in ipProperties.UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                // There is no break, so when several addresses qualify, the last
                                // one seen across all matching interfaces is returned. If none
                                // qualify, the result is an empty string.
                                output = ip.Address.ToString();
                            }
                        }
                    }
                }
            }
            return output;
        }
    }
}
