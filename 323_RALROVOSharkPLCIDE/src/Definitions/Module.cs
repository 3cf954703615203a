/*
 * Module entry point that exports a validator task for fixing group communication types and, on
 * Initialize, fills the serializer's abstract type table.
 */
using System.IO;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Presentation;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Text;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Solution;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    class Module : IModule
    {
        /// <summary>
        /// The field is published under this export name and is not used inside the class.
        /// </summary>
        [SolutionValidatorExport("GroupCommTypeFixSolutionValidatorTask")]
        SolutionValidatorTask fixMbusCommType = GroupCommTypeFixSolutionValidatorTask.Create();

    	/// <summary>
    	/// NoInlining stops the JIT from inlining Initialize into its caller.
    	/// </summary>
    	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Initialize()
        {
            // Fills the abstract type table that RalrovoXmlSerializer uses when deserializing.
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
        }
    }
}
