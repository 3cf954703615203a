using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// The terminal display export the "display" platform's exporter runs, written from its
    /// caller: the module's shared export steps over the assigned template, in the order the web
    /// exporters take them (the pages, their variables, their files, then their page models).
    /// </summary>
    public static class TerminalDisplayTemplateExporter
    {
        public const string ExportTask = "RALROVO.SharkPLC.IDE.Definitions.Tasks.TerminalDisplayTemplateExporter.Export";

        [TaskBundle]
        public static readonly TaskBundleDefinition<BuildHmiGraphicTemplateBundleParameters> Bundle =
            new TaskBundleDefinition<BuildHmiGraphicTemplateBundleParameters>(ExportTask);

        [Task(ExportTask)]
        // ReSharper disable once UnusedMember.Local
        private static void ExportImpl(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            HmiGraphicalTemplateExportTasks.RegisterPagesBundle.Invoke(parameters);
            RegisterConnectionsImpl(parameters);
            HmiGraphicalTemplateExportTasks.RegisterPageVariablesBundle.Invoke(parameters);
            HmiGraphicalTemplateExportTasks.RegisterPageResourcesBundle.Invoke(parameters);
            HmiGraphicalTemplateExportTasks.CreatePageModelsBundle.Invoke(parameters);
        }

        // The single steps, as the web exporters (393) hand theirs to this export.
        public static void RegisterTerminalPagesImpl(BuildHmiGraphicTemplateBundleParameters parameters) =>
            HmiGraphicalTemplateExportTasks.RegisterPagesBundle.Invoke(parameters);

        public static void RegisterPageVariablesImpl(BuildHmiGraphicTemplateBundleParameters parameters) =>
            HmiGraphicalTemplateExportTasks.RegisterPageVariablesBundle.Invoke(parameters);

        public static void RegisterPageResourcesImpl(BuildHmiGraphicTemplateBundleParameters parameters) =>
            HmiGraphicalTemplateExportTasks.RegisterPageResourcesBundle.Invoke(parameters);

        public static void CreatePageExportModelsImpl(BuildHmiGraphicTemplateBundleParameters parameters) =>
            HmiGraphicalTemplateExportTasks.CreatePageModelsBundle.Invoke(parameters);

        // The platform validator's checks over the registered pages, the page models and the written files.
        public static void ValidateDataModelImpl(BuildHmiGraphicTemplateBundleParameters parameters) =>
            (parameters.DeployPlatform.Validator as IGraphicalTemplateValidator)?.ValidateDataModel(parameters);

        public static void ValidateExportModelImpl(BuildHmiGraphicTemplateBundleParameters parameters) =>
            (parameters.DeployPlatform.Validator as IGraphicalTemplateValidator)?.ValidateExportModel(parameters);

        public static void ValidateExportFilesImpl(BuildHmiGraphicTemplateBundleParameters parameters) =>
            (parameters.DeployPlatform.Validator as IGraphicalTemplateValidator)?.ValidateExportFiles(parameters);

        /// <summary>
        /// Registers one connection for each resolved device assigned to the terminal's channels (a device
        /// assigned twice is an error and registered once), then has the platform validator check them.
        /// </summary>
        public static void RegisterConnectionsImpl(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            var terminal = parameters.TargetDevice;
            var connectionNames = new HashSet<string>();
            foreach (var channel in terminal.Children.WhereIsItem("terminalChannel").OfType<Item>())
            {
                foreach (var assignedDevice in channel.Children.WhereIsItem("terminalAssignedDevice").OfType<Item>())
                {
                    var deviceRef = TerminalAssignedDeviceProperties.DeviceReference.Get(assignedDevice);
                    if (deviceRef == null || !deviceRef.IsResolved)
                        continue;

                    var connectionName = TerminalAssignedDeviceProperties.ConnectionNameProperty.Get(assignedDevice);
                    if (!connectionNames.Add(connectionName))
                        parameters.EmitValidationResult(ValidationResult.CreateError(SH.Format(GT._("Duplicit {0} ('{1}')"),
                            TerminalAssignedDeviceProperties.ConnectionNameProperty.GetMetadataDisplayName(), connectionName)));
                    if (parameters.TryGetConnection(deviceRef, out _, out _))
                    {
                        parameters.EmitValidationResult(ValidationResult.CreateError(SH.Format(HmiTemplateValidationErrors.DuplicitTerminalConnection, deviceRef.GetName())));
                        continue;
                    }

                    HmiConnectionData connectionData;
                    try
                    {
                        connectionData = new HmiConnectionData(terminal, assignedDevice);
                    }
                    catch (Exception ex)
                    {
                        connectionData = HmiConnectionData.Empty;
                        parameters.EmitValidationResult(ValidationResult.CreateError(SH.Format(GT._("Cannot create connection parameters for device '{0}': {1}"), deviceRef.GetName(), ex.Message)));
                    }
                    parameters.RegisterConnection(deviceRef.Element, connectionData);
                }
            }
            (parameters.DeployPlatform.Validator as IGraphicalTemplateValidator)?.ValidateConnections(parameters);
        }

        /// <summary>
        /// Points each image of the page models at its copy in the export (the content URIs the related
        /// files' copy stored under their files' full names); an image whose file was not copied keeps its source.
        /// </summary>
        public static void UpdateResourcePathsImpl(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            if (!parameters.Workspace.TryGetWorkItem(HmiGraphicalTemplateExportTasks.ResourceFilePathsKey, out Dictionary<string, Uri> resourceFilePaths, out object resourceFilePathsLock))
                return;

            foreach (var page in parameters.GetRegisteredPages())
            {
                // a text page's model is its LCD menu (346), with no images
                if (!parameters.TryGetPageWorkItem(page, HmiGraphicalTemplateExportTasks.PageModelKey, out RALROVO.Core.Persistence.Serialization.IRalrovoSerializable model, out object pageModelLock)
                    || !(model is HmiData.Page pageModel) || pageModel.Content == null)
                    continue;

                lock (pageModelLock)
                {
                    foreach (var image in pageModel.Content.Descendants().OfType<HmiData.Image>())
                    {
                        var source = image.Source;
                        if (source == null || !source.IsAbsoluteUri || !source.IsFile)
                            continue;

                        lock (resourceFilePathsLock)
                        {
                            if (resourceFilePaths.TryGetValue(new FileInfo(Uri.UnescapeDataString(source.LocalPath)).FullName, out Uri resourcePath))
                                image.Source = resourcePath;
                        }
                    }
                }
            }
        }
    }
}
