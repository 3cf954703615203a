/*
 * Implements the module initialization hook, whose one step is to have the XML serializer populate
 * its abstract object identification table.
 */
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
  internal class Module : IModule
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize()
    {
      RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
    }
  }
} // namespace RALROVO.SharkPLC.IDE.Definitions
