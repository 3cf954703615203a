/*
 * Declares one metadata definition that gives task bundles translated result messages. Its table
 * holds three outcomes (cancelled, failed, successful) for each of six task keys: Modbus module
 * configuration upload, module ID check, configuration download, configuration download after
 * detection, module detection and module address setup. Every text is wrapped in GT._, so the
 * lookup runs once, when the static field is initialized.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// The class has no methods of its own. Its only member is the private field below, which
    /// nothing in this file reads. The field's attributes mark it as an item definition keyed by
    /// the module-configuration bundle key.
    /// </summary>
    internal static class BaseHwTaskMetadata
    {
        /// <summary>
        /// Binds MetadataProperties.ResultStringGenerator on TaskBundle to the translation table.
        /// Each brace group in the initializer is a collection-initializer Add call taking task
        /// key, outcome and message. The grouping is one key per block of three entries. The
        /// download-after-detection key reuses exactly the texts of the plain download key, so both
        /// download paths report the same wording.
        /// </summary>
        [ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
        [ApplicationModel.Definitions.CompositionAttributes.Definition(ConfigureModbusModuleTask.ConfigureModbusModuleBundleKey)]
        private static readonly MetadataDefinition ControlController = MetadataDefinition.Create(typeof (TaskBundle),
            MetadataProperties.ResultStringGenerator, new TaskResultTranslations()
                {
                { ConfigureModbusModuleTask.ConfigureModbusModuleBundleKey, TaskOperationResult.Cancelled,
                    GT._("Module configuration upload cancelled (cancelled by an user)") },
                { ConfigureModbusModuleTask.ConfigureModbusModuleBundleKey, TaskOperationResult.Failed,
                    GT._("Module configuration upload failed") },
                { ConfigureModbusModuleTask.ConfigureModbusModuleBundleKey, TaskOperationResult.Successful,
                    GT._("Module configuration uploaded successfully") },

                { ModbusModuleConfigurationDownloadTask.CheckModuleIdTaskKey,
                    TaskOperationResult.Cancelled, GT._("Module ID check cancelled (cancelled by user)") },
                { ModbusModuleConfigurationDownloadTask.CheckModuleIdTaskKey,
                    TaskOperationResult.Failed, GT._("Module ID check failed") },
                { ModbusModuleConfigurationDownloadTask.CheckModuleIdTaskKey,
                    TaskOperationResult.Successful, GT._("Module ID check completed successfully") },

                { ModbusModuleConfigurationDownloadTask.DownloadConfigurationTaskKey,
                    TaskOperationResult.Cancelled, GT._("Module configuration download cancelled (cancelled by user)") },
                { ModbusModuleConfigurationDownloadTask.DownloadConfigurationTaskKey,
                    TaskOperationResult.Failed, GT._("Module configuration download failed") },
                { ModbusModuleConfigurationDownloadTask.DownloadConfigurationTaskKey,
                    TaskOperationResult.Successful, GT._("Module configuration downloaded successfully") },

                { 
                    ModbusModuleConfigurationDownloadTask.DownloadConfigurationAfterDetectionTaskKey, TaskOperationResult.Cancelled,
                    GT._("Module configuration download cancelled (cancelled by user)") },
                { ModbusModuleConfigurationDownloadTask.DownloadConfigurationAfterDetectionTaskKey,
                    TaskOperationResult.Failed, GT._("Module configuration download failed") },
                { 
                    ModbusModuleConfigurationDownloadTask.DownloadConfigurationAfterDetectionTaskKey, TaskOperationResult.Successful,
                    GT._("Module configuration downloaded successfully") },

                { DetectModbusModulesTask.DetectModbusModulesBundleKey, TaskOperationResult.Cancelled,
                    GT._("Module detection cancelled (cancelled by user)") },
                { DetectModbusModulesTask.DetectModbusModulesBundleKey, TaskOperationResult.Failed,
                    GT._("Module detection failed") },
                { DetectModbusModulesTask.DetectModbusModulesBundleKey, TaskOperationResult.Successful,
                    GT._("Module detection succeeded") },

                { CaldelioSetModuleAddressTask.CaldelioSetAddrressBundleKey, TaskOperationResult.Cancelled,
                    GT._("Setup module address cancelled (cancelled by user)") },
                { CaldelioSetModuleAddressTask.CaldelioSetAddrressBundleKey, TaskOperationResult.Failed,
                    GT._("Setup module address failed") },
                { CaldelioSetModuleAddressTask.CaldelioSetAddrressBundleKey, TaskOperationResult.Successful,
                    GT._("Setup module address succeeded") }
                }
        );
    }
}
