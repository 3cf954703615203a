/*
 * Acts as a module entry point: its attributed fields export solution validator tasks, each built
 * once by its Create factory when the field is initialised. Initialize then prepares the XML
 * serializer's identification table for abstract objects and registers AlarmLogView as the
 * "editor" view for AlarmLogDocument.
 */
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Persistence.Xml;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.View;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    class Module : IModule
    {
        [SolutionValidatorExport("ControllerConfigurationTypeIdsFix")]
        private SolutionValidatorTask controllerConfigurationTypeIdsFix = ControllerConfigurationTypeIdsFix.Create();

        [SolutionValidatorExport("ConfigurationTypeFixSolutionValidatorTask")]
        private static readonly SolutionValidatorTask fixConfigurationType = ConfigurationTypeFixSolutionValidatorTask.Create();
        /// <summary>
        /// This field carries the same export name as the configuration-type task above, while its
        /// value comes from a different factory.
        /// </summary>
        [SolutionValidatorExport("ConfigurationTypeFixSolutionValidatorTask")]
        private static readonly SolutionValidatorTask fixDbEnable = DbEnableFixSolutionValidatorTask.Create();

        [SolutionValidatorExport("TerminalCapabilitiesUpdateFix")]
        private static readonly SolutionValidatorTask m_TerminalCapabilitiesUpdater = TerminalCapabilitiesUpdateFix.Create();

        /// <summary>
        /// NoInlining keeps Initialize as its own method, so the JIT does not fold it into its
        /// caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            // The serializer table is filled before the view registration that follows it.
            RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
            ViewsManager.RegisterView<AlarmLogDocument, AlarmLogView>("editor");
        }
    }
}
