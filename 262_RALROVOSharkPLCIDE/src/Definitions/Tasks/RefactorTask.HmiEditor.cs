/*
 * Refactor task step that, when a variable is renamed, updates HMI text template items through the
 * shared HMI refactor helper. It passes the item type and the properties that link a template to a
 * function block or a program.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    static class RefactorTaskHmiEditor
    {
        /// <summary>
        /// Refaktoring jména proměnné.
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPerformChangesTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPrepareTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorCreateUnitsTask")]
        private static IEnumerable<Item> PerformChanges(RefactorChunk rootChunk, IEnumerable<Item> units)
        {
            // If any earlier task failed, no items are changed and an empty sequence is returned.
            if (TaskInstance.Current.SomeFailed())
                return new Item[0];

            // Only the type string and the three properties here tie the shared helper to text
            // templates.
            return RefactorTaskHmiBase.AssocaitedHmiObjectRefactorImpl(
                rootChunk, "hmi_text_template",
                HmiTextTemplateItemProperties.TypeProperty,
                HmiTextTemplateItemProperties.AssociatedFunctionBlockProperty,
                HmiTextTemplateItemProperties.AssociatedProgramProperty
            );
        }
    }
}
