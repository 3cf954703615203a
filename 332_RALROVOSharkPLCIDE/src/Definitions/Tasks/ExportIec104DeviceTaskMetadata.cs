/*
 * Registers, for TaskBundle, a ResultStringGenerator metadata entry: a table giving
 * gettext-localized messages for the IEC104 device export task's cancelled, failed and succeeded
 * outcomes.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;


namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    internal static class ExportIec104DeviceTaskMetadata
    {
        /// <summary>
        /// Casting the anonymous delegate to Func and invoking it at once lets the static field
        /// initializer hold the finished table, built a single time.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition m_TaskBundleMetadata = MetadataDefinition.Create(typeof(TaskBundle), MetadataProperties.ResultStringGenerator, ((Func<TaskResultTranslations>)(delegate
        {
            TaskResultTranslations result = new TaskResultTranslations();
            // The key must match the task name exactly for each result.
            result.Add("RALROVO.SharkPLC.IDE.Definitions.Task.ExportIec104DeviceTask", TaskOperationResult.Cancelled, GT._("Export of IEC104 device failed (cancelled by user)"));
            // The Cancelled and Failed messages both start with the same failure text, so a
            // cancelled run is also reported as a failure.
            result.Add("RALROVO.SharkPLC.IDE.Definitions.Task.ExportIec104DeviceTask", TaskOperationResult.Failed, GT._("Export of IEC104 device failed"));
            result.Add("RALROVO.SharkPLC.IDE.Definitions.Task.ExportIec104DeviceTask", TaskOperationResult.Succeeded, GT._("Export of IEC104 device succeeded"));
            return result;
        }))());
    }
}
