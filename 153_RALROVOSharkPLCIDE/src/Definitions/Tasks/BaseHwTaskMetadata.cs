/*
 * Registers, for the TaskBundle type, a result string generator that maps a task name and its
 * outcome to the message shown to the user. It covers the Modbus device definition import and the
 * server device definition export, with cancelled, failed and succeeded texts for each.
 */
using System;
using System.IO;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Icons;
using RALROVO.ApplicationModel.Definitions.MetadataNames;
using RALROVO.ApplicationModel.Definitions.ResourceKeyProviders;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Resources;
using RALROVO.Core;
using RALROVO.Core.Gettext;
using RALROVO.Core.Value;
using RALROVO.SharkPLC.Compiler.Metadata;
using RALROVO.SharkPLC.Compiler.Metadata.CompositionAttributes;
using RALROVO.SharkPLC.Compiler.Metadata.Types;
using RALROVO.SharkPLC.Compiler.Tasks;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.Metadata;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    static class BaseHwTaskMetadata
    {
        /// <summary>
        /// Each row holds a task name, a TaskOperationResult and a translated text, and the six
        /// rows give all three outcomes for both tasks. The names are plain strings, not taken from
        /// the task types. GT._ runs once, when this static field is initialized.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        static readonly MetadataDefinition ControlController = MetadataDefinition.Create(typeof(TaskBundle),
            MetadataProperties.ResultStringGenerator, new TaskResultTranslations()
                {
                    {"RALROVO.SharkPLC.IDE.Definitions.Task.Modbus.ImportDeviceDefinition", TaskOperationResult.Cancelled, GT._("Import cancelled (cancelled by an user)")},
                    {"RALROVO.SharkPLC.IDE.Definitions.Task.Modbus.ImportDeviceDefinition", TaskOperationResult.Failed, GT._("Import failed")},
                    {"RALROVO.SharkPLC.IDE.Definitions.Task.Modbus.ImportDeviceDefinition", TaskOperationResult.Succeeded, GT._("Import succeeded")},
                    {"RALROVO.SharkPLC.IDE.Definitions.Task.Modbus.ExportServerDeviceDefinition", TaskOperationResult.Cancelled, GT._("Export cancelled (cancelled by an user)")},
                    {"RALROVO.SharkPLC.IDE.Definitions.Task.Modbus.ExportServerDeviceDefinition", TaskOperationResult.Failed, GT._("Export failed")},
                    {"RALROVO.SharkPLC.IDE.Definitions.Task.Modbus.ExportServerDeviceDefinition", TaskOperationResult.Succeeded, GT._("Export succeeded")}
                });
    }
}
