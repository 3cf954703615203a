/*
 * Builds the property-grid entries and view rules used to show and edit values of ST types,
 * choosing the behavior by the kind of the type: elementary, enumerated, subrange, string or
 * structured. Two property families exist. The raw-value path unwraps `Value.Data` into a typed
 * CLR value and hands new data back to the caller together with `SafePackValue`. The literal path
 * parses ST literal strings into typed, nullable values and formats them back on write. Four rule
 * builders pick editor views per type kind, and elementary and string types go through dynamic
 * dispatch to generic overloads keyed on the property's runtime value type.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using SH = RALROVO.Core.Gettext.SH;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
	/// <summary>
	/// Type descriptor with no type match of its own; it supplies the default property and rule
	/// construction for every ST type kind handled below.
	/// </summary>
	public class DefaultStTypeDescriptor : IStTypePropertyGridDescriptor
	{
		/// <summary>
		/// Reports no particular target editor.
		/// </summary>
		public TargetEditor TargetEditors => TargetEditor.NotDefined;
		/// <summary>
		/// Never claims a type, since it always returns false.
		/// </summary>
		public bool Match(Type basetype) { return false; }

		/// <summary>
		/// Raw-value path: the getter unwraps the `Value` to its `Data`, and the setter hands the
		/// caller new data plus `SafePackValue`, which rebuilds a `Value` from that data.
		/// </summary>
		public PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, Type basetype, Func<Ttarget, Value> getter, Action<Ttarget,object,Func<object,Value,Value>> setter)
			where Ttarget : class
		{
			// The grid passes targets as `object`, so each call casts to `Ttarget`; a target of
			// another type throws `InvalidCastException`.
			return CreateValuePropertyInternal(propname, basetype, x => SafeUnpackValue(getter((Ttarget)x)), (x, val) => setter((Ttarget)x, val, SafePackValue));
		}

		/// <summary>
		/// Literal path: the caller stores the value as an ST literal string, and the returned
		/// property converts it to and from a typed value.
		/// </summary>
		public PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, Type basetype, Func<Ttarget, string> getter, Action<Ttarget, string> setter) where Ttarget : class
		{
			return CreateSTValueProperty(propname, basetype, getter, setter);
		}

		/// <summary>
		/// Order of checks matters: enumerated first, then BOOL ahead of the general elementary
		/// branch so it gets a true/false dropdown instead of a free text editor. Types matching no
		/// branch return null.
		/// </summary>
		public SimplePropertyGridRules CreateRules(Type basetype, PropertyDefinitionBase prop)
		{
			if (basetype is EnumeratedType)
			{
				return new SimplePropertyGridRules<string>
				{
					OptionGenerator = x => ((EnumeratedType) basetype).Values.Select(v => v.Value),
					View = new EditablePropertyViewWrapper<string>(new EnumeratedPropertyViewWrapper<string>(new SimplePropertyView<string>(null, null)))
				};
			}

			if (basetype == ElementaryType.Bool)
			{
				// The literal path builds BOOL properties as `bool?` and the raw-value path builds
				// them as `bool`, so the rules must match the property's generic type.
				if (prop is PropertyDefinitionBase<bool?>)
				{
					return new SimplePropertyGridRules<bool?>
					{
						OptionGenerator = x => new bool?[] { true, false },
						View = new EditablePropertyViewWrapper<bool?>(new EnumeratedPropertyViewWrapper<bool?>(new SimplePropertyView<bool?>(null, null)))
					};
				}

				return new SimplePropertyGridRules<bool>
				{
					OptionGenerator = x => new[] { true, false },
					View = new EditablePropertyViewWrapper<bool>(new EnumeratedPropertyViewWrapper<bool>(new SimplePropertyView<bool>(null, null)))
				};
			}

			// Subrange types do not reach this branch, so they fall through to the structured
			// check or to null.
			if (basetype is ElementaryType || basetype is StringType)
			{
				// The `dynamic` cast picks `CreateRules<T>` from the property's runtime
				// `PropertyDefinitionBase<T>` type, so T matches the property's value type.
				return this.CreateRules((dynamic)prop);
			}

			// Structured values are edited as a whole in a dialog rather than inline; the grid
			// cell only shows the display text.
			if (basetype.IsStructured())
			{
				return new SimplePropertyGridRules<string>
				{
					WriteabilityPredicate = x => ((object[])SimplePropertyGrid.UnwrapTarget(x))[0] is VariableRuntimeInfo,
					View = new EditablePropertyViewWrapper<string>(new OpenDialogPropertyViewWrapper<string>(new SimplePropertyView<string>(null, null), (x, rules) =>
					{
						var activeDocument = GlobalContext.LookupManager.GlobalLookup["ActiveDocument"].OfType<ICodeUnitDocument>().FirstOrDefault();

						// The dialog edits the runtime variable together with its resolved model,
						// so both are handed to `StructuredValueEditor`.
						var variableValue = ((object[])SimplePropertyGrid.UnwrapTarget(x))[0] as VariableRuntimeInfo;
						var variableModel = variableValue.ResolveVariableModel();
						return new ViewWrapperDialogLogic<string>(new StructuredValueEditor(variableValue, variableModel));
					}, x => { var variableModel = (((object[])SimplePropertyGrid.UnwrapTarget(x))[0] as VariableRuntimeInfo).ResolveVariableModel(); return SH.Format(GT._("Edit {0}"), variableModel?.FieldName ?? String.Empty); }))
				};
			}

			return null;
		}

		/// <summary>
		/// Same type dispatch as `CreateRules`, but each view can be wrapped in a reset wrapper.
		/// The property's `HidePropertyViewResetWrapper` metadata suppresses that wrapper.
		/// </summary>
		public SimplePropertyGridRules CreateStRules(Type basetype, PropertyDefinitionBase prop)
		{
			var shouldHideResetWrapper = MetadataPropertiesDebug.HidePropertyViewResetWrapper.Get(prop);
			if (basetype is EnumeratedType)
			{
				return new SimplePropertyGridRules<string>
				{
					OptionGenerator = x => ((EnumeratedType)basetype).Values.Select(v => v.Value),
					View = GetEnumeratedPropertyViewForStRules<string>(shouldHideResetWrapper)
				};
			}

			if (basetype == ElementaryType.Bool)
			{
				if (prop is PropertyDefinitionBase<bool?>)
				{
					return new SimplePropertyGridRules<bool?>
					{
						OptionGenerator = x => new bool?[] { true, false },
						View = GetEnumeratedPropertyViewForStRules<bool?>(shouldHideResetWrapper)
					};
				}

				return new SimplePropertyGridRules<bool>
				{
					OptionGenerator = x => new[] { true, false },
					View = GetEnumeratedPropertyViewForStRules<bool>(shouldHideResetWrapper)
				};
			}

			// Every type other than enumerated and BOOL, structured ones included, goes to the
			// generic `CreateStRules<T>`. So this method returns a rule whenever `prop` is a
			// `PropertyDefinitionBase<T>`.
			var rules = this.CreateStRules((dynamic)prop, shouldHideResetWrapper);
			return rules;
		}

		/// <summary>
		/// Dialog variant of `CreateRules`: the same type dispatch, but the views have no editable
		/// wrapper, and the structured branch has no writeability predicate.
		/// </summary>
		public SimplePropertyGridRules CreateDialogRules(Type basetype, PropertyDefinitionBase prop)
		{
			if (basetype is EnumeratedType)
			{
				return new SimplePropertyGridRules<string>
				{
					OptionGenerator = x => ((EnumeratedType)basetype).Values.Select(v => v.Value),
					View = new EnumeratedPropertyViewWrapper<string>(new SimplePropertyView<string>(null, null)),
				};
			}

			if (basetype == ElementaryType.Bool)
			{
				if (prop is PropertyDefinitionBase<bool?>)
				{
					return new SimplePropertyGridRules<bool?>
					{
						OptionGenerator = x => new bool?[] { true, false },
						View = new EnumeratedPropertyViewWrapper<bool?>(new SimplePropertyView<bool?>(null, null))
					};
				}

				return new SimplePropertyGridRules<bool>
				{
					OptionGenerator = x => new[] { true, false },
					View = new EnumeratedPropertyViewWrapper<bool>(new SimplePropertyView<bool>(null, null))
				};
			}

			if (basetype is ElementaryType || basetype is StringType)
			{
				return this.CreateDialogRules((dynamic)prop);
			}

			// Structured values open `StructuredValueEditor` from inside the dialog, as in
			// `CreateRules`.
			if (basetype.IsStructured())
			{
				return new SimplePropertyGridRules<string>
				{
					View = new OpenDialogPropertyViewWrapper<string>(new SimplePropertyView<string>(null, null), (x, rules) =>
					{
						var activeDocument = GlobalContext.LookupManager.GlobalLookup["ActiveDocument"].OfType<ICodeUnitDocument>().FirstOrDefault();

						var variableValue = ((object[])SimplePropertyGrid.UnwrapTarget(x))[0] as VariableRuntimeInfo;
						var variableModel = variableValue.ResolveVariableModel();
						return new ViewWrapperDialogLogic<string>(new StructuredValueEditor(variableValue, variableModel));
					}, x => { throw new Exception(); })
				};
			}

			return null;
		}

		/// <summary>
		/// Dialog variant for literal properties: enumerated and BOOL views sit in a reset wrapper
		/// around an enumerated wrapper with no inner view. Structured and other types not listed
		/// return null.
		/// </summary>
		public SimplePropertyGridRules CreateDialogStRules(Type basetype, PropertyDefinitionBase prop)
		{
			if (basetype is EnumeratedType)
			{
				return new SimplePropertyGridRules<string>
				{
					OptionGenerator = x => ((EnumeratedType)basetype).Values.Select(v => v.Value),
					View = new ResetPropertyViewWrapper<string>(
						new EnumeratedPropertyViewWrapper<string>(null))
				};
			}

			if (basetype == ElementaryType.Bool)
			{
				if (prop is PropertyDefinitionBase<bool?>)
				{
					return new SimplePropertyGridRules<bool?>
					{
						OptionGenerator = x => new bool?[] { true, false },
						View = new ResetPropertyViewWrapper<bool?>(
							new EnumeratedPropertyViewWrapper<bool?>(null))
					};
				}

				return new SimplePropertyGridRules<bool>
				{
					OptionGenerator = x => new[] { true, false },
					View	= new ResetPropertyViewWrapper<bool>(
						new EnumeratedPropertyViewWrapper<bool>(null))
				};
			}

			if (basetype is ElementaryType || basetype is StringType)
			{
				// Dispatches on the runtime generic type of `prop` to `CreateDialogStRules<T>`.
				return this.CreateDialogStRules((dynamic)prop);
			}

			return null;
		}

		/// <summary>
		/// Builds a typed property over raw stored data by the kind of `basetype`. Subranges reuse
		/// their integral type, and any kind not handled returns null.
		/// </summary>
		private static PropertyDefinitionBase CreateValuePropertyInternal(string propname, Type basetype, Func<object, object> getter, Action<object, object> setter)
		{
			if (basetype is ElementaryType)
			{
				return CreateElementaryValueProperty(propname, getter, setter, (ElementaryType)basetype);
			}

			if (basetype is EnumeratedType)
			{
				// Enumerated data is stored as an integer index into `Values`, and the grid shows
				// the matching enumerator text.
				return new TemporaryPropertyDefinition<string, object>(
					propname,
					x =>
					{
						// A missing or non-int value counts as index 0. An index outside the range
						// also shows the first enumerator: with 3 values, index 5 displays
						// `Values[0].Value`.
						var index = SafeGetter<int>(getter, x) ?? 0;
						if (index >= 0 && index < ((EnumeratedType)basetype).Values.Length)
						{
							return ((EnumeratedType)basetype).Values[SafeGetter<int>(getter, x) ?? 0].Value;
						}

						return ((EnumeratedType)basetype).Values[0].Value;
					},
					(x, value) => setter(x, ((EnumeratedType)basetype).GetIndexOf(value)),
					LibraryElementReference.Create((LibraryElement)basetype)
				);
			}

			if (basetype is SubrangeType)
			{
				return CreateElementaryValueProperty(propname, getter, setter, ((SubrangeType)basetype).IntegralType);
			}

			if (basetype is StringType)
			{
				// Strings longer than the declared length are cut on write. With length 10, a
				// 12-character input keeps its first 10 characters, and null passes through
				// unchanged.
				var stringType = (StringType)(basetype as StringType);
				return new TemporaryPropertyDefinition<string, object>(
					propname,
					x => SafeGetter2<string>(getter, x),
					(x, value) => setter(
						x, 
						value != null && value.Length > stringType.Length
							? value.Remove(stringType.Length)
							: value),
					LibraryElementReference.Create((LibraryElement)basetype)
				);
			}

			if (basetype.IsStructured())
			{
				// Structured values are read-only here: the setter ignores input, and the getter
				// shows the display text only when the target is a `VariableRuntimeInfo`,
				// otherwise null.
				return new TemporaryPropertyDefinition<string, object>(
					propname,
					x =>
					{
						if (!(x is VariableRuntimeInfo variableValue))
							return null;

						return SolutionRules.GetDisplayValue(basetype, variableValue.Value).Item2;
					},
					(x, value) => { },
					LibraryElementReference.Create((LibraryElement)basetype)
				);
			}

			return null;
		}

		/// <summary>
		/// Maps each elementary kind to the CLR type its raw data is stored as. Kinds not listed
		/// return null.
		/// </summary>
		private static PropertyDefinitionBase CreateElementaryValueProperty(string propname, Func<object, object> getter, Action<object, object> setter, ElementaryType type)
		{
			switch (type.Type)
			{
				case ElementaryType.Kind.BOOL:
					// BOOL data is stored as a byte: any nonzero byte reads as true, and writes
					// store 1 or 0.
					return new TemporaryPropertyDefinition<bool, object>(
						propname,
						x => (SafeGetter<byte>(getter, x) ?? 0) != 0,
						(x, value) => setter(x, value ? (byte)1 : (byte)0),
						LibraryElementReference.Create((LibraryElement)type));
				case ElementaryType.Kind.TIME:
					// Time-like kinds are stored as a long tick count; the second constructor
					// argument is true only for the L-prefixed variants. Missing data reads as 0
					// ticks.
					return new TemporaryPropertyDefinition<TimeValue, object>(
						propname,
						x => new TimeValue(SafeGetter<long>(getter, x) ?? default(long), false),
						(x, value) => setter(x, value.Ticks.Value),
						LibraryElementReference.Create((LibraryElement)type));
				case ElementaryType.Kind.LTIME:
					return new TemporaryPropertyDefinition<TimeValue, object>(
						propname,
						x => new TimeValue(SafeGetter<long>(getter, x) ?? default(long), true),
						(x, value) => setter(x, value.Ticks.Value),
						LibraryElementReference.Create((LibraryElement)type));
				case ElementaryType.Kind.TIMEOFDAY:
					return new TemporaryPropertyDefinition<TimeOfDayValue, object>(
						propname,
						x => new TimeOfDayValue(SafeGetter<long>(getter, x) ?? default(long), false),
						(x, value) => setter(x, value.Ticks.Value),
						LibraryElementReference.Create((LibraryElement)type));
				case ElementaryType.Kind.LTIMEOFDAY:
					return new TemporaryPropertyDefinition<TimeOfDayValue, object>(
						propname,
						x => new TimeOfDayValue(SafeGetter<long>(getter, x) ?? default(long), true),
						(x, value) => setter(x, value.Ticks.Value),
						LibraryElementReference.Create((LibraryElement)type));
				case ElementaryType.Kind.DATE:
					// Unlike the time kinds, a missing date value defaults to the current time's
					// ticks instead of 0.
					return new TemporaryPropertyDefinition<DateValue, object>(
						propname,
						x => new DateValue(SafeGetter<long>(getter, x) ?? DateTime.Now.Ticks, false),
						(x, value) => setter(x, value.Ticks.Value),
						LibraryElementReference.Create((LibraryElement)type));
				case ElementaryType.Kind.LDATE:
					return new TemporaryPropertyDefinition<DateValue, object>(
						propname,
						x => new DateValue(SafeGetter<long>(getter, x) ?? DateTime.Now.Ticks, true),
						(x, value) => setter(x, value.Ticks.Value),
						LibraryElementReference.Create((LibraryElement)type));
				case ElementaryType.Kind.DT:
					return new TemporaryPropertyDefinition<DateAndTimeValue, object>(
						propname,
						x => new DateAndTimeValue(SafeGetter<long>(getter, x) ?? DateTime.Now.Ticks, false),
						(x, value) => setter(x, value.Ticks.Value),
						LibraryElementReference.Create((LibraryElement)type));
				case ElementaryType.Kind.LDT:
					return new TemporaryPropertyDefinition<DateAndTimeValue, object>(
						propname,
						x => new DateAndTimeValue(SafeGetter<long>(getter, x) ?? DateTime.Now.Ticks, true),
						(x, value) => setter(x, value.Ticks.Value),
						LibraryElementReference.Create((LibraryElement)type));

				// Integer and real kinds map to CLR types of the same size and signedness; several
				// ST kinds share one CLR type, such as DWORD and UDINT both using `UInt32`.
				case ElementaryType.Kind.BYTE:
					return CreateElementaryValueProperty<Byte>(propname, type, getter, setter);
				case ElementaryType.Kind.DINT:
					return CreateElementaryValueProperty<Int32>(propname, type, getter, setter);
				case ElementaryType.Kind.DWORD:
					return CreateElementaryValueProperty<UInt32>(propname, type, getter, setter);
				case ElementaryType.Kind.INT:
					return CreateElementaryValueProperty<Int16>(propname, type, getter, setter);
				case ElementaryType.Kind.LINT:
					return CreateElementaryValueProperty<Int64>(propname, type, getter, setter);
				case ElementaryType.Kind.LREAL:
					return CreateElementaryValueProperty<Double>(propname, type, getter, setter);
				case ElementaryType.Kind.LWORD:
					return CreateElementaryValueProperty<UInt64>(propname, type, getter, setter);
				case ElementaryType.Kind.REAL:
					return CreateElementaryValueProperty<Single>(propname, type, getter, setter);
				case ElementaryType.Kind.SINT:
					return CreateElementaryValueProperty<SByte>(propname, type, getter, setter);
				case ElementaryType.Kind.UDINT:
					return CreateElementaryValueProperty<UInt32>(propname, type, getter, setter);
				case ElementaryType.Kind.UINT:
					return CreateElementaryValueProperty<UInt16>(propname, type, getter, setter);
				case ElementaryType.Kind.ULINT:
					return CreateElementaryValueProperty<UInt64>(propname, type, getter, setter);
				case ElementaryType.Kind.USINT:
					return CreateElementaryValueProperty<Byte>(propname, type, getter, setter);
				case ElementaryType.Kind.WORD:
					return CreateElementaryValueProperty<UInt16>(propname, type, getter, setter);
			}

			return null;
		}

		/// <summary>
		/// Generic numeric property. Stored data whose boxed type is not exactly T reads as
		/// `default(T)`, so a boxed `Int32` under an `Int16` property shows 0.
		/// </summary>
		private static PropertyDefinitionBase CreateElementaryValueProperty<T>(string propname, ElementaryType type, Func<object, object> getter, Action<object, object> setter) where T : struct
		{
			return new TemporaryPropertyDefinition<T, object>(
				propname,
				x => SafeGetter2<T>(getter, x),
				(x, value) => setter(x, value),
				LibraryElementReference.Create((LibraryElement)type));
		}

		/// <summary>
		/// Literal-path builder. The type is first reduced with `GetTypeBaseType`, so derived or
		/// aliased types are handled by the kind they rest on.
		/// </summary>
		private static PropertyDefinitionBase CreateSTValueProperty<Ttarget>(string propname, Type basetype, Func<Ttarget, string> tgetter, Action<Ttarget, string> tsetter)
			where Ttarget : class
		{
			Func<object, string> getter = x => tgetter((Ttarget)x);
			Action<object, string> setter = (x, value) => tsetter((Ttarget)x, value);
			basetype = basetype.GetTypeBaseType();
			if (basetype is ElementaryType)
			{
				return CreateSTValueProperty(propname, (ElementaryType)basetype, getter, setter);
			}

			if (basetype is EnumeratedType)
			{
				// Enumerated literals are stored with a type-qualified prefix "<escaped type
				// name>#". The getter strips it for display and the setter adds it back, and null
				// stays null both ways.
				var prefix = ((IIdentifier)((EnumeratedType)basetype).FullNameIdentifier.CanonicalForm).EscapedValue + "#";
				return new TemporaryPropertyDefinition<string, Ttarget>(
					propname,
					x => getter(x)?.Replace(prefix, ""),
					(Ttarget x, string value) => setter(x, value == null ? null : prefix + value),
					LibraryElementReference.Create((LibraryElement)basetype)
				);
			}

			// Subranges are edited as literals of their integral type.
			if (basetype is SubrangeType)
			{
				return CreateSTValueProperty(propname, ((SubrangeType)basetype).IntegralType, getter, setter);
			}
			if (basetype is StringType)
			{
				// Null or empty input is stored as an empty string, never as null.
				return new TemporaryPropertyDefinition<string, Ttarget>(
					propname,
					x => getter(x),
					(x, value) => setter(x, string.IsNullOrEmpty(value) ? string.Empty : (value.ToString())),
					LibraryElementReference.Create((LibraryElement)basetype));
			}
			
			// Any other kind keeps the literal text unchanged in both directions.
			return new TemporaryPropertyDefinition<string, Ttarget>(
				propname,
				x => getter(x),
				(x, value) => setter(x, value),
				LibraryElementReference.Create((LibraryElement)basetype));
		}

		/// <summary>
		/// Maps each elementary kind to a typed nullable editor value over the ST literal string.
		/// Kinds not listed return null.
		/// </summary>
		private static PropertyDefinitionBase CreateSTValueProperty<Ttarget>(string propname, ElementaryType type, Func<Ttarget, string> getter, Action<Ttarget, string> setter) 
			where Ttarget : class
		{
			switch (type.Type)
			{
				// BOOL literals are parsed to `bool?`, so an empty or unparsable literal shows as
				// no value.
				case ElementaryType.Kind.BOOL:
					return new TemporaryPropertyDefinition<bool?, Ttarget>(
						propname,
						x => Parse<bool>(getter(x)),
						(x, value) => setter(x, Format(value)),
						LibraryElementReference.Create((LibraryElement)type));
				case ElementaryType.Kind.TIME:
					return new TemporaryPropertyDefinition<TimeValue, Ttarget>(
						propname,
						x =>
						{
							// A null literal shows as no value; otherwise the literal is parsed by
							// the value type's string constructor, with the flag set for the
							// L-prefixed variant.
							var literal = getter(x);
							return literal == null ? null : new TimeValue(literal, false);
						},
						(x, value) => setter(x, value == null ? null : TimeFormatHelpers.TimeToStString(value.Ticks.Value)),
						LibraryElementReference.Create((LibraryElement)type));
				case ElementaryType.Kind.LTIME:
					return new TemporaryPropertyDefinition<TimeValue, Ttarget>(
						propname,
						x =>
						{
							var literal = getter(x);
							return literal == null ? null : new TimeValue(literal, true);
						},
						(x, value) => setter(x, value == null ? null : TimeFormatHelpers.LTimeToStString(value.Ticks.Value)),
						LibraryElementReference.Create((LibraryElement)type));
				case ElementaryType.Kind.TIMEOFDAY:
					return new TemporaryPropertyDefinition<TimeOfDayValue, Ttarget>(
						propname,
						x =>
						{
							var literal = getter(x);
							return literal == null ? null : new TimeOfDayValue(literal, false);
						},
						(x, value) => setter(x, value == null ? null : value.StringValue),
						LibraryElementReference.Create((LibraryElement)type));
				case ElementaryType.Kind.LTIMEOFDAY:
					return new TemporaryPropertyDefinition<TimeOfDayValue, Ttarget>(
						propname,
						x =>
						{
							var literal = getter(x);
							return literal == null ? null : new TimeOfDayValue(literal, true);
						},
						(x, value) => setter(x, value == null ? null : value.StringValue),
						LibraryElementReference.Create((LibraryElement)type));
				case ElementaryType.Kind.DATE:
					return new TemporaryPropertyDefinition<DateValue, Ttarget>(
						propname,
						x =>
						{
							var literal = getter(x);
							return literal == null ? null : new DateValue(literal, false);
						},
						(x, value) => setter(x, value == null ? null : value.StringValue),
						LibraryElementReference.Create((LibraryElement)type));
				case ElementaryType.Kind.LDATE:
					return new TemporaryPropertyDefinition<DateValue, Ttarget>(
						propname,
						x =>
						{
							var literal = getter(x);
							return literal == null ? null : new DateValue(literal, true);
						},
						(x, value) => setter(x, value == null ? null : value.StringValue),
						LibraryElementReference.Create((LibraryElement)type));
				case ElementaryType.Kind.DT:
					return new TemporaryPropertyDefinition<DateAndTimeValue, Ttarget>(
						propname,
						x =>
						{
							var literal = getter(x);
							return literal == null ? null : new DateAndTimeValue(literal, false);
						},
						(x, value) => setter(x, value == null ? null : value.StringValue),
						LibraryElementReference.Create((LibraryElement)type));
				case ElementaryType.Kind.LDT:
					return new TemporaryPropertyDefinition<DateAndTimeValue, Ttarget>(
						propname,
						x =>
						{
							var literal = getter(x);
							return literal == null ? null : new DateAndTimeValue(literal, true);
						},
						(x, value) => setter(x, value == null ? null : value.StringValue),
						LibraryElementReference.Create((LibraryElement)type));

				// Numeric literals use the same CLR type mapping as the raw-value path, but as
				// nullable values.
				case ElementaryType.Kind.BYTE:
					return CreateSTValueProperty<Byte, Ttarget>(propname, type, getter, setter);
				case ElementaryType.Kind.DINT:
					return CreateSTValueProperty<Int32, Ttarget>(propname, type, getter, setter);
				case ElementaryType.Kind.DWORD:
					return CreateSTValueProperty<UInt32, Ttarget>(propname, type, getter, setter);
				case ElementaryType.Kind.INT:
					return CreateSTValueProperty<Int16, Ttarget>(propname, type, getter, setter);
				case ElementaryType.Kind.LINT:
					return CreateSTValueProperty<Int64, Ttarget>(propname, type, getter, setter);
				case ElementaryType.Kind.LREAL:
					return CreateSTValueProperty<Double, Ttarget>(propname, type, getter, setter);
				case ElementaryType.Kind.LWORD:
					return CreateSTValueProperty<UInt64, Ttarget>(propname, type, getter, setter);
				case ElementaryType.Kind.REAL:
					return CreateSTValueProperty<Single, Ttarget>(propname, type, getter, setter);
				case ElementaryType.Kind.SINT:
					return CreateSTValueProperty<SByte, Ttarget>(propname, type, getter, setter);
				case ElementaryType.Kind.UDINT:
					return CreateSTValueProperty<UInt32, Ttarget>(propname, type, getter, setter);
				case ElementaryType.Kind.UINT:
					return CreateSTValueProperty<UInt16, Ttarget>(propname, type, getter, setter);
				case ElementaryType.Kind.ULINT:
					return CreateSTValueProperty<UInt64, Ttarget>(propname, type, getter, setter);
				case ElementaryType.Kind.USINT:
					return CreateSTValueProperty<Byte, Ttarget>(propname, type, getter, setter);
				case ElementaryType.Kind.WORD:
					return CreateSTValueProperty<UInt16, Ttarget>(propname, type, getter, setter);
			}

			return null;
		}

		/// <summary>
		/// The value type is `T?`, so an empty literal shows as blank rather than 0, and clearing
		/// the cell writes null.
		/// </summary>
		private static PropertyDefinitionBase CreateSTValueProperty<T, Ttarget>(string propname, ElementaryType type, Func<Ttarget, string> getter, Action<Ttarget, string> setter)
			where T : struct where Ttarget : class
		{
			return new TemporaryPropertyDefinition<T?, Ttarget>(
				propname,
				x => Parse<T>(getter(x)),
				(x, value) => setter(x, Format(value)),
				LibraryElementReference.Create((LibraryElement)type));
		}
		
		/// <summary>
		/// Returns null both for an empty literal and for one that `ConvertFromString` cannot
		/// convert, so a bad literal shows as blank.
		/// </summary>
		private static T? Parse<T>(string value) where T : struct
		{
			if (String.IsNullOrEmpty(value))
			{
				return null;
			}

			if (value.ConvertFromString(out T result))
			{
				return result;
			}

			return null;
		}

		/// <summary>
		/// Removes every occurrence of `strip` before parsing with the invariant culture. Overflow
		/// and format errors give null, and other exceptions propagate.
		/// </summary>
		private static T? Parse<T>(string value, string strip, string format, Func<string, string, IFormatProvider, T> parser) where T : struct
		{
			if (String.IsNullOrEmpty(value))
			{
				return new T?();
			}

			try
			{
				return new T?(parser(value.Replace(strip, String.Empty), format, CultureInfo.InvariantCulture));
			}
			catch (OverflowException) { }
			catch (FormatException) { }
			return new T?();
		}

		/// <summary>
		/// No value formats to null, and a value that `ConvertToString` cannot convert also gives
		/// null.
		/// </summary>
		private static string Format<T>(T? value) where T : struct
		{
			if (!value.HasValue)
			{
				return null;
			}

			if (value.Value.ConvertToString(out string result))
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Formats with the invariant culture so the text does not depend on the user's locale.
		/// </summary>
		private static string Format<T>(T? value, string format) where T : struct, IFormattable
		{
			if (!value.HasValue)
			{
				return null;
			}
			return value.Value.ToString(format, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The type's default value is treated as empty: 0 formats to null, not "0".
		/// </summary>
		private static string Format<T>(T value, string format) where T : struct, IFormattable
		{
			if (value.Equals(default(T)))
			{
				return null;
			}
			return value.ToString(format, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Generic target of the dynamic dispatch in `CreateRules`: a plain editable view for the
		/// property's value type.
		/// </summary>
		private SimplePropertyGridRules CreateRules<T>(PropertyDefinitionBase<T> prop)
		{

			return new SimplePropertyGridRules<T>
			{
				View = new EditablePropertyViewWrapper<T>(new SimplePropertyView<T>(null, null), null)
			};
			
		}

		/// <summary>
		/// Generic target of `CreateStRules`, with the reset wrapper decided by the metadata flag.
		/// </summary>
		private SimplePropertyGridRules CreateStRules<T>(PropertyDefinitionBase<T> prop, bool shouldHideResetWrapper)
		{
			return new SimplePropertyGridRules<T>
			{
				View = GetEditablePropertyViewForStRules<T>(shouldHideResetWrapper),
			};
		}

		/// <summary>
		/// Plain view with no wrappers, used from `CreateDialogRules`.
		/// </summary>
		public SimplePropertyGridRules CreateDialogRules<T>(PropertyDefinitionBase<T> prop)
		{
			return new SimplePropertyGridRules<T>
			{
				View = new SimplePropertyView<T>(null, null)
			};
		}

		/// <summary>
		/// Plain view with no wrappers, used from `CreateDialogStRules`.
		/// </summary>
		public SimplePropertyGridRules CreateDialogStRules<T>(PropertyDefinitionBase<T> prop)
		{
			return new SimplePropertyGridRules<T>
			{
				View = new SimplePropertyView<T>(null, null)
			};
		}

		/// <summary>
		/// The reset wrapper goes outside the editable wrapper and is left out when
		/// `withoutResetWrapper` is true.
		/// </summary>
		private static SimplePropertyView<T> GetEditablePropertyViewForStRules<T>(Boolean withoutResetWrapper)
		{
			var editablePropertyView = new EditablePropertyViewWrapper<T>(new SimplePropertyView<T>(null, null), null);

			if (withoutResetWrapper)
				return editablePropertyView;

			return new ResetPropertyViewWrapper<T>(editablePropertyView);
		}

		/// <summary>
		/// Same layering as the editable view, but around an enumerated dropdown view.
		/// </summary>
		private static SimplePropertyView<T> GetEnumeratedPropertyViewForStRules<T>(Boolean withoutResetWrapper)
		{
			var enumeratedPropertyView = new EnumeratedPropertyViewWrapper<T>(new SimplePropertyView<T>(null, null));

			if (withoutResetWrapper)
				return enumeratedPropertyView;

			return new ResetPropertyViewWrapper<T>(enumeratedPropertyView);
		}

		/// <summary>
		/// A null `Value` unwraps to null data.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static object SafeUnpackValue(Value value)
			=> value?.Data;

		/// <summary>
		/// Rebuilds a `Value` that keeps the existing value's data type section and offset with the
		/// new data. When there is no existing value, the result is null.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static Value SafePackValue(object data, Value existingValue)
			=> existingValue != null
				? Value.Create(null, existingValue.Type.Unwrap<DataTypeSection>(), data, existingValue.Offset)
				: null;

		/// <summary>
		/// Unboxing needs the exact type, so a boxed value of any other type, or null, gives null
		/// instead of throwing.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static T? SafeGetter<T>(Func<object, object> getter, object target) where T : struct 
		{
			var res = getter(target);
			return res is T ? (T)res : default(T?);
		}

		/// <summary>
		/// Like `SafeGetter`, but a mismatch gives `default(T)`: null for strings and 0 for
		/// numbers.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static T SafeGetter2<T>(Func<object, object> getter, object target)
		{
			var res = getter(target);
			return res is T ? (T)res : default(T);
		}
	}
}
