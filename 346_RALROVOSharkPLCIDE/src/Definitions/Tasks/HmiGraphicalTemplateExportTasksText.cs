using System;
using System.Linq;
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.Text.TextGadgetExport;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.HmiData.MenuModel;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.Text;
using ValidationResult = RALROVO.SharkPLC.IDE.Definitions.Validation.ValidationResult;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Text-page additions to the graphic template export: marks a bundle's parameters as a text
    /// export (terminal displays with text-menu pages), and reports a text entry's validation
    /// result under the template items. In a text export its steps join the graphic export's page steps (same task
    /// ids, so each export bundle that runs those runs these): the text pages are registered, their variables
    /// written, and each page's model is the LCD menu of its text template (<see cref="TextMenuGraphicEditorPageView.CreateExportMenu"/>),
    /// handed to the page writer as <c>&lt;page id&gt;.menu</c>.
    /// </summary>
    public static class HmiGraphicalTemplateExportTasksText
    {
        private static readonly ConditionalWeakTable<BuildHmiGraphicTemplateBundleParameters, object> s_ExportingText =
            new ConditionalWeakTable<BuildHmiGraphicTemplateBundleParameters, object>();

        public static void SetIsExportingText(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            s_ExportingText.GetValue(parameters, p => true);
        }

        public static bool IsExportingText(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            return s_ExportingText.TryGetValue(parameters, out _);
        }

        /// <summary>
        /// Each visible text page at its place among the editor's pages (as the graphic pages), its exporters made
        /// in the export's language with the texts normalized for the device's LCD.
        /// </summary>
        [Task(HmiGraphicalTemplateExportTasks.RegisterPagesTask)]
        // ReSharper disable once UnusedMember.Local
        private static void RegisterTextPagesImpl(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            if (!IsExportingText(parameters))
                return;
            var normalizer = new HmiTextNormalizer(TerminalProperties.HwCapabilities.Get(parameters.TargetDevice),
                parameters.GetCapsKey(DeployPlatformsHmiEditor.LCDPlatform));
            int idx = 0;
            foreach (var pageView in parameters.TemplateEditor.Pages)
            {
                if (pageView is TextMenuGraphicEditorPageView textPage && GraphicEditorPageBaseProperties.VisibleProperty.Get(textPage.WrappedItem))
                {
                    textPage.CurrentLanguage = parameters.ExportCulture;
                    textPage.CurrentNormalizer = normalizer;
                    textPage.ExportStarted();
                    parameters.RegisterPage(textPage, idx);
                }
                ++idx;
            }
        }

        /// <summary>
        /// The text pages' linked variables, as the graphic pages' (the link's device, or the target on a self
        /// export); a link whose device has no connection is reported on its entry.
        /// </summary>
        [Task(HmiGraphicalTemplateExportTasks.RegisterPageVariablesTask)]
        // ReSharper disable once UnusedMember.Local
        private static void RegisterTextPageVariablesImpl(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            bool selfExport = parameters.IsSelfExport();
            var refTargetDevice = parameters.TargetDevice.GetRef();
            using var cache = new HmiExportOffsetCache();
            foreach (var textPage in parameters.GetRegisteredPages().OfType<TextMenuGraphicEditorPageView>())
            {
                var templateItems = new[] { parameters.TargetTemplate.ParentItem, textPage.SourceTemplate?.ParentItem };
                foreach (var holder in textPage.GetVariableHolders())
                {
                    foreach (var linkedVariable in holder.LinkedVariables)
                    {
                        var link = linkedVariable?.HmiLinkBase;
                        if (link == null)
                            continue;
                        var variableSourceRef = selfExport ? refTargetDevice : (link as DeviceLink)?.ItemReference;
                        var variableSource = variableSourceRef?.Element;
                        if (variableSource == null || !parameters.TryGetConnection(variableSourceRef, out var connection))
                            EmitEntryValidationResult(ValidationResult.CreateError(HmiTemplateValidationErrors.CreateUnableToWriteConnection(variableSourceRef)),
                                ((TextGadgetExporterBase)holder).Entry, templateItems, parameters, linkedVariable.Property);
                        else
                            HmiGraphicalTemplateExportTasks.WriteVariable(parameters, variableSource, variableSourceRef, connection, linkedVariable, textPage, link, cache);
                    }
                }
            }
        }

        /// <summary>
        /// A text page's model is its LCD menu, written by the page writer under <c>&lt;page id&gt;.menu</c>.
        /// </summary>
        [Task(HmiGraphicalTemplateExportTasks.CreatePageModelsTask)]
        // ReSharper disable once UnusedMember.Local
        private static void CreateTextPageModelsImpl(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            foreach (var textPage in parameters.GetRegisteredPages().OfType<TextMenuGraphicEditorPageView>())
            {
                LcdMenu menu = textPage.CreateExportMenu();
                parameters.GetCreatePageWorkItem(textPage, HmiGraphicalTemplateExportTasks.PageModelKey, () => menu, out _);
                parameters.GetCreatePageWorkItem(textPage, HmiGraphicalTemplateExportTasks.PageResultNameKey, () => $"{textPage.Id}.menu", out _);
            }
        }

        /// <summary>
        /// As the text editor's entry emitter (TextTemplateValidationHelpers): flags the entry with
        /// the result's level and reports it under the given items.
        /// </summary>
        public static void EmitEntryValidationResult(ValidationResult validationResult, HmiTextMenuEntry entry, Item[] templateItems,
            IValidationResultEmitter output, PropertyDefinitionBase property = null)
        {
            if (validationResult == null)
                return;
            if (validationResult.Level >= ValidationResult.Levels.Error)
                entry.HasBuildError = true;
            else if (validationResult.Level >= ValidationResult.Levels.Warning)
                entry.HasBuildWarning = true;
            output.EmitValidationResult(validationResult, templateItems, entry.GetIndexInTemplate() - 1, -1, property);
        }
    }
}
