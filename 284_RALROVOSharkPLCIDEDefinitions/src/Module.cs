/*
 * Exports the terminal-assigned-controller validator task as a solution validator, and on
 * Initialize fills the serializer's abstract object identification table.
 */
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal class Module : IModule
    {
        [SolutionValidatorExport("TerminalAssignedControllerRefactorFix")]
        SolutionValidatorTask TerminalAssignedControllerRefactorFixTask = TerminalAssignedControllerRefactorFix.Create();

		[MethodImpl( MethodImplOptions.NoInlining )]
		public void Initialize()
        {
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
        } 
    }
}
