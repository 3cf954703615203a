/*
 * Module initialization fills the XML serializer's identification table for abstract objects;
 * Initialize is marked so the JIT never inlines it.
 */
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence.Xml;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    class Module : IModule
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
        }
    }
}
