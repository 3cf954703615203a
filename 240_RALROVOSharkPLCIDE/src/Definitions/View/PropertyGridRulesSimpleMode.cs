/*
 * Supplies property-grid rules for data-point properties in simple mode through two generators
 * derived from SimplePropertyGridRulesGenerator. For each property, GenerateRulesFor either builds
 * custom rules or falls back to EmptyRules. BasicRulesGenerator shows the four generated-variable
 * properties only while GenerateVariables is on. SpecificRulesGenerator adds getters, setters,
 * option lists, validation and view stacks for the target project, the name set, the mapping
 * definitions and the array length. Several of these rules watch the GenerateVariables flag
 * through weak PropertyChanged bindings, so the grid updates when that flag changes.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.View
{
	using System;
	using System.ComponentModel;
	using System.Linq;
	using RALROVO.ApplicationModel.Infrastructure;
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using RALROVO.ApplicationModel.View.SimplePropertyGrid;
	using RALROVO.Core.Extensions;
	using RALROVO.Core.Utility;
	using RALROVO.SharkPLC.Compiler.Utilities;
	using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
	using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
	using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
	using RALROVO.SharkPLC.IDE.Views;
	using RALROVO.SharkPLC.IDE.Views.CodeModel;
	using RALROVO.SharkPLC.IDE.Views.SolutionModel;
	using RALROVO.SharkPLC.IDE.Definitions.View;
	using RALROVO.Core.Gettext;
	using static RALROVO.SharkPLC.Compiler.STLib.Library;

	static class PropertyGridRulesSimpleMode
	{

		/// <summary>
		/// Controls only visibility; every property outside the four generated-variable ones gets
		/// empty rules.
		/// </summary>
		public class BasicRulesGenerator : SimplePropertyGridRulesGenerator
		{
			protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
			{
				// Properties are matched by Equals against the static definitions, so a property
				// not listed here falls through to the empty rules.
				if (prop.Equals(DataPointPropertiesSimpleMode.GeneratedVariablesTargetProject) ||
					prop.Equals(DataPointPropertiesSimpleMode.GeneratedVariable) ||
					prop.Equals(DataPointPropertiesSimpleMode.GeneratedVariablesNameSet) ||
					prop.Equals(DataPointPropertiesSimpleMode.GenerateVariablesRetain))
				{
					// Sensitivity weakly binds to PropertyChanged for the GenerateVariables name,
					// so the grid re-evaluates visibility when that flag flips.
					return new SimplePropertyGridRules<T>
					{
						VisibilityPredicate = x =>
						{
							// Returns the item's GenerateVariables flag, so these fields are
							// hidden whenever generation is off.
							return DataPointPropertiesSimpleMode.GenerateVariables.Get(x);
						},
						Sensitivity = (WrappedItem, action) => EventWeakBinding.Create((INotifyPropertyChanged)WrappedItem, x => action(), DataPointPropertiesSimpleMode.GenerateVariables.Name)
					};
				}
				return SimplePropertyGridRulesGenerator.EmptyRules<T>();
			}
		}

		public class SpecificRulesGenerator : SimplePropertyGridRulesGenerator
		{
			protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
			{
				// Wraps the stored project in an ItemView; the option list comes from the
				// executable project selector, unwrapping each DeferredReferenceWeak<Item> to its
				// Element and rewrapping it through GetRef.
				if (prop.Equals(DataPointPropertiesSimpleMode.GeneratedVariablesTargetProject))
				{
					return new SimplePropertyGridRules<ItemView>
					{
						Getter = x =>
						{
							// A null project maps to a null view, which leaves the selection
							// empty.
							if (DataPointPropertiesSimpleMode.GeneratedVariablesTargetProject.Get(x) != null)
							{
								return new ItemView(DataPointPropertiesSimpleMode.GeneratedVariablesTargetProject.Get(x));
							}
							else
							{
								return null;
							}
						},
						Setter = (x, value) => DataPointPropertiesSimpleMode.GeneratedVariablesTargetProject.Set(x, value.WrappedItem),
						OptionGenerator = x => RALROVO.ApplicationModel.ViewHelpers.Wrap<ItemView, Item>(SelectorViewFactory.ExecutableProjectSelector, xx => ((DeferredReferenceWeak<Item>)xx.WrappedItem).Element, xx => new ItemView(xx.GetRef())).FilteredItems,
						View = new EnumeratedPropertyViewWrapper<ItemView>(new SimplePropertyView<ItemView>(null, null))
					};
				}
				else if (prop.Equals(DataPointPropertiesSimpleMode.GeneratedVariablesNameSet))
				{
					var gridRules = new SimplePropertyGridRules<string>();
					// Stacks the views from the inside out: a plain view, made editable, then
					// given a reset action.
					gridRules.View = new ResetPropertyViewWrapper<string>(new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop)));
					gridRules.Validation = (t, value) =>
					{
						var ret = true;
						// Special characters are rejected before any uniqueness check runs.
						if ((CanonicalIdentifier.Create(value)).ContainsSpecialCharacters)
						{
							return new Exception(GT._("Variable should not contain special characters."));
						}
						string autoGenNameFormat = SolutionModelRulesDataPointSimpleMode.AutoGenNameFormat(((Item)t).Parent.GetName(),value);
						// The value fails if any descendant of the parent stores a non-empty name
						// set that is canonically equal to it.
						foreach (Item item in ((Item)((Item)t).Parent).Descendants().OfType<Item>())
						{
							var propValue = item.Get(DataPointPropertiesSimpleMode.GeneratedVariablesNameSet);
							if (!string.IsNullOrEmpty(propValue) && ((CanonicalIdentifier)CanonicalIdentifier.Create(propValue)).Equals(CanonicalIdentifier.Create(value)))
							{
								ret = false;
								break;
							}
						}
						// A null return means the value is valid; it must pass both the sibling
						// scan and the namespace check.
						if (ret && VariableHelpers.IsVariableNameUnique(autoGenNameFormat, new RALROVO.SharkPLC.Compiler.STLib.LibraryElement[] { BaseLibrary.DefaultNamespace }))
						{
							return null;
						}

						return new Exception(GT._("Variable with the same name already exists."));
					};

					gridRules.Setter = (x, value) =>
					{
						// An empty value runs the Reset command from the "reset" view, if one is
						// found and can execute, instead of storing an empty string.
						if (string.IsNullOrEmpty(value))
						{
							var resetCommand = (((SimplePropertyView<string>)gridRules.View).AllViews["reset"].Commands.OfType<RoutedCommandModel<object>>().Where(c => c.Command == RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Reset).FirstOrDefault());
							if (resetCommand != null && resetCommand.CanExecute(null))
							{
								resetCommand.Execute(null);
							}
						}
						else
						{
							((SimplePropertyView<string>)gridRules.View).Property.Set(x, value);
						}
					};
					return gridRules;
				}
				else if (prop.Equals(DataPointProperties.MappingDefinition) ||
						 prop.Equals(DataPointProperties.RevMappingDefinition))
				{
					// Mapping is writable only while generation is off both on this item and on
					// its couple target, if there is one.
					return new SimplePropertyGridRules<LibraryElementView>
					{
						WriteabilityPredicate = x => !DataPointPropertiesSimpleMode.GenerateVariables.Get(targetSource) && (DataPointPropertiesSimpleMode.CoupleReferenceProperty.Get(targetSource).Target == null || !DataPointPropertiesSimpleMode.GenerateVariables.Get(DataPointPropertiesSimpleMode.CoupleReferenceProperty.Get(targetSource).Target)),
						Sensitivity = (WrappedItem, action) => EventWeakBinding.Create((INotifyPropertyChanged)targetSource, x => action(), DataPointPropertiesSimpleMode.GenerateVariables.Name),
						Setter = (x, value) =>
						{
							// Both mapping definitions receive the same single-element array
							// holding the escaped full name, so setting either keeps them equal; a
							// null value unsets both.
							DataPointProperties.MappingDefinition.Set(x, value == null ? PropertyDefinitionBase.UnsetValue : new string[] { ((DeferredReference)value.WrappedItem).GetFullNameEscaped() });
							DataPointProperties.RevMappingDefinition.Set(x, value == null ? PropertyDefinitionBase.UnsetValue : new string[] { ((DeferredReference)value.WrappedItem).GetFullNameEscaped() });
						},
						View = new ResetPropertyViewWrapper<LibraryElementView>(new EditablePropertyViewWrapper<LibraryElementView>(new SuggestionsPropertyViewWrapper<LibraryElementView>(new SimplePropertyView<LibraryElementView>(target, prop), SelectorViewFactory.GlobalVariableViewSelector)), x =>
						{
							// The reset action clears both definitions together.
							DataPointProperties.MappingDefinition.Set(x, PropertyDefinitionBase.UnsetValue);
							DataPointProperties.RevMappingDefinition.Set(x, PropertyDefinitionBase.UnsetValue);
						}),
					};
				}
				else if (prop.Equals(DataPointProperties.ArrayTypeLength))
				{
					return new SimplePropertyGridRules<uint>
					{
						View = new EditablePropertyViewWrapper<uint>(new SimplePropertyView<uint>(target, prop)),
						Validation = (t, value) =>
						{
							// Zero is the only rejected value; because the type is uint, negative
							// lengths cannot occur.
							if (value == 0)
							{
								return new System.ApplicationException(GT._("Value must be greater than zero."));
							}

							return null;
						}
					};
				}
				// The fallback for every property not handled above.
				return SimplePropertyGridRulesGenerator.EmptyRules<T>();
			}
		}
	}
}
