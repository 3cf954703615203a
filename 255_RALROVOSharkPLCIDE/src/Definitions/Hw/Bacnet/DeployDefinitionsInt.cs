/*
 * Holds the byte version numbers used for the BACnet and BACnet server sections of the executable
 * image.
 */
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser.Memories;
using RALROVO.SharkPLC.ImageParser.Utilities;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw.Bacnet {
   public static class DeployDefinitionsInt {
      public const byte ExecutableImageBacnetSectionVersion = 4;
      public const byte ExecutableImageBacnetServerSectionVersion = 3;
   }
}
