using System.Net;
using System.Threading.Tasks;

namespace RALROVO.Core.Ntp.Networking
{
    public static class IPAddressHelpers
    {
        /// <summary>Performs async parsing (or resolving host name) of given DNS host name or IP address string</summary>
        public static async Task<IPAddress[]> GetHostAddresses(string ipOrHost)
        {
            // Literal addresses skip the DNS lookup; anything else goes to the resolver, which may
            // throw if the name cannot be resolved.
            if (IPAddress.TryParse(ipOrHost, out var ipAddress))
            {
                return new[] { ipAddress };
            }
            return await Dns.GetHostAddressesAsync(ipOrHost);
        }
    }
}
