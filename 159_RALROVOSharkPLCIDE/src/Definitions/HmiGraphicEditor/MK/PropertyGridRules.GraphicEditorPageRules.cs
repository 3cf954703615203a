/*
 * Builds property grid rules for the PIN text and PIN variable properties of graphic editor pages;
 * any other property gets empty rules. Both properties are shown only when the page belongs to an
 * editing-graphic template whose associated PLC reports the expected display exporter, and the
 * page's PIN type matches the property. Each rule re-checks its state whenever the page raises a
 * change for the PIN type property.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK;

using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.HmiData.EmbeddedWizard.MK;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Views.Dialog;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views.Dialog;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.ImageParser;

internal static partial class PropertyGridRules
{
	private partial class GraphicEditorPageRulesGenerator : SimplePropertyGridRulesGenerator
	{
		protected override SimplePropertyGridRules GenerateRulesFor<T>(
			PropertyDefinitionBase<T> property, object targetSource, object target)
		{
			if (property.Equals(EwMkGraphicEditorPageProperties.PinTextProperty))
			{
				return new SimplePropertyGridRules<string>
					{
						VisibilityPredicate = (x) => IsEwMkTemplate(x as GraphicEditorPage) && EwMkGraphicEditorPageProperties.PinTypeProperty.Get(x as GraphicEditorPage) == PinType.Text,

						Sensitivity = (x, action) => SetSensitivity(x, action, EwMkGraphicEditorPageProperties.PinTypeProperty.Name),

						Validation = (x, val) =>
						{
							// A null value passes this check, because null?.Trim() is null, and it
							// passes the later checks too, so null is accepted like an empty
							// string.
							if (val?.Trim() != val)
							{
								// Leading of trailing whitespaces are not allowed.
								return new ValidationException(GT._("Value contains leading or trailing whitespace characters"));
							}
							else if (val != null && !val.All(ch => Char.IsNumber(ch)))
							{
								// Char.IsNumber decides each character, so "12a4" fails here
								// before any length check runs.
								return new ValidationException(GT._("Only \"0\" to \"9\" characters are allowed"));
							}
							else if ((val?.Length > 0 && val?.Length < 4) || val?.Length > 8)
							{
								// Empty strings are allowed, but non-empty values need 4 to 8
								// characters: "123" and "123456789" fail, while "1234" passes.
								return new ValidationException(GT._("Expected numeric value with 4 to 8 digits"));
							}

							// Null means the value is valid.
							return null;
						},
					};
			}
			if (property.Equals(EwMkGraphicEditorPageProperties.PinVariableProperty))
			{
				var rule = new SimplePropertyGridRules<string>
				{
					Getter = (obj) =>
					{
						// The stored variable reference is shown as its string form, and a missing
						// one is shown as an empty string.
						var value = EwMkGraphicEditorPageProperties.PinVariableProperty.Get(obj);

						return value == null ? "" : value.ToString();
					},
					Setter = (obj, value) =>
					{
					},

					VisibilityPredicate = (x) => IsEwMkTemplate(x as GraphicEditorPage) && EwMkGraphicEditorPageProperties.PinTypeProperty.Get(x as GraphicEditorPage) == PinType.Variable,

					Sensitivity = (x, action) => SetSensitivity(x, action, EwMkGraphicEditorPageProperties.PinTypeProperty.Name),

					View = new ResetPropertyViewWrapper<string>(
						new SingletonOpenDialogPropertyViewWrapper<string, SelectHmiVariableResult>(
							new EditablePropertyViewWrapper<string>(
								new SimplePropertyView<string>(target, property))
							,
							false,
							(wrappedItem, rules) => GadgetRulesGenerator.SelectHmiVariableDialogFactory(wrappedItem, EwMkGraphicEditorPageProperties.PinVariableProperty),
							(wrappedItem, rules, result) => GadgetRulesGenerator.OnSelectHmiVariableDialogResult(wrappedItem, result, EwMkGraphicEditorPageProperties.PinVariableProperty),
							(obj, rules) => { },
							GT._("Select PIN variable"),
							null,
							null,
							false,
							new ApplicationModel.View.Dialog.WindowParameters(
								width: Double.NaN,
								height: Double.NaN,
								minWidth: 0,
								minHeight: 0,
								resizeMode: ResizeMode.NoResize,
								sizeToContent: System.Windows.SizeToContent.WidthAndHeight,
								windowStartupLocation: System.Windows.WindowStartupLocation.CenterScreen)
							{
								Width = 600,
								Height = 600,
								SizeToContent = System.Windows.SizeToContent.Manual,
								ResizeMode = ResizeMode.CanResizeWithGrip
							}),

							(obj) => { })
					{
					},
				};

				return rule;
			}

			// Properties other than the two PIN properties get no special behaviour.
			return SimplePropertyGridRulesGenerator.EmptyRules<T>();
		}

		private static bool IsEwMkTemplate(GraphicEditorPage graphicEditorPage)
		{
			// This stays null on every path that fails to reach a matching controller, so the
			// final comparison yields false.
			ControllerHwCapabilities? ctrlCapabilities = null;
			var item = (graphicEditorPage as GraphicEditorPageBase)?.ParentItem;
			if (item is null)
			{
				return false;
			}

			// Only editing-graphic templates can qualify, and other template types skip the PLC
			// lookup.
			if (HmiGraphicTemplateItemProperties.TypeProperty.Get(item) == HmiTemplateType.editingGraphic)
			{
				// Find an associated PLC.
				var plcItemRef = HmiGraphicTemplateItemProperties.AssociatedPlcProperty.Get(item);
				if (plcItemRef != null)
				{
					// The PLC is found by comparing item IDs among the "controller" items in the
					// global "controllers" lookup, and the first match is used.
					var plcItem = (GlobalContext.LookupManager.GlobalLookup["controllers"]!.OfType<Item>()
						.WhereIsItem("controller"))
						.FirstOrDefault(i => i.GetRef().ItemId == plcItemRef.ItemId);
					if (plcItem != null)
					{
						ctrlCapabilities = ControllerProperties.HwCapabilities.Get(plcItem);
					}
				}
			}

			// A missing key gives the empty-string default, which does not match the expected
			// exporter ID, so the result is false.
			return ctrlCapabilities?.TryGetValue("capabilities.deployplatforms.deployplatform.id=display.exporter", string.Empty) == "exporter_display_ew_mk";
		}

		private static IDisposable? SetSensitivity(object target, Action action, params string[] propertyNames)
		{
			// Without change notification, no handler is attached and the caller gets null.
			if (target is not INotifyPropertyChanged inpc)
			{
				// Do nothing.
				return null;
			}
			
			// The action runs again on each change of the named properties, so visibility follows
			// later PIN type edits.
			return inpc.AddPropertyChangedHandler(
				x => action(),
				propertyNames);
		}
	}
}
