/*
 * Validates the variables linked to a gadget's chart mappings, but only when the deploy platform
 * is web. Each linked variable must have correct offset data and a value-indicator type section,
 * or the first bad one stops the check with an error. A variable without a history id gives a
 * warning that names the series in the same position. There must be at least one variable per
 * series.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.ApplicationModel.Infrastructure.Document.Metadata;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.Validation.HmiGraphicEditor;
using RALROVO.SharkPLC.ImageParser;
using HmiGraphicEditorRules = RALROVO.SharkPLC.IDE.Definitions.Validation.HmiGraphicEditor.PropertyGridRulesValidationGadgetBase;

namespace RALROVO.SharkPLC.IDE.Definitions.Validation.WebEditor
{
	public static class PropertyGridRulesValidationGadgetBase
	{

		[Export(typeof(PropertyValueValidatorBase))]
		[PropertyValueValidatorMetadata(typeof(GadgetBase), "chart", "RALROVO.SharkPLC.IDE.Definitions.Validation.HmiGraphicEditor.OffsetDataTarget")]
		static readonly DeployPlatformSensitivePropertyValueValidator<IEnumerable<LinkedVariable>> m_ChartMappingsVariableLinkedVariableValidator = new DeployPlatformSensitivePropertyValueValidator<IEnumerable<LinkedVariable>>(
			GadgetProperties.ChartMappingsProperty, (target, values, platform, device) =>
			{
				// Any deploy platform other than "web" is ignored.
				if (platform.Platform.Key != "web") return ValidationResult.Ignored;

				var chartMappings = GadgetProperties.ChartMappingsProperty.Get(target);
				if (chartMappings == null) return ValidationResult.Ignored;

				ChartSeriesDefinition[] seriesDefinitions;
				// An unreadable or empty series collection means there is nothing to check
				// against.
				if (!HmiGraphicEditorRules.TryGetArray(chartMappings.SeriesCollection, out seriesDefinitions) || seriesDefinitions.Length == 0) return ValidationResult.Ignored;

				var numberOfValidVariables = 0;
				var result = ValidationResult.OK;

				foreach (var linkedVariable in values)
				{
					// Counted before the checks, so the count is the 1-based position of the
					// current variable and is used as an index minus one.
					numberOfValidVariables++;
                    HmiOffsetData hmiOffsetData;
                    if (!HmiGraphicEditorRules.IsCorrectCheck(linkedVariable, out hmiOffsetData))
                    {
                        return HmiTemplateValidationErrors.CreateInvalidOffsetDataError(hmiOffsetData);
                    }

                    var section = hmiOffsetData.TypeSection;
					if (section != null && HmiGraphicEditorRules.ValueIndicatorGadgetTypePredicate(section))
					{
						// Keeps only the first history-id warning, because once the result is at
						// warning level it is not replaced.
						if (linkedVariable.HistoryId == 0u && result.Level < ValidationResult.Levels.Warning)
						{
							// With 3 series, the 4th variable exceeds the count, so the warning
							// gets an empty series name.
							result = ValidationResult.CreateWarning(SH.Format(HmiGraphicTemplateExportErrors.NoVariableHistoryIdOnSeries, linkedVariable.GetVariablePath(), numberOfValidVariables <= seriesDefinitions.Length ? seriesDefinitions[numberOfValidVariables - 1].Name : string.Empty));
						}
					}
					else
					{
						// Also reached when the section is null.
						return HmiTemplateValidationErrors.CreateInvalidVariableTypeError(section?.GetFullNameIdentifier()); // Invalid variable TYPE
					}
				}

				// With 3 series but only 2 variables, this returns an offset data error with null
				// data.
				if (numberOfValidVariables < seriesDefinitions.Length) return HmiTemplateValidationErrors.CreateInvalidOffsetDataError(null); // Not enough VARIABLES

				return result;
			}, true);

	}
}
