/*
 * Holds compile-time byte constants giving the version numbers of two K-bus sections in the
 * executable image.
 */
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
  public static class DeployDefinitionsKbus
  {
    public const byte ExecutableImageKbusChannelSectionVersion = 1;
    public const byte ExecutableImageKbusSectionVersion = 3;
  }
}
