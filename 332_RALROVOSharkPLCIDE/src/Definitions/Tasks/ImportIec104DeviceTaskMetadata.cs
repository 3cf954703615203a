/*
 * Registers two metadata definitions with the application model. The first gives display names to
 * the three Iec104DeviceImportMode values. The second gives the result messages for the IEC104
 * device import task, one for each outcome, passed through the gettext wrapper GT._.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    internal static class ImportIec104DeviceTaskMetadata
    {
        /// <summary>
        /// Maps each import-mode enum value to the label used for it in localization. These labels
        /// are plain literals and are not passed through GT._.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition Iec104DeviceImportModeEnum_Metadata =
            MetadataDefinition.Create(typeof(Iec104DeviceImportMode),
                MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string> { { Iec104DeviceImportMode.Add, "Add" }, { Iec104DeviceImportMode.MergeAddress, "Merge by Address" }, { Iec104DeviceImportMode.MergeVariable, "Merge by Variable" } }
            );

        /// <summary>
        /// Result messages are keyed by the task's full name together with the outcome, so the task
        /// name string must match the task registration exactly for any message to appear.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition m_TaskBundleMetadata =
            MetadataDefinition.Create(typeof(TaskBundle),
                MetadataProperties.ResultStringGenerator, new TaskResultTranslations { { "RALROVO.SharkPLC.IDE.Definitions.Task.ImportIec104DeviceTask", TaskOperationResult.Cancelled, GT._("Import of IEC104 device failed (cancelled by user)") }, { "RALROVO.SharkPLC.IDE.Definitions.Task.ImportIec104DeviceTask", TaskOperationResult.Failed, GT._("Import of IEC104 device failed") }, { "RALROVO.SharkPLC.IDE.Definitions.Task.ImportIec104DeviceTask", TaskOperationResult.Success, GT._("Import of IEC104 device succeeded") } }
            );
    }
}
