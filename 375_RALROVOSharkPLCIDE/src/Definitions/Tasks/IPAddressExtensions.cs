using System.Net;
using System.Net.NetworkInformation;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class IPAddressExtensions
    {
        /// <summary>
        /// Calculates the broadcast address for the given address and subnet mask.
        /// </summary>
        /// <param name="address">IP address</param>
        /// <param name="subnetMask">Subnet mask</param>
        /// <returns>Broadcast address for given IP address and subnet mask</returns>
        /// <exception cref="System.ArgumentException">
        /// Lengths of IP address and subnet mask do not match.
        /// </exception>
        public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask)
        {
            byte[] ipAdressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                throw new System.ArgumentException("Lengths of IP address and subnet mask do not match.");

            byte[] broadcastAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
            }
            // The byte count decides the family: 4 bytes give IPv4 and 16 bytes give IPv6.
            return new IPAddress(broadcastAddress);
        }

        /// <summary>
        /// Calculates the network address for the given address and subnet mask.
        /// </summary>
        /// <param name="address">IP address</param>
        /// <param name="subnetMask">Subnet mask</param>
        /// <returns>Network address for the given IP address and subnet mask</returns>
        /// <exception cref="System.ArgumentException">
        /// Lengths of IP address and subnet mask do not match.
        /// </exception>
        public static IPAddress GetNetworkAddress(this IPAddress address, IPAddress subnetMask)
        {
            byte[] ipAdressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                throw new System.ArgumentException("Lengths of IP address and subnet mask do not match.");

            byte[] broadcastAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] & (subnetMaskBytes[i]));
            }
            return new IPAddress(broadcastAddress);
        }

        /// <summary>
        /// Determines whether the given address is in the same subnetwork as the other address for the given subnet mask.
        /// </summary>
        /// <param name="address2">First IP address to compare</param>
        /// <param name="address">Second IP address to compare</param>
        /// <param name="subnetMask">Subnet amsk to compare</param>
        /// <returns><see langword="true"/> if both IP addresses are in the same subnetwork ; otherwise <see langword="false"/></returns>
        public static bool IsInSameSubnet(this IPAddress address2, IPAddress address, IPAddress subnetMask)
        {
            // Both addresses are reduced with the same mask. If either length differs from the
            // mask's length, this throws ArgumentException.
            var ipnetwork = GetNetworkAddress(address, subnetMask);
            var ipnetwork2 = GetNetworkAddress(address2, subnetMask);

            return ipnetwork.Equals(ipnetwork2);
        }
    }
}
