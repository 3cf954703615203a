using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// issue 32: the terminal display export the "display" platform's exporter runs, written from its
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
            HmiGraphicalTemplateExportTasks.RegisterPageVariablesBundle.Invoke(parameters);
            HmiGraphicalTemplateExportTasks.RegisterPageResourcesBundle.Invoke(parameters);
            HmiGraphicalTemplateExportTasks.CreatePageModelsBundle.Invoke(parameters);
        }

        // issue 31: the single steps, as the web exporters (393) hand theirs to this export.
        public static void RegisterTerminalPagesImpl(BuildHmiGraphicTemplateBundleParameters parameters) =>
            HmiGraphicalTemplateExportTasks.RegisterPagesBundle.Invoke(parameters);

        public static void RegisterPageVariablesImpl(BuildHmiGraphicTemplateBundleParameters parameters) =>
            HmiGraphicalTemplateExportTasks.RegisterPageVariablesBundle.Invoke(parameters);

        public static void RegisterPageResourcesImpl(BuildHmiGraphicTemplateBundleParameters parameters) =>
            HmiGraphicalTemplateExportTasks.RegisterPageResourcesBundle.Invoke(parameters);

        public static void CreatePageExportModelsImpl(BuildHmiGraphicTemplateBundleParameters parameters) =>
            HmiGraphicalTemplateExportTasks.CreatePageModelsBundle.Invoke(parameters);
    }
}
