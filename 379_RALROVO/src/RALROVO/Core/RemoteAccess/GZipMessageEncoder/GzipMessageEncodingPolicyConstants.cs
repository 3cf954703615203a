/*
 * Holds the name, XML namespace and prefix strings for the GZip message encoder as compile-time
 * constants.
 */
namespace RALROVO.Core.RemoteAccess.GZipMessageEncoder
{
    internal static class GZipMessageEncodingPolicyConstants
    {
        public const string GZipEncodingName = "GZipEncoding";
        public const string GZipEncodingNamespace = "http://schemas.microsoft.com/ws/06/2004/mspolicy/netgzip1";
        public const string GZipEncodingPrefix = "gzip";        
    }
}
