/*
 * On Initialize, the module fills the XML serializer's abstract object identification table, and
 * the JIT is told not to inline that method.
 */
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;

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
