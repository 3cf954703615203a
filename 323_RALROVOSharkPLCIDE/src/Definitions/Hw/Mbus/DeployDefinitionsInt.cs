/*
 * Defines one shared constant: the version number of the executable image's Mbus section.
 */
using RALROVO.SharkPLC.ExecutableImage;


namespace RALROVO.SharkPLC.IDE.Definitions.Hw.Mbus
{
    public static class DeployDefinitionsInt
    { 
        public const byte ExecutableImageMbusSectionVersion = 5;         
    }
}
