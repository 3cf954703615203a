/*
 * Resource path constants: an embedded capabilities file name, and WPF pack URIs for the HMI user
 * dataset icons.
 */
namespace RALROVO.SharkPLC.IDE.Resources
{
    internal static class ResourcePaths
    {
        internal static class Embedded
        {
            public const string ModbusCommissioningCapabilities = "capabilities.modbus_commissioning.xml";
        }

        internal static class Packed
        {
            /// <summary>
            /// PackPrefix points at the Resources folder of a component assembly; PackImagePrefix
            /// appends the Images folder and a trailing slash.
            /// </summary>
            private const string PackPrefix = "pack://application:,,,/RALROVO.SharkPLC.IDE.Hmi.Base;component/Resources";
            private const string PackImagePrefix = PackPrefix + "/Images/";
            // ReSharper disable once InconsistentNaming
            internal static class HmiUserDatasetIcons
            {
                internal const string EnabledSmall = PackImagePrefix + "dataPointTable_16_enabled.png";
                internal const string EnabledLarge = PackImagePrefix + "dataPointTable_32_enabled.png";
            }
        }
    }
}
