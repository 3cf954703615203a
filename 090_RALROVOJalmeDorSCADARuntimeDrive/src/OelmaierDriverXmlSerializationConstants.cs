/*
 * XML element names for the driver's two timeouts and for the DriverParams tag that ends their
 * reading.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Oelmaier
{
    class OelmaierDriverXmlSerializationConstants
    {
        public const string ConfigurationTag = "DriverParams";
        public const string ReadTimeoutXml   = "ReadTimeout";
        public const string ByteTimeoutXml   = "ByteTimeout";

    }
}
