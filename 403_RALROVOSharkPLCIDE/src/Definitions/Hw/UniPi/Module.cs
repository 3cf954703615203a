/*
 * Module entry point whose Initialize fills the serializer's abstract object identification table.
 */
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence.Xml;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw.UniPi
{
  internal class Module : IModule
  {
    #region IModule Members

    /// <summary>
    /// NoInlining keeps this call as a separate method in the call stack.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize()
    {
      RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
    }

    #endregion // IModule Members
  }
}
