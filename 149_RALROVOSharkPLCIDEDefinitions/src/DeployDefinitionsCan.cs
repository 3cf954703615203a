/*
 * Section format version bytes for the CAN parts of the executable image.
 */
namespace RALROVO.SharkPLC.IDE.Definitions;

public static class DeployDefinitionsCan
{
    public const byte ExecutableImageCanServerDriverSectionVersion = 1;

    public const byte ExecutableImageCanChannelSectionVersion = 1;
}
