/*
 * Initialises the module by filling the XML serializer's abstract-object identification table
 * first, then having the global MEF container compose this instance's parts.
 */
using System.ComponentModel.Composition;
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

            AttributedModelServices.ComposeParts(GlobalContext.Container, this);
        }
    }
}
