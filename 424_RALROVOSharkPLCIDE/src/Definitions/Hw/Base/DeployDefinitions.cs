/*
 * Gathers byte constants, one for each kind of executable image section, and most of them are
 * named as section versions. Because they are const, their values are compiled into every caller,
 * so changing one requires rebuilding those callers.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Hw.Base
{
    public static class DeployDefinitions
    {
        public const byte ExecutableImageRealTimeSerialChannelSectionVersion = 4;
        public const byte ExecutableImageRealTimeGenericChannelSectionVersion = 1;
        public const byte ExecutableImageModbusSectionVersion = 8;
        public const byte ExecutableImageModbusServerSectionVersion = 5;
        public const byte ExecutableImageTcpUdpCallbackChannelSection = 7;
        public const byte ExecutableImageRealTimePiranhaChannelSectionVersion = 1;
        public const byte ExecutableImagePiranhaSectionVersion = 1;
        public const byte ExecutableImageSscpTcpSectionVersion = 2;
        public const byte ExecutableImageSscpSerialSectionVersion = 1;
        public const byte ExecutableImageRealTimeNetDriverSectionVersion = 1;
    }
}
