/*
 * Initializing the module populates the abstract object identification table of
 * RalrovoXmlSerializer; NoInlining keeps Initialize as its own method frame.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using RALROVO.Core.Persistence.Xml;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    class Module : ApplicationModel.Infrastructure.IModule
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
        }
    }
}
