/*
 * Registers, through a static metadata definition on TaskBundle, the result messages for the
 * Zalrator device-definition import task. It maps the cancelled, failed and succeeded outcomes to
 * texts that are passed through GT._ for translation.
 */
using System;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    static class ZalratorTaskMetadata
    {
        /// <summary>
        /// All three entries share one task key, so a message is selected by that key together with
        /// the TaskOperationResult value.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition ControlController = MetadataDefinition.Create(
            typeof(RALROVO.ApplicationModel.Infrastructure.TaskBundle),
            RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.ResultStringGenerator,
            new TaskResultTranslations
            {
                {"RALROVO.SharkPLC.IDE.Definitions.Task.Zalrator.ImportDeviceDefinition", TaskOperationResult.Cancelled, GT._("Import cancelled (cancelled by an user)")},
                {"RALROVO.SharkPLC.IDE.Definitions.Task.Zalrator.ImportDeviceDefinition", TaskOperationResult.Failed, GT._("Import failed")},
                {"RALROVO.SharkPLC.IDE.Definitions.Task.Zalrator.ImportDeviceDefinition", TaskOperationResult.Succeeded, GT._("Import succeeded")}
            });
    }
}
