/*
 * Builds a single metadata definition for TaskBundle in the static constructor and keeps it in the
 * one static field, which carries the ItemDefinition and Definition attributes. The metadata
 * attaches a table of translated result messages under the ResultStringGenerator property.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Interface.Command;
using RALROVO.ApplicationModel.Interface.DataCarrier;
using RALROVO.SharkPLC.IDE.Definitions.Tasks.Transform;
using Definitions = RALROVO.SharkPLC.IDE.Definitions;
using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    static class BuildTaskMetadata
    {
        #region Item Definitions

        [ItemDefinition]
        [Definition(typeof(System.Type))]
        private static readonly MetadataDefinition m_TaskBundleMetadata;

        #endregion

        static BuildTaskMetadata()
        {
            // Each of the two build task keys, Single and Many, is paired with all three outcomes
            // (cancelled, failed, succeeded), and both keys map to the same texts. Every text goes
            // through _, the Gettext lookup imported from GT.
            m_TaskBundleMetadata = MetadataDefinition.Create(
                typeof(TaskBundle),
                Definitions.MetadataProperties.ResultStringGenerator,
                new TaskResultTranslations
                {
                    { "RALROVO.SharkPLC.IDE.Definitions.BuildTask.Single", TaskOperationResult.Cancelled, _("Build failed (cancelled by user)") },
                    { "RALROVO.SharkPLC.IDE.Definitions.BuildTask.Single", TaskOperationResult.Failed, _("Build failed") },
                    { "RALROVO.SharkPLC.IDE.Definitions.BuildTask.Single", TaskOperationResult.Succeeded, _("Build succeeded") },
                    { "RALROVO.SharkPLC.IDE.Definitions.BuildTask.Many", TaskOperationResult.Cancelled, _("Build failed (cancelled by user)") },
                    { "RALROVO.SharkPLC.IDE.Definitions.BuildTask.Many", TaskOperationResult.Failed, _("Build failed") },
                    { "RALROVO.SharkPLC.IDE.Definitions.BuildTask.Many", TaskOperationResult.Succeeded, _("Build succeeded") }
                });
        }
    }
}
