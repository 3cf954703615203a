/*
 * Refactor step for HMI graphic templates that, unless something in the current task run has
 * failed, hands the root chunk to the shared HMI refactor helper along with the template kind and
 * the template's type, associated function block and associated program properties.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    static class RefactorTaskHmiGraphicEditor
    {
        [Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPerformChangesTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPrepareTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorCreateUnitsTask")]
        static IEnumerable<Item> PerformChanges(RefactorChunk rootChunk, IEnumerable<Item> units)
        {
            // If anything in the current task run has failed, an empty item sequence is returned
            // and the helper is skipped.
            if (TaskInstance.Current.SomeFailed()) { return new Item[0]; }

            // The helper receives the template kind string and three template property
            // descriptors.
            return RefactorTaskHmiBase.AssocaitedHmiObjectRefactorImpl(
                rootChunk,
                "hmi_graphic_template",
                HmiGraphicTemplateItemProperties.TypeProperty,
                HmiGraphicTemplateItemProperties.AssociatedFunctionBlockProperty,
                HmiGraphicTemplateItemProperties.AssociatedProgramProperty);
        }
    }
}
