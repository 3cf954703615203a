/*
 * Shared constants for XML serialization: the namespace URIs that elements are read and written
 * under, and the file extensions for pages and connection profiles.
 */
namespace RALROVO.SharkPLC.IDE.HmiData
{
    public static class Definitions
    {
        public const string XML_NAMESPACE = "http://dev.jalmedor.eu/shark-hmi";
        /// <summary>
        /// The menu gadgets below put all their own elements in this LCD namespace.
        /// </summary>
        public const string XML_ESGLCD_NAMESPACE = "http://dev.jalmedor.net/xml/esglcd";
        public const string XML_ESGHMI_NAMESPACE = "http://dev.jalmedor.net/xml/esghmi";
        public const string XML_ESGID_NAMESPACE = "http://dev.jalmedor.net/xml/esgid";

        public const string FILE_EXTENSION_PAGE = ".page";
        public const string FILE_EXTENSION_CONNECTION_PROFILE = ".connectionProfile";
    }
}
