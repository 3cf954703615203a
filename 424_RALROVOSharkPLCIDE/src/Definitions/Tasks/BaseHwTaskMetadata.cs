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
        [ApplicationModel.Definitions.CompositionAttributes.Definition(ConfigureModbusModuleTask.ConfigureModbusModuleBundleKey)]
        private static readonly MetadataDefinition ControlController = MetadataDefinition.Create(typeof (TaskBundle),
            MetadataProperties.ResultStringGenerator, new TaskResultTranslations()
                .Add(ConfigureModbusModuleTask.ConfigureModbusModuleBundleKey, TaskOperationResult.Cancelled,
                    GT._("Module configuration upload cancelled (cancelled by an user)"))
                .Add(ConfigureModbusModuleTask.ConfigureModbusModuleBundleKey, TaskOperationResult.Failed,
                    GT._("Module configuration upload failed"))
                .Add(ConfigureModbusModuleTask.ConfigureModbusModuleBundleKey, TaskOperationResult.Successful,
                    GT._("Module configuration uploaded successfully"))

                .Add(ModbusModuleConfigurationDownloadTask.CheckModuleIdTaskKey,
                    TaskOperationResult.Cancelled, GT._("Module ID check cancelled (cancelled by user)"))
                .Add(ModbusModuleConfigurationDownloadTask.CheckModuleIdTaskKey,
                    TaskOperationResult.Failed, GT._("Module ID check failed"))
                .Add(ModbusModuleConfigurationDownloadTask.CheckModuleIdTaskKey,
                    TaskOperationResult.Successful, GT._("Module ID check completed successfully"))

                .Add(ModbusModuleConfigurationDownloadTask.DownloadConfigurationTaskKey,
                    TaskOperationResult.Cancelled, GT._("Module configuration download cancelled (cancelled by user)"))
                .Add(ModbusModuleConfigurationDownloadTask.DownloadConfigurationTaskKey,
                    TaskOperationResult.Failed, GT._("Module configuration download failed"))
                .Add(ModbusModuleConfigurationDownloadTask.DownloadConfigurationTaskKey,
                    TaskOperationResult.Successful, GT._("Module configuration downloaded successfully"))

                .Add(
                    ModbusModuleConfigurationDownloadTask.DownloadConfigurationAfterDetectionTaskKey, TaskOperationResult.Cancelled,
                    GT._("Module configuration download cancelled (cancelled by user)"))
                .Add(ModbusModuleConfigurationDownloadTask.DownloadConfigurationAfterDetectionTaskKey,
                    TaskOperationResult.Failed, GT._("Module configuration download failed"))
                .Add(
                    ModbusModuleConfigurationDownloadTask.DownloadConfigurationAfterDetectionTaskKey, TaskOperationResult.Successful,
                    GT._("Module configuration downloaded successfully"))

                .Add(DetectModbusModulesTask.DetectModbusModulesBundleKey, TaskOperationResult.Cancelled,
                    GT._("Module detection cancelled (cancelled by user)"))
                .Add(DetectModbusModulesTask.DetectModbusModulesBundleKey, TaskOperationResult.Failed,
                    GT._("Module detection failed"))
                .Add(DetectModbusModulesTask.DetectModbusModulesBundleKey, TaskOperationResult.Successful,
                    GT._("Module detection succeeded"))

                .Add(CaldelioSetModuleAddressTask.CaldelioSetAddrressBundleKey, TaskOperationResult.Cancelled,
                    GT._("Setup module address cancelled (cancelled by user)"))
                .Add(CaldelioSetModuleAddressTask.CaldelioSetAddrressBundleKey, TaskOperationResult.Failed,
                    GT._("Setup module address failed"))
                .Add(CaldelioSetModuleAddressTask.CaldelioSetAddrressBundleKey, TaskOperationResult.Successful,
                    GT._("Setup module address succeeded"))
        );
    }
}
