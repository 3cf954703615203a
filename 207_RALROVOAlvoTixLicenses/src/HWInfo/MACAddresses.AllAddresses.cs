using System;

namespace RALROVO.AlvoTix.Licenses.HWInfo
{
    partial class MACAddresses
    {
        /// <summary>
        /// The machine's MAC addresses as "XX-XX-XX-XX-XX-XX" (upper case), read from ipconfig on
        /// Windows and from the getmac.sh script elsewhere; null when they can't be read.
        /// </summary>
        public static string[] GetAllMACAddresses()
        {
            try
            {
                string output = Environment.OSVersion.Platform == PlatformID.Unix ? GetMacFromIfconfigOutput() : GetIPConfigOutput();
                string[,] parsed = ParseMAC(output);
                if (parsed == null)
                {
                    return null;
                }
                System.Collections.Generic.List<string> addresses = new System.Collections.Generic.List<string>();
                for (int i = 0; i < parsed.GetLength(0) && parsed[i, 0] != null; i++)
                {
                    string[] pairs = new string[6];
                    for (int j = 0; j < 6; j++)
                    {
                        pairs[j] = parsed[i, j];
                    }
                    addresses.Add(string.Join("-", pairs).ToUpperInvariant());
                }
                return addresses.ToArray();
            }
            catch
            {
                return null;
            }
        }
    }
}
