/*
 * Exposes HMI settings of variables and FBD nodes in the variable browser's property grid. Static
 * fields carry MEF export and metadata attributes that tie each HMI property definition to
 * predicate keys. The exported predicate reads the deferred HMI import flag from a variable model
 * or library element. It also returns a disposable subscription that calls back when that flag
 * changes. The nested generator builds a getter, an undo-aware setter, validation and a view for
 * each HMI property it knows, and returns empty rules for all others.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Hmi.Base.Views;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
using Microsoft.Practices.Composite.Presentation.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
	public static class PropertyGridRulesVariableBrowserHmiBase
	{
		/// <summary>
		/// Key of the HMI import predicate exported below; the metadata attributes further down
		/// list it next to the variable predicates.
		/// </summary>
		public const string HmiImportVariableKey = "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.VariablePredicates.HmiImport";
		/// <summary>
		/// Group name shared by the paired attributes on the formatting string and states mapping
		/// fields; one attribute of each pair uses OR over type predicates, the other uses AND with
		/// the HMI import key.
		/// </summary>
		public const string CommonGroup = "RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.VariablePredicateGroups.CommonGroup";

		//Predicates
		[Export(typeof(VariablePredicate))]
		private static readonly VariablePredicate m_HmiImportVariable = new VariableGenericPredicate(HmiImportVariableKey,
			(vm) => HmiTemporaryProperties.GetHmiImportDeferred(vm),
			(libEl) => HmiTemporaryProperties.GetHmiImportDeferred(libEl),
			(vm, action) => Tuple.Create
			(
				HmiTemporaryProperties.GetHmiImportDeferred(vm),
				(WeakExtensions.AddPropertyChangedHandler<VariableModel>(vm, _ => action(), HmiTemporaryProperties.HmiImport.Name)) as IDisposable
			),
			(libEl, action) => Tuple.Create
			(
				HmiTemporaryProperties.GetHmiImportDeferred(libEl),
				(ApplicationEvents.PropertyChangedEvent.Subscribe(_ => action(), ThreadOption.PublisherThread, args => args.Property == HmiTemporaryProperties.HmiImport && args.Target == libEl)) as IDisposable
			)
		);

		//Variable

		//Variable Int, Real, Bool, String
		[VariablePropertyMetadata(PropertyGridRulesVariableTemporaryProperties.AddToPropertyGridKey, VariablePredicates.AnyVariableKey)]
		private static readonly PropertyDefinitionBase m_HmiImport = HmiTemporaryProperties.HmiImport;

		/// <summary>
		/// HmiUsed lists the any-variable and variable-instance keys.
		/// </summary>
		[VariablePropertyMetadata(PropertyGridRulesVariableTemporaryProperties.AddToPropertyGridKey, VariablePredicates.AnyVariableKey, VariablePredicates.VariableInstanceKey)]
		private static readonly PropertyDefinitionBase m_HmiUsed = HmiTemporaryProperties.HmiUsed;

		/// <summary>
		/// The LCD display name lists the any-variable key together with the HMI import key.
		/// </summary>
		[VariablePropertyMetadata(PropertyGridRulesVariableTemporaryProperties.AddToPropertyGridKey, VariablePredicates.AnyVariableKey, HmiImportVariableKey)]
		private static readonly PropertyDefinitionBase m_DefaultDisplayNameLcd = HmiTemporaryProperties.DefaultDisplayNameLcd;

		/// <summary>
		/// Formatting string pairs the bool, integer, real and enum type keys (OR) with the HMI
		/// import key (AND), both in CommonGroup.
		/// </summary>
		[VariablePropertyMetadata(PropertyGridRulesVariableTemporaryProperties.AddToPropertyGridKey, CommonGroup, PredicateMode.OR, VariablePredicates.BoolTypesKey, VariablePredicates.IntegerTypesKey, VariablePredicates.RealTypesKey, VariablePredicates.EnumTypesKey)]
		[VariablePropertyMetadata(PropertyGridRulesVariableTemporaryProperties.AddToPropertyGridKey, CommonGroup, PredicateMode.AND, HmiImportVariableKey)]
		private static readonly PropertyDefinitionBase n_DefaultFormattingString = HmiTemporaryProperties.DefaultFormattingString;

		/// <summary>
		/// Same pairing as the formatting string, but only bool and integer types are listed.
		/// </summary>
		[VariablePropertyMetadata(PropertyGridRulesVariableTemporaryProperties.AddToPropertyGridKey, CommonGroup, PredicateMode.OR, VariablePredicates.BoolTypesKey,
			VariablePredicates.IntegerTypesKey)]
		[VariablePropertyMetadata(PropertyGridRulesVariableTemporaryProperties.AddToPropertyGridKey, CommonGroup, PredicateMode.AND, HmiImportVariableKey)]
		private static readonly PropertyDefinitionBase m_DefaultStatesMapping = HmiTemporaryProperties.DefaultStatesMapping;

		//Rules generators
		[ItemDefinition]
		[Definition(typeof(VariableModel))]
		[Definition(typeof(FbdNode))]
		private static SimplePropertyGridPart m_ValueEditorRules = new HmiRulesGenerator();

		/// <summary>
		/// Handles HmiImport, DefaultFormattingString, DefaultStatesMapping, DefaultDisplayNameLcd,
		/// HmiUsed, TrueText and FalseText; every setter goes through VariableBrowserUndoHelpers so
		/// grid edits can be undone.
		/// </summary>
		private class HmiRulesGenerator : SimplePropertyGridRulesGenerator
		{
			#region Property generators helpers

			/// <summary>
			/// Resets by writing PropertyDefinitionBase.UnsetValue through the undo helper, so a
			/// reset is itself an undoable change.
			/// </summary>
			private Action<object> CreateResetPropertyDelegate<T>(PropertyDefinitionBase<T> prop)
			{
				return (obj) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(prop, obj, PropertyDefinitionBase.UnsetValue);
			}

			/// <summary>
			/// Always true, so each property that uses it stays editable regardless of the target.
			/// </summary>
			private static bool CommonWritabilityPredicate(object obj) => true;

			/// <summary>
			/// Returns null for every property, so none of these rules gets a sensitivity
			/// subscription.
			/// </summary>
			private static Func<object, Action, IDisposable> CreateSensitivityDelegate(PropertyDefinitionBase prop)
			{
				return null;
			}

			/// <summary>
			/// Tries in order: an STLib Type, an FbdNode's variable type, a Variable, then a
			/// VariableModel; returns null for anything else. Example: an FbdNode whose
			/// GetVariableType is null but whose VariableRef points to a Variable yields that
			/// Variable's Type.
			/// </summary>
			private static Type ResolveStType(object propertyGridTarget)
			{
				Type result = propertyGridTarget as Type;
				if (result != null)
				{
					return result;
				}

				FbdNode fbdNode = propertyGridTarget as FbdNode;
				if (fbdNode != null)
				{
					Type typeOfFbdNode = fbdNode.GetVariableType();
					if (typeOfFbdNode != null)
					{
						return typeOfFbdNode;
					}
					else if (fbdNode.VariableRef != null)
					{
						// Replaces the target with the referenced element, so the Variable and
						// VariableModel checks below examine it instead of the node.
						propertyGridTarget = fbdNode.VariableRef.Element;
					}
				}

				Variable variable = propertyGridTarget as Variable;
				if (variable != null)
				{
					return variable.Type;
				}

				VariableModel variableModel = propertyGridTarget as VariableModel;
				if (variableModel != null)
				{
					// The 'as' cast gives null when the model's Type is not an STLib Type.
					return variableModel.Type as Type;
				}

				return null;
			}
			#endregion

			/// <summary>
			/// Compares prop against each known definition in turn and returns the first matching
			/// rules object.
			/// </summary>
			protected override SimplePropertyGridRules GenerateRulesFor<T>(PropertyDefinitionBase<T> prop, object targetSource, object target)
			{
				if (prop.Equals(HmiTemporaryProperties.HmiImport))	//Variable
				{
					// HmiImport is read through the deferred getter, the same one the exported
					// predicate uses, and edited with a plain editable bool view.
					return new SimplePropertyGridRules<bool>()
					{
						WriteabilityPredicate = CommonWritabilityPredicate,
						Getter = obj => HmiTemporaryProperties.GetHmiImportDeferred(obj),
						Setter = (obj, value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(HmiTemporaryProperties.HmiImport, obj, value),
						Sensitivity = CreateSensitivityDelegate(HmiTemporaryProperties.HmiImport),
						View = new EditablePropertyViewWrapper<bool>(new SimplePropertyView<bool>(null, null))
					};
				}

				if (prop.Equals(HmiTemporaryProperties.DefaultFormattingString))	//Variable Bool, Integer, Real, Enum
				{
					return new SimplePropertyGridRules<string>()
					{
						WriteabilityPredicate = CommonWritabilityPredicate,
						Getter = HmiTemporaryProperties.DefaultFormattingString.Get,
						Setter = (obj, value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(HmiTemporaryProperties.DefaultFormattingString, obj, value),
						Sensitivity = CreateSensitivityDelegate(HmiTemporaryProperties.DefaultFormattingString),
						Validation = (obj, val) =>
						{
							// A null, empty or whitespace-only value passes without error.
							if (string.IsNullOrWhiteSpace(val))
							{
								return null;
							}

							// Trimmed first, so surrounding spaces do not fail the character
							// check. Example: " ##.## " passes, "#.#.#" fails on the decimal mark,
							// and "0.00" fails on the allowed characters.
							val = val.Trim();
							char[] ValidChars = { '#', '.' };
							if (val.All(c => ValidChars.Contains(c)))
							{
								if (val.Where(c => c == '.').Count() > 1)
								{
									return new Exception(GT._("More than one decimal mark is not allowed."));
								}
								// Only strings made of '#' and '.' reach the shared validator; a
								// warning result becomes a WarningException and any other result
								// becomes an Exception.
								var error = LanguageTextsValidator.Current.Validate(val, prop, new object[] { obj });
								if (error == null)
								{
									return null;
								}
								if (error.IsWarning)
								{
									return new System.ComponentModel.WarningException(error.GetErrorMessage());
								}
								return new Exception(error.GetErrorMessage());
							}
							return new Exception(GT._("Only \"#\" and \".\" characters are allowed."));
						},
						View = new ResetPropertyViewWrapper<string>(new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(null, null)), CreateResetPropertyDelegate(HmiTemporaryProperties.DefaultFormattingString))
					};
				}

				if (prop.Equals(HmiTemporaryProperties.DefaultStatesMapping))	//Variable Bool, Integer
				{
					return new SimplePropertyGridRules<StateMappings>()
					{
						WriteabilityPredicate = CommonWritabilityPredicate,
						Getter = HmiTemporaryProperties.DefaultStatesMapping.Get,
						Setter = (obj, value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(HmiTemporaryProperties.DefaultStatesMapping, obj, value),
						Sensitivity = CreateSensitivityDelegate(HmiTemporaryProperties.DefaultStatesMapping),
						View = new ResetPropertyViewWrapper<StateMappings>(
							new OpenDialogPropertyViewWrapper<StateMappings>(
								new SimplePropertyView<StateMappings>(target, prop), true,
								dialogFactory: (x, rules) =>
								{
									// The mapping shown in the dialog is the first non-null one
									// among the selected objects.
									var propBaseObjects = SimplePropertyGrid.UnwrapTarget(x);

									// Find the right state mappings
									StateMappings mapping = propBaseObjects
										.Select(ut => HmiTemporaryProperties.DefaultStatesMapping.Get(ut))
										.Where(val => val != null)
										.FirstOrDefault();
									// Collects the distinct STLib types of the selection, dropping
									// objects whose type cannot be resolved.
									var typeSource = propBaseObjects
										.Select(ut => PropertyGridRulesVariableBrowserHmiBase.HmiRulesGenerator.ResolveStType(ut))
										.OfType<Type>()
										.Distinct()
										.ToArray();

									var numberRanges = new List<TypeNumberRangeInfo>();
									bool boolSourceType = false;
									bool tpgSourceType = false;
									// A single bool or TPG type in the selection sets its flag; a
									// number range is gathered from each type that reports one.
									foreach (Type type in typeSource)
									{
										boolSourceType = boolSourceType || type.IsBoolVariableType();
										tpgSourceType = tpgSourceType || type.IsTPG();
										TypeNumberRangeInfo numberInfo;
										if (type.TryGetNumberRangeInfo(out numberInfo))
										{
											numberRanges.Add(numberInfo);
										}
									}

									// TPG sources allow only Value mappings; every other case
									// allows Value and Mask.
									StateMappingType[] specificationIds = tpgSourceType ? new StateMappingType[] { StateMappingType.Value }
										: new StateMappingType[] { StateMappingType.Value, StateMappingType.Mask };
									// Default and unknown value entries are hidden when any
									// selected type is bool or TPG.
									return new StateMappingsDialog(mapping, numberRanges,
											  specificationIds, null,
											  isDefaultValueVisible: !boolSourceType && !tpgSourceType,
											  isUnknownValueVisible: !boolSourceType && !tpgSourceType);
								},
								onResult: (obj, rules, result) =>
								{
									// A single change context wraps the loop; each selected
									// object keeps its own undo record within that one change.
									using (new RALROVO.ApplicationModel.Infrastructure.ChangeContext(prop.Name))
									{
										// The same dialog result is written to every selected
										// object.
										foreach (var propBaseObject in SimplePropertyGrid.UnwrapTarget(obj))
										{
											VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(HmiTemporaryProperties.DefaultStatesMapping, propBaseObject, result);
										}
									}
								},
								onCancel: (obj, rules) => { },
								title: GT._("States mapping"), okButtonLabel: null, cancelButtonLabel: null
							),
							CreateResetPropertyDelegate(HmiTemporaryProperties.DefaultStatesMapping)
						)
					};
				}

				if (prop.Equals(HmiTemporaryProperties.DefaultDisplayNameLcd))	//Variable
				{
					return new SimplePropertyGridRules<string>()
					{
						WriteabilityPredicate = CommonWritabilityPredicate,
						Getter = HmiTemporaryProperties.DefaultDisplayNameLcd.Get,
						Setter = (obj, value) => VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(HmiTemporaryProperties.DefaultDisplayNameLcd, obj, value),
						Sensitivity = CreateSensitivityDelegate(HmiTemporaryProperties.DefaultDisplayNameLcd),
						Validation = (obj, val) =>
						{
							// Only null skips validation; an empty string is still passed to the
							// validator, unlike the formatting string.
							if (val == null)
							{
								return null;
							}
							var error = LanguageTextsValidator.Current.Validate(val, prop, new object[] { obj });
							if (error == null)
							{
								return null;
							}
							if (error.IsWarning)
							{
								return new System.ComponentModel.WarningException(error.GetErrorMessage());
							}
							return new Exception(error.GetErrorMessage());
						},
						View = new ResetPropertyViewWrapper<string>(new OpenDialogPropertyViewWrapper<string, Tuple<bool, Func<string, string>>>(new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(target, prop)), true,
								dialogFactory: (x, rules) =>
								{
									// The initial text is the first non-null LCD name in the
									// selection; only non-empty full paths are passed as target
									// names.
									var propBaseObjects = SimplePropertyGrid.UnwrapTarget(x);
									string value = propBaseObjects
										.Select(ut => HmiTemporaryProperties.DefaultDisplayNameLcd.Get(ut))
										.Where(val => val != null)
										.FirstOrDefault();
									IEnumerable<string> targetNames = propBaseObjects
										.Select(ut => NamesGenerator.GetFullPath(ut))
										.Where(str => !string.IsNullOrEmpty(str));
									// The dialog receives 1 when more than one object is selected,
									// otherwise 0.
									bool topUsed = propBaseObjects.Length > 1;
									return LanguageTextsDialog.Create(value, targetNames, (topUsed) ? 1 : 0, null);
								},
								onResult: (obj, rules, result)
									=> {
										using (new ApplicationModel.Infrastructure.ChangeContext(HmiTemporaryProperties.DefaultDisplayNameLcd.Name))
										{
											// When Item1 is true, Item2(null) gives one value,
											// which is set on obj as passed in without unwrapping.
											// Otherwise each unwrapped object gets Item2 of its
											// own full path. Objects with an empty path are left
											// unchanged.
											if (result.Item1)
											{
												VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(HmiTemporaryProperties.DefaultDisplayNameLcd, obj, result.Item2(null));
											}
											else
											{
												foreach (object propBaseObject in SimplePropertyGrid.UnwrapTarget(obj))
												{
													var name = NamesGenerator.GetFullPath(propBaseObject);
													if (!string.IsNullOrEmpty(name))
													{
														result.Item2(name);
														VariableBrowserUndoHelpers.SetPropertyWithUndoRedoAction(HmiTemporaryProperties.DefaultDisplayNameLcd, propBaseObject, result.Item2(name));
													}
												}
											}
										}
									},
								onCancel: (obj, rules) => { },
								title: GT._("LCD name language texts")
							),
							CreateResetPropertyDelegate(HmiTemporaryProperties.DefaultDisplayNameLcd)
						)
					};
				}

				if (prop.Equals(HmiTemporaryProperties.HmiUsed))	//Variable
				{
					// Read-only; the bool value is shown as the string "True" or "False", and both
					// strings are offered as options.
					return new SimplePropertyGridRules<string>()
					{
						Getter = obj => HmiTemporaryProperties.HmiUsed.Get(obj) ? "True" : "False",
						WriteabilityPredicate = obj => false,
						OptionGenerator = obj => new string[] { "True", "False" },
						Sensitivity = CreateSensitivityDelegate(HmiTemporaryProperties.HmiUsed),
						View = new SimplePropertyView<string>(null, null)
					};
				}

				// TrueText is read-only here; there is no setter and no validation.
				if (prop.Equals(HmiTemporaryProperties.TrueText))	//Variable Bool
				{
					return new SimplePropertyGridRules<string>()
					{
						Getter = HmiTemporaryProperties.TrueText.Get,
						WriteabilityPredicate = obj => false,
						Sensitivity = CreateSensitivityDelegate(HmiTemporaryProperties.TrueText),
						View = new SimplePropertyView<string>(null, null)
					};
				}
				// FalseText is read-only as well, with the same shape as TrueText.
				if (prop.Equals(HmiTemporaryProperties.FalseText))	//Variable Bool
				{
					return new SimplePropertyGridRules<string>()
					{
						Getter = HmiTemporaryProperties.FalseText.Get,
						WriteabilityPredicate = obj => false,
						Sensitivity = CreateSensitivityDelegate(HmiTemporaryProperties.FalseText),
						View = new SimplePropertyView<string>(null, null)
					};
				}

				// Properties not matched above get empty rules from the base class.
				return SimplePropertyGridRulesGenerator.EmptyRules<T>();
			}
		}
	}
}
