/*
 * Registers metadata on TaskBundle so that outcomes of the OPC export task get localized result
 * messages. A result string generator is attached together with a translation table in which each
 * entry pairs the task name with one result (cancelled, failure or success) and its
 * gettext-wrapped text.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Services.HistoryEngine;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System;
using System.IO;
using RALROVO.Core.Extensions;
using c = RALROVO.SharkPLC.IDE.Definitions.MetadataProperties;


namespace RALROVO.SharkPLC.IDE.Definitions.Task
{
    internal class ExportToOpcTaskMetadata
    {
        /// <summary>
        /// Task identifier used in every translation entry below; as a plain string it is not
        /// updated if the task type is renamed.
        /// </summary>
        private const string ExportToOpcTaskName = "RALROVO.SharkPLC.IDE.Definitions.Tasks.ExportToOpcTask";

        #pragma warning disable 414
        /// <summary>
        /// No code reads this field, so warning 414 (assigned but never used) is suppressed around
        /// it; its attributes mark it as a definition.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition m_TaskBundleMetadata = MetadataDefinition.Create(typeof(TaskBundle),
            c.ResultStringGenerator, new TaskResultTranslations()
        {
            {
                ExportToOpcTaskName, TaskOperationResult.Cancelled,
                GT._("OPC Export cancelled")
            },
            {
                ExportToOpcTaskName, TaskOperationResult.Failure,
                GT._("OPC Export failed")
            },
            {
                ExportToOpcTaskName, TaskOperationResult.Success,
                GT._("OPC Export succeeded")
            }
        });
        #pragma warning restore 414
    }
}
