/*
 * Registers metadata for task bundles that maps the ImportModbusTableTask identifier, together
 * with each of three outcomes (cancel, error and success), to a translated result message.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Definitions;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks {
    /// <summary>
    /// Static and never instantiated; its only content is the private metadata field below.
    /// </summary>
    static class ImportModbusTableTaskMetadata {

        #region Document Metadata
        /// <summary>
        /// Each entry pairs the same task identifier string with one TaskOperationResult, and each
        /// message passes through GT._ so that it can be translated.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        static readonly MetadataDefinition m_TaskBundleMetadata =
          MetadataDefinition.Create( typeof(TaskBundle),
              new object[] {
        MetadataProperties.ResultStringGenerator,
          new TaskResultTranslations {
            { "RALROVO.SharkPLC.IDE.Definitions.Task.ImportModbusTableTask", TaskOperationResult.Cancel,
                GT._( "Import of Modbus table failed (cancelled by user)" ) },
            { "RALROVO.SharkPLC.IDE.Definitions.Task.ImportModbusTableTask", TaskOperationResult.Error,
                GT._( "Import of Modbus table failed" ) },
            { "RALROVO.SharkPLC.IDE.Definitions.Task.ImportModbusTableTask", TaskOperationResult.Success,
                GT._("Import of Modbus table succeeded")}
          }
        });
        #endregion Document Metadata
    }
}
