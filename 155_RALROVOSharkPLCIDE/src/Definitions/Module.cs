/*
 * Fills the XML serializer's abstract object identification table when the application calls
 * Initialize on this module.
 */
using System.Runtime.CompilerServices;

using RALROVO.ApplicationModel.Infrastructure;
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
