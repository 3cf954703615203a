/*
 * Implements IModule so that Initialize, the class's only work, fills RalrovoXmlSerializer's
 * abstract object identification table.
 */
using RALROVO.ApplicationModel.Infrastructure;
using System.Runtime.CompilerServices;
using RALROVO.Core.Persistence.Xml;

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
}
