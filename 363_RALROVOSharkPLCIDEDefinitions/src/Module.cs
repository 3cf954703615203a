/*
 * On Initialize, fills the XML serializer's abstract-object identification table, then composes
 * this module into the global MEF container.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
  using System.ComponentModel.Composition;
  using System.Reflection;
  using System.Runtime.CompilerServices;

  using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
  using RALROVO.ApplicationModel.Infrastructure;
  using RALROVO.ApplicationModel.Infrastructure.Document;
  using RALROVO.Core.Persistence.Xml;

  class Module : IModule
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize()
    {
      RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
      AttributedModelServices.ComposeParts(GlobalContext.Container, this);
    }
  }
}
