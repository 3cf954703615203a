/*
 * Hooks this assembly into the application's module start-up, where its only work is filling the
 * serializer's identification table for abstract objects.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Persistence.Xml;
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    class Module : RALROVO.ApplicationModel.Infrastructure.IModule
    {
        /// <summary>
        /// NoInlining keeps Initialize from being inlined by the JIT, so it always runs as its own
        /// method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
        }
       
    }
   
}
