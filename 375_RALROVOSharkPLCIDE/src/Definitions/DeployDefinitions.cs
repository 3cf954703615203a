/*
 * Declares one public byte constant, set to 1, giving the version number of the executable image's
 * EthSerial section.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class DeployDefinitions
    {
        public const byte ExecutableImageEthSerialSectionVersion = 1;
    }
}
