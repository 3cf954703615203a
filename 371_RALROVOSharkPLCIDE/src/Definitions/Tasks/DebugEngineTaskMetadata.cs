/*
 * Registers metadata for the TaskBundle type that supplies the result text for debug-engine tasks.
 * The MetadataDefinition pairs the ResultStringGenerator property with a TaskResultTranslations
 * table. Each entry maps a task key and a TaskOperationResult (Cancelled, Failed or OK) to a
 * message translated through GT._. Four keys are covered, each with all three outcomes. The
 * message picked follows the OperationResult a task sets when it ends, as RetrieveVariablesMethod
 * does with OK or Failed.
 */
using System.ComponentModel.Composition;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    //task metadata definition must be separted from task defintion otherwise native tasks generator wouldnt compile
    static class DebugEngineTaskMetadata
    {
        /// <summary>
        /// The field is read nowhere in this class and is exposed only through its ItemDefinition
        /// and Definition attributes; the static initializer builds it once. The first three keys
        /// are plain string literals. The retrieve entries instead use
        /// RetrieveVariablesTask.RetrieveVariablesBundleKey, so they follow that constant if it
        /// changes. Adding an outcome for a key means adding one more key, result and message
        /// triple.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof (System.Type))]
        static readonly MetadataDefinition m_TaskBundleMetadata =
            MetadataDefinition.Create(typeof (TaskBundle),
                MetadataProperties.ResultStringGenerator,
                new TaskResultTranslations
                {
                    {
                        "RALROVO.SharkPLC.IDE.Definitions.Task.DebugEngine.StartPlcApplication", TaskOperationResult.Cancelled,
                        GT._("Controller application start has been cancelled")
                    },
                    {"RALROVO.SharkPLC.IDE.Definitions.Task.DebugEngine.StartPlcApplication", TaskOperationResult.Failed, GT._("Controller application start failed")},
                    {
                        "RALROVO.SharkPLC.IDE.Definitions.Task.DebugEngine.StartPlcApplication", TaskOperationResult.OK,
                        GT._("Controller application started succesfully")
                    },
                    {
                        "RALROVO.SharkPLC.IDE.Definitions.Task.DebugEngine.WaitForEvaluatorState", TaskOperationResult.Cancelled,
                        GT._("Waiting for controller requested state has been cancelled")
                    },
                    {
                        "RALROVO.SharkPLC.IDE.Definitions.Task.DebugEngine.WaitForEvaluatorState", TaskOperationResult.Failed,
                        GT._("Waiting for controller requested state failed")
                    },
                    {
                        "RALROVO.SharkPLC.IDE.Definitions.Task.DebugEngine.WaitForEvaluatorState", TaskOperationResult.OK,
                        GT._("Controller reached requested state")
                    },
                    {
                        "RALROVO.SharkPLC.IDE.Definitions.Task.DebugEngine.UploadVariables", TaskOperationResult.Cancelled,
                        GT._("Variables upload cancelled (cancelled by user)")
                    },
                    {
                        "RALROVO.SharkPLC.IDE.Definitions.Task.DebugEngine.UploadVariables", TaskOperationResult.Failed,
                        GT._("Variables upload failed")
                    },
                    {
                        "RALROVO.SharkPLC.IDE.Definitions.Task.DebugEngine.UploadVariables", TaskOperationResult.OK,
                        GT._("Variables upload succeeded")
                    },
                    {
                        RetrieveVariablesTask.RetrieveVariablesBundleKey, TaskOperationResult.Cancelled,
                        GT._("Variables retrieve cancelled (cancelled by user)")
                    },
                    {
                        RetrieveVariablesTask.RetrieveVariablesBundleKey, TaskOperationResult.Failed,
                        GT._("Variables retrieve failed")
                    },
                    {
                        RetrieveVariablesTask.RetrieveVariablesBundleKey, TaskOperationResult.OK,
                        GT._("Variables retrieve succeeded")
                    }
                }
            );
    }
}
