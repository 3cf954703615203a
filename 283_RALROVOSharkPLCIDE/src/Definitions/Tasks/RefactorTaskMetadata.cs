/*
 * Registers metadata on the TaskBundle type. Its ResultStringGenerator property uses a table that
 * maps the cancelled, failed and succeeded results of the task named "RefactorPrePrepareTask" to
 * translated messages.
 */
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    internal static class RefactorTaskMetadata
    {
        /// <summary>
        /// The task is identified by its full type name written as a string. Cancelled and Failed
        /// both report a failure, and the cancelled message adds that the user cancelled.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(System.Type))]
        static readonly MetadataDefinition m_TaskBundleMetadata =
            MetadataDefinition.Create
            (
                typeof(TaskBundle),

                MetadataProperties.ResultStringGenerator,
                new
                    TaskResultTranslations {
                    { "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPrePrepareTask", TaskOperationResult.Cancelled, _("Refactoring failed (cancelled by user)") },
                    { "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPrePrepareTask", TaskOperationResult.Failed, _("Refactoring failed") },
                    { "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPrePrepareTask", TaskOperationResult.Succeeded, _("Refactoring succeeded") } }
            );
       
    }
}
