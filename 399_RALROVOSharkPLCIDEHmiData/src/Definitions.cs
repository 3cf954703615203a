/*
 * Shared constants for the HMI data model: the XML namespace identifiers passed to readers and
 * writers, and the file extensions for page and connection profile files.
 */
namespace RALROVO.SharkPLC.IDE.HmiData
{
    public static class Definitions
    {
        public const string XML_NAMESPACE = "http://dev.jalmedor.eu/shark-hmi";

        public const string XML_ESGLCD_NAMESPACE = "http://dev.jalmedor.net/xml/esglcd";

        public const string XML_ESGHMI_NAMESPACE = "http://dev.jalmedor.net/xml/esghmi";

        public const string XML_ESGID_NAMESPACE = "http://dev.jalmedor.net/xml/esgid";
    
        
        public const string FILE_EXTENSION_PAGE = ".page";

        public const string FILE_EXTENSION_CONNECTION_PROFILE = ".connectionProfile";
    }
}
