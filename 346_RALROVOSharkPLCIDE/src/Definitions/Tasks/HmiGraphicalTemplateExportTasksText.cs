using System;
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using ValidationResult = RALROVO.SharkPLC.IDE.Definitions.Validation.ValidationResult;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Text-page additions to the graphic template export: marks a bundle's parameters as a text
    /// export (terminal displays with text-menu pages), and reports a text entry's validation
    /// result under the template items.
    /// </summary>
    public static class HmiGraphicalTemplateExportTasksText
    {
        private static readonly ConditionalWeakTable<BuildHmiGraphicTemplateBundleParameters, object> s_ExportingText =
            new ConditionalWeakTable<BuildHmiGraphicTemplateBundleParameters, object>();

        public static void SetIsExportingText(BuildHmiGraphicTemplateBundleParameters parameters)
        {
            s_ExportingText.GetValue(parameters, p => true);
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
