/*
 * Attaches result-message metadata to the TaskBundle type, mapping a task identifier and its
 * outcome to a message translated through gettext.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    using System;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Gettext;
    using RALROVO.SharkPLC.IDE.Definitions;

    internal static class BaseHwTaskMetadata
    {
        /// <summary>
        /// Only the DetectTerminals task has entries here, one each for the Cancelled, Fail and
        /// Successful outcomes. Any other outcome or task key finds no message in this table.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(Type) })]
        private static readonly MetadataDefinition KbusTaskMetadata = MetadataDefinition.Create(
            typeof(TaskBundle),
            MetadataProperties.ResultStringGenerator, new TaskResultTranslations
            {
                    // DetectTerminals
                { "RALROVO.SharkPLC.IDE.Definitions.Task.Kbus.DetectTerminals", TaskOperationResult.Cancelled, GT._("Terminals detection cancelled (cancelled by an user)") },
                { "RALROVO.SharkPLC.IDE.Definitions.Task.Kbus.DetectTerminals", TaskOperationResult.Fail, GT._("Terminals detection failed") },
                { "RALROVO.SharkPLC.IDE.Definitions.Task.Kbus.DetectTerminals", TaskOperationResult.Successful, GT._("Terminals detected successfully") }
            });
    }
}
