/*
 * Version bytes for the internal-bus section and its channel sections of the executable image.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Hw.UPLCInternalBus
{
    public static class DeployDefinitions
    {
        public const byte ExecutableImageUPLCInternalBusSectionVersion = 1;
        public const byte ExecutableImageUPLCInternalBusChannelSectionVersion = 1;
    }

}
