/*
 * Attaches a table of result messages to the TaskBundle type as metadata, so the Modbus table
 * export task has a wording for each outcome: cancelled, failed and succeeded.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
  internal static class ExportModbusTableTaskMetadata
  {
    /// <summary>
    /// The table sits under the ResultStringGenerator property. Each entry pairs the task's key
    /// string and a TaskOperationResult with a message wrapped in GT._, the gettext call that marks
    /// it for translation.
    /// </summary>
    [ItemDefinition, Definition(typeof(TaskBundle))]
    private static readonly MetadataDefinition m_TaskBundleMetadata = MetadataDefinition.Create(typeof(TaskBundle),
      MetadataProperties.ResultStringGenerator,
      new TaskResultTranslations
      {
        {"RALROVO.SharkPLC.IDE.Definitions.Task.ExportMobusTableTask", TaskOperationResult.Cancelled, GT._("Export of Modbus table failed (cancelled by user)")},
        {"RALROVO.SharkPLC.IDE.Definitions.Task.ExportMobusTableTask", TaskOperationResult.Failed, GT._("Export of Modbus table failed")},
        {"RALROVO.SharkPLC.IDE.Definitions.Task.ExportMobusTableTask", TaskOperationResult.Succeeded, GT._("Export of Modbus table succeeded")}
      }
      );
  }
}
