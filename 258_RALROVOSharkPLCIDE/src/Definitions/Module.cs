/*
 * Registers a module whose initialization fills the XML serializer's abstract object
 * identification table; NoInlining keeps Initialize as its own call.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence.Xml;
using System.Runtime.CompilerServices;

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
