/*
 * Names the GZip encoding policy element: its local name, XML namespace and prefix. The class is
 * internal, so only this assembly's encoder code can refer to these constants.
 */
using System.ServiceModel.Configuration;

namespace RALROVO.Core.RemoteAccess.GZipMessageEncoder
{
    // Constant values taken from http://services.msdn.microsoft.com/ContentRepository/Files/2008Oct-15/GZipMessageEncoding.zip file, http://code.msdn.microsoft.com/GZipMessageEncoder
    internal static class GZipMessageEncodingPolicyConstants
    {
        public const string GZipEncodingName = "GZipEncoding";
        public const string GZipEncodingNamespace = "http://schemas.microsoft.com/ws/06/2004/mspolicy/netgzip1";
        public const string GZipEncodingPrefix = "gzip";
    }
}
