/*
 * Startup entry point for this definitions module, run through the IModule contract.
 */
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    class Module: IModule
    {
        /// <summary>
        /// Inlining is disabled so this method keeps its own stack frame and its Assembly context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            // The XML serializer's abstract-object table is filled before composition runs, so it
            // is ready when composed parts use it.
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();

            // Satisfies this instance's imports from the global MEF container.
            AttributedModelServices.ComposeParts(GlobalContext.Container, this);
        }
    }
}
