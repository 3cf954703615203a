/*
 * Fills the XML serializer's abstract object identification table, then composes this instance
 * into the global MEF container, so composition runs only after the table exists.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
    using System.ComponentModel.Composition;
    using System.Runtime.CompilerServices;

    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.Core.Persistence.Xml;

    internal class Module : IModule
    {
        /// <summary>
        /// NoInlining keeps Initialize as its own method frame instead of letting the JIT merge it
        /// into callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
            AttributedModelServices.ComposeParts(GlobalContext.Container, this);
        }
    }
}
