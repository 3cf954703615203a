using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    internal static class BaseHwTaskMetadata
    {
        /// <summary>
        /// Result message texts for the module configuration, ID check, download, detection and
        /// address tasks. Each task key maps its cancelled, failed and successful outcomes to a
        /// translatable message.
        /// </summary>
        [ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
        [ApplicationModel.Definitions.CompositionAttributes.Definition(typeof (Task.ControllerParameters.ConfigureModbusModule))]
        private static readonly MetadataDefinition ControlController = MetadataDefinition.Create(typeof (TaskBundle),
            MetadataProperties.ResultStringGenerator, new TaskResultTranslations()
                .Add(Task.ControllerParameters.ConfigureModbusModule.Key, TaskOperationResult.Cancelled,
                    GT._("Module configuration upload cancelled (cancelled by an user)"))
                .Add(Task.ControllerParameters.ConfigureModbusModule.Key, TaskOperationResult.Failed,
                    GT._("Module configuration upload failed"))
                .Add(Task.ControllerParameters.ConfigureModbusModule.Key, TaskOperationResult.Successful,
                    GT._("Module configuration uploaded successfully"))

                .Add(Task.ControllerParameters.ModbusModuleConfigurationDownload.CheckModuleId.Key,
                    TaskOperationResult.Cancelled, GT._("Module ID check cancelled (cancelled by user)"))
                .Add(Task.ControllerParameters.ModbusModuleConfigurationDownload.CheckModuleId.Key,
                    TaskOperationResult.Failed, GT._("Module ID check failed"))
                .Add(Task.ControllerParameters.ModbusModuleConfigurationDownload.CheckModuleId.Key,
                    TaskOperationResult.Successful, GT._("Module ID check completed successfully"))

                .Add(Task.ControllerParameters.ModbusModuleConfigurationDownload.DownloadConfiguration.Key,
                    TaskOperationResult.Cancelled, GT._("Module configuration download cancelled (cancelled by user)"))
                .Add(Task.ControllerParameters.ModbusModuleConfigurationDownload.DownloadConfiguration.Key,
                    TaskOperationResult.Failed, GT._("Module configuration download failed"))
                .Add(Task.ControllerParameters.ModbusModuleConfigurationDownload.DownloadConfiguration.Key,
                    TaskOperationResult.Successful, GT._("Module configuration downloaded successfully"))

                .Add(
                    Task.ControllerParameters.ModbusModuleConfigurationDownload.Detect.DownloadConfiguration.Key, TaskOperationResult.Cancelled,
                    GT._("Module configuration download cancelled (cancelled by user)"))
                .Add(Task.ControllerParameters.ModbusModuleConfigurationDownload.Detect.DownloadConfiguration.Key,
                    TaskOperationResult.Failed, GT._("Module configuration download failed"))
                .Add(
                    Task.ControllerParameters.ModbusModuleConfigurationDownload.Detect.DownloadConfiguration.Key, TaskOperationResult.Successful,
                    GT._("Module configuration downloaded successfully"))

                .Add(Task.ControllerParameters.DetectModbusModulesBundleKey, TaskOperationResult.Cancelled,
                    GT._("Module detection cancelled (cancelled by user)"))
                .Add(Task.ControllerParameters.DetectModbusModulesBundleKey, TaskOperationResult.Failed,
                    GT._("Module detection failed"))
                .Add(Task.ControllerParameters.DetectModbusModulesBundleKey, TaskOperationResult.Successful,
                    GT._("Module detection succeeded"))

                .Add(Task.ControllerParameters.CaldelioSetAddress.Key, TaskOperationResult.Cancelled,
                    GT._("Setup module address cancelled (cancelled by user)"))
                .Add(Task.ControllerParameters.CaldelioSetAddress.Key, TaskOperationResult.Failed,
                    GT._("Setup module address failed"))
                .Add(Task.ControllerParameters.CaldelioSetAddress.Key, TaskOperationResult.Successful,
                    GT._("Setup module address succeeded"))
        );
    }
}
