
/*
 * Holds a byte constant giving the version of one executable image section.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class DeployDefinitionsInt
    {
        public const byte ExecutableImageEthSerialSectionVersion = 1;
    }
}
