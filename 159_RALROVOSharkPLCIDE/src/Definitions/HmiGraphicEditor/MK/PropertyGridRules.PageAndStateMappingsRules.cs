/*
 * Supplies property-grid callbacks for gadgets in an HMI graphic template. One group lists and
 * binds a gadget's target page, and the other builds dialogs for editing state mappings. The page
 * callbacks reach the template through the gadget's parent item document, keep only editor pages
 * whose page type is Page, and store or look up the choice by page Id in the gadget's page-id
 * property. Each state-mapping generator unwraps the grid target into its selected objects and
 * seeds the dialog from the first non-null mapping set. It also derives number ranges from the
 * gadgets' variables, noting whether any of them is boolean, and hooks a multi-gadget validator
 * into the dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.ImageParser;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;

internal static partial class PropertyGridRules
{
	internal partial class GadgetRulesGenerator : SimplePropertyGridRulesGenerator
	{
		internal sealed partial class PageRules<T>
		{
			internal void BarGraphLimitsRulesGenerator(
				object obj,
				SimplePropertyGridRules<IEnumerable<BarGraphLimit>> rules
			)
			{
			}

			/// <summary>
			/// Returns null when x is not a gadget, when its parent item has no HmiGraphicTemplate
			/// document, or when that template has no editor pages. Otherwise it returns an array,
			/// built once by ToArray, of the pages whose page type is Page.
			/// </summary>
			internal IEnumerable<GraphicEditorPageBase>? GetSourceValues(object x)
			{
				if (x is not GadgetBase gadget)
					return null;

				if (gadget.ParentItem?.GetDocument() is not HmiGraphicTemplate hmiGraphicTemplate)
					return null;

				if (hmiGraphicTemplate.EditorPages is null)
					return null;

				return hmiGraphicTemplate
					.EditorPages.Where(page =>
						EwMkGraphicEditorPageProperties.PageTypeProperty.Get(page) == PageType.Page
					)
					.ToArray();
			}

			/// <summary>
			/// This is the same Page-type test used by GetSourceValues and
			/// CurrentValueSettingRules, so the pages offered and the pages matched back stay the
			/// same set.
			/// </summary>
			internal bool SettingRules(GraphicEditorPageBase page) =>
				EwMkGraphicEditorPageProperties.PageTypeProperty.Get(page) == PageType.Page;

			/// <summary>
			/// Stores only the page's Id, not the page object. A null selection passes null to Set.
			/// </summary>
			internal void SetCurrentValue(object x, GraphicEditorPageBase? value)
			{
				if (x is not GadgetBase gadget)
					return;

				((PropertyDefinitionBase)EwMkGadgetProperties.PageIdProperty).Set(gadget, value?.Id);
			}

			/// <summary>
			/// Maps the stored Id back to a page object. The result is null when no page of type
			/// Page has that Id, for example when the referenced page has been removed or its type
			/// has changed.
			/// </summary>
			internal GraphicEditorPageBase? GetCurrentValue(object x)
			{
				if (x is not GadgetBase gadget)
					return null;

				// The Id is read before the document checks, so it is read even when the method
				// later returns null.
				var pageId = ((PropertyDefinitionBase<Guid>)EwMkGadgetProperties.PageIdProperty).Get(gadget);

				if (gadget.ParentItem?.GetDocument() is not HmiGraphicTemplate hmiGraphicTemplate)
					return null;

				if (hmiGraphicTemplate.EditorPages is null)
					return null;

				// The filter follows the same Page-type rule as the source list, so the grid never
				// shows a current value that is missing from its choices.
				return hmiGraphicTemplate
					.EditorPages.Where(SettingRules)
					.Where(page => page.Id == pageId)
					.FirstOrDefault();
			}

			internal bool CurrentValueSettingRules(GraphicEditorPageBase page) =>
				EwMkGraphicEditorPageProperties.PageTypeProperty.Get(page) == PageType.Page;
		}

		internal sealed partial class StateMappingsRules<T>
		{
			/// <summary>
			/// Used only for ResolveGadgets, which turns the selected objects into gadgets for
			/// validation and, in the image and button variants, also supplies the resource folder.
			/// </summary>
			public GadgetRulesGenerator generator;
			public PropertyDefinitionBase<ItemReference> sourceProperty;

			/// <summary>
			/// Builds the icon-id mapping editor for one or more selected gadgets. The rules
			/// argument is not read here.
			/// </summary>
			internal IDialogLogic<StateMappings<IconIdStateMapping>> IconIdStateMappingsRulesGenerator(
				object x,
				SimplePropertyGridRules<StateMappings<IconIdStateMapping>> rules
			)
			{
				// A multi-selection unwraps to several objects, and each step below works on all
				// of them.
				object[] objectsSource = SimplePropertyGrid.UnwrapTarget(x);
				// The dialog starts from the first gadget that has mappings. With three selected
				// gadgets where the first has null mappings and the second has a set, the second
				// gadget's set is edited.
				var currentStates = objectsSource
					.Select(gadget =>
						((PropertyDefinitionBase<StateMappings<IconIdStateMapping>>)EwMkGadgetProperties.StateMappingsProperty).Get(gadget)
					)
					.FirstOrDefault(states => states is not null);

				// The flag is OR-accumulated. Once any variable's type or type section is boolean
				// it stays true, even if later variables are numeric.
				bool isVariableTypeBool = false;
				Action<Type> typeChecker = type =>
				{
					isVariableTypeBool = isVariableTypeBool || type.IsBoolVariableType();
				};
				Action<DataTypeSection> typeSectionChecker = typeSection =>
				{
					isVariableTypeBool =
						isVariableTypeBool
						|| typeSection.TryGetElementaryTypeKind(out var kind) && kind.IsBoolKind();
				};

				// The two checker callbacks run while the ranges are extracted, so
				// isVariableTypeBool is only final after this call returns. It must be read later,
				// when the dialog is created.
				var numberRanges = HmiTemplateValidationHelpers.ExtractNumberRanges(
					objectsSource.Select(gadget => EwMkGadgetProperties.VariableProperty.Get(gadget)),
					typeAction: typeChecker,
					typeSectionAction: typeSectionChecker
				);

				// The dialog is given a single mapping type, the enum's default value.
				var mappingTypes = new[] { default(StateMappingType) };

				var gadgets = generator.ResolveGadgets(objectsSource, out _);

				// When no validation is built, the empty multi-validation takes its place, so
				// validationMethod is never null inside the dialog callback.
				var validationMethod =
					ValidationManager.Current.BuildMultiValidation<StateMappings<IconIdStateMapping>>(
						gadgets,
						EwMkGadgetProperties.StateMappingsProperty,
						new[] { "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup" }
					) ?? EmptyMultiValidation<StateMappings<IconIdStateMapping>>;

				// With no existing mappings an empty collection is passed. For a boolean variable
				// the default-value and unknown-value rows are hidden.
				IconIdStateMappingsDialog<
					StateMappings<IconIdStateMapping>,
					IconIdStateMapping,
					IconIdStateMappingView
				> dialog =
					new(
						currentStates ?? [],
						numberRanges,
						mappingTypes,
						extraValidationMethod: dialogValue =>
							validationMethod(dialogValue).PickHighestPriorityResult(),
						isDefaultValueVisible: !isVariableTypeBool,
						isUnknownValueVisible: !isVariableTypeBool
					);
				return dialog;
			}

			/// <summary>
			/// Same steps as the icon-id generator, but for image mappings. It also passes the
			/// ResolveGadgets out value to the dialog as resourceFolder.
			/// </summary>
			internal IDialogLogic<StateMappings<ImageStateMapping>> ImageStateMappingsGenerator(
				object x,
				SimplePropertyGridRules<StateMappings<ImageStateMapping>> rules
			)
			{
				object[] objectsSource = SimplePropertyGrid.UnwrapTarget(x);
				var currentStates = objectsSource
					.Select(gadget =>
						((PropertyDefinitionBase<StateMappings<ImageStateMapping>>)EwMkGadgetProperties.ImageStateMappingsProperty).Get(gadget)
					)
					.FirstOrDefault(states => states is not null);

				bool isVariableTypeBool = false;
				Action<Type> typeChecker = type =>
				{
					isVariableTypeBool = isVariableTypeBool || type.IsBoolVariableType();
				};
				Action<DataTypeSection> typeSectionChecker = typeSection =>
				{
					isVariableTypeBool =
						isVariableTypeBool
						|| (
							typeSection.TryGetElementaryTypeKind(out var kind) && kind.IsBoolKind()
						);
				};

				var numberRanges = HmiTemplateValidationHelpers.ExtractNumberRanges(
					objectsSource.Select(gadget => EwMkGadgetProperties.VariableProperty.Get(gadget)),
					typeAction: typeChecker,
					typeSectionAction: typeSectionChecker
				);

				var mappingTypes = new[] { default(StateMappingType) };

				// The out value is named xmlSerializerOptions but is handed to the dialog as its
				// resource folder.
				var gadgets = generator.ResolveGadgets(objectsSource, out var xmlSerializerOptions);

				var validationMethod =
					ValidationManager.Current.BuildMultiValidation<StateMappings<ImageStateMapping>>(
						gadgets,
						EwMkGadgetProperties.ImageStateMappingsProperty,
						new[] { "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup" }
					) ?? EmptyMultiValidation<StateMappings<ImageStateMapping>>;

				ImageStateMappingsDialog<
					StateMappings<ImageStateMapping>,
					ImageStateMapping,
					ImageStateMappingView
				> dialog =
					new(
						currentStates ?? [],
						numberRanges,
						mappingTypes,
						extraValidationMethod: dialogValue =>
							validationMethod(dialogValue).PickHighestPriorityResult(),
						isDefaultValueVisible: !isVariableTypeBool,
						isUnknownValueVisible: !isVariableTypeBool,
						resourceFolder: xmlSerializerOptions
					);

				return dialog;
			}

			/// <summary>
			/// Same steps as the image generator, applied to the button state-mappings property.
			/// </summary>
			internal IDialogLogic<StateMappings<ButtonStateMapping>> ButtonStateMappingsGenerator(
				object x,
				SimplePropertyGridRules<StateMappings<ButtonStateMapping>> rules
			)
			{
				object[] objectsSource = SimplePropertyGrid.UnwrapTarget(x);
				var currentStates = objectsSource
					.Select(gadget =>
						((PropertyDefinitionBase<StateMappings<ButtonStateMapping>>)EwMkGadgetProperties.ButtonStateMappingsProperty).Get(gadget)
					)
					.FirstOrDefault(states => states is not null);

				bool isVariableTypeBool = false;
				Action<Type> typeChecker = type =>
				{
					isVariableTypeBool = isVariableTypeBool || type.IsBoolVariableType();
				};
				Action<DataTypeSection> typeSectionChecker = typeSection =>
				{
					isVariableTypeBool =
						isVariableTypeBool
						|| (
							typeSection.TryGetElementaryTypeKind(out var kind) && kind.IsBoolKind()
						);
				};

				var numberRanges = HmiTemplateValidationHelpers.ExtractNumberRanges(
					objectsSource.Select(gadget => EwMkGadgetProperties.VariableProperty.Get(gadget)),
					typeAction: typeChecker,
					typeSectionAction: typeSectionChecker
				);

				var mappingTypes = new[] { default(StateMappingType) };

				// As in the image variant, the second output of ResolveGadgets becomes the
				// dialog's resourceFolder.
				var gadgets = generator.ResolveGadgets(objectsSource, out var xmlSerializerOptions);

				var validationMethod =
					ValidationManager.Current.BuildMultiValidation<StateMappings<ButtonStateMapping>>(
						gadgets,
						EwMkGadgetProperties.ButtonStateMappingsProperty,
						new[] { "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup" }
					) ?? EmptyMultiValidation<StateMappings<ButtonStateMapping>>;

				// The dialog gets the same visibility rule: default and unknown rows are shown
				// only when no selected variable resolved to a boolean type.
				ButtonStateMappingsDialog<
					StateMappings<ButtonStateMapping>,
					ButtonStateMapping,
					ButtonStateMappingView
				> dialog =
					new(
						currentStates ?? [],
						numberRanges,
						mappingTypes,
						extraValidationMethod: dialogValue =>
							validationMethod(dialogValue).PickHighestPriorityResult(),
						isDefaultValueVisible: !isVariableTypeBool,
						isUnknownValueVisible: !isVariableTypeBool,
						resourceFolder: xmlSerializerOptions
					);

				return dialog;
			}
		}
	}
}
