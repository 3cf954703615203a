/*
 * XML element names for one item's station address, parameter and custom letter, and the
 * CommParams tag that closes them.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Oelmaier
{
    class OelmaierXmlSerializationConstants
    {
        public const string StationAddressXml   = "StationAddress";
        public const string ParameterXml        = "Parameter";
        public const string CustomParameterXml  = "CustomParameter";
        public const string CommParamsTag       = "CommParams";
    }
}
