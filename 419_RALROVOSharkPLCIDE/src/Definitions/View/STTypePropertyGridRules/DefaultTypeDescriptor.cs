/*
 * Builds property-grid property definitions and view rules for values of Structured Text types,
 * dispatching on the STLib type: enumerated, BOOL, other elementary, subrange, string or
 * structured. CreateValueProperty over ImageParser.Value reads and writes raw data: a byte for
 * BOOL, integer ticks for time and date kinds, an index for enumerations. The string overload of
 * CreateValueProperty reads and writes ST literal text, parsed and formatted per type. The four
 * public rule factories repeat the same type dispatch with different view-wrapper stacks. They
 * pass elementary and string types to generic overloads through dynamic binding on the property's
 * type argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
using Gettext = RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules
{
    /// <summary>
    /// Match returns false for every type, and TargetEditors reports TargetEditor.NotDefined.
    /// </summary>
    public class DefaultTypeDescriptor : ITypePropertyGridDescriptor
    {
        public TargetEditor TargetEditors
        {
            get { return TargetEditor.NotDefined; }
        }

        public bool Match(RALROVO.SharkPLC.Compiler.STLib.Type basetype)
        {
            // No type is claimed here, whatever basetype is passed.
            return false;
        }

        public RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, RALROVO.SharkPLC.Compiler.STLib.Type basetype, Func<Ttarget, RALROVO.SharkPLC.ImageParser.Value> getter, Action<Ttarget, dynamic, Func<dynamic, RALROVO.SharkPLC.ImageParser.Value, RALROVO.SharkPLC.ImageParser.Value>> setter)
            where Ttarget : class
        {
            // Adapts the typed Value accessors to the object-based ones used internally. Reads
            // pass through SafeUnpackValue, so a null Value becomes null data. Writes hand the
            // caller's setter SafePackValue, so it can rebuild a Value from new data plus the
            // existing Value's type and offset.
            return CreateValuePropertyInternal(propname, basetype, x => SafeUnpackValue(getter((Ttarget) x)), (x, val) => setter((Ttarget) x, val, SafePackValue));
        }
        public RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase CreateValueProperty<Ttarget>(string propname, RALROVO.SharkPLC.Compiler.STLib.Type basetype, Func<Ttarget, string> getter, Action<Ttarget, string> setter) where Ttarget : class
        {
            // The string variant works on ST literal text rather than raw data, so it goes through
            // CreateSTValueProperty.
            return CreateSTValueProperty(propname, basetype, getter, setter);
        }

        /// <summary>
        /// Builds the rules for in-grid editing: every view except the structured one is wrapped in
        /// EditablePropertyViewWrapper. Types that match none of the branches, such as subranges,
        /// return null here.
        /// </summary>
        public SimplePropertyGridRules CreateRules(RALROVO.SharkPLC.Compiler.STLib.Type basetype, PropertyDefinitionBase prop)
        {
            // For an enumeration, the offered options are the names in EnumeratedType.Values, in
            // declaration order.
            if ((basetype as EnumeratedType) != null)
            {
                return new SimplePropertyGridRules<string>
                {
                    OptionGenerator = x => ((EnumeratedType) basetype).Values.Select(v => v.Value),
                    View = new EditablePropertyViewWrapper<string>( new EnumeratedPropertyViewWrapper<string>( new SimplePropertyView<string>(null, null) )),
                };
            }
            else if (basetype == RALROVO.SharkPLC.Compiler.STLib.ElementaryType.Bool)
            {
                // The rule's type argument must match the property's value type. The string-based
                // BOOL property is PropertyDefinitionBase<bool?>, while the raw one is
                // PropertyDefinitionBase<bool>, so both shapes are handled.
                if (prop is PropertyDefinitionBase<bool?>)
                {
                    return new SimplePropertyGridRules<bool?>
                    {
                        OptionGenerator = x => new bool?[] {true, false},
                        View = new EditablePropertyViewWrapper<bool?>(  new EnumeratedPropertyViewWrapper<bool?>(new SimplePropertyView<bool?>(null, null)) )
                    };
                }
                else
                {
                    return new SimplePropertyGridRules<bool>
                    {
                        OptionGenerator = x => new bool[] {true, false},
                        View = new EditablePropertyViewWrapper<bool>(new  EnumeratedPropertyViewWrapper<bool>( new SimplePropertyView<bool>(null, null)))
                    };
                }
            }
            else if ((basetype as ElementaryType) != null || (basetype as StringType) != null)
            {
                // Casting prop to dynamic makes the runtime binder pick the one-argument generic
                // CreateRules<T>, with T inferred from prop's runtime type. prop must therefore be
                // some PropertyDefinitionBase<T>, or binding fails at run time.
                return CreateRules(prop as dynamic);
            }
            else if (BackendHelpers.IsStructured(basetype))
            {
                // Structured values are not edited inline. The view shows a button that opens a
                // dialog, and the second lambda supplies the dialog's title.
                return new SimplePropertyGridRules<string>
                {
                    View = new EditablePropertyViewWrapper<string>(new OpenDialogPropertyViewWrapper<string>(new SimplePropertyView<string>(null, null), (x, rules) =>
                    {
                        var ctx = GlobalContext.LookupManager.GlobalLookup["ActiveDocument"].OfType<ICodeUnitDocument>().FirstOrDefault();
                        // The grid target is unwrapped and its first element is taken as the
                        // ValueModel. With several selected targets only the first is edited, and
                        // a non-ValueModel target makes model null.
                        var model = (SimplePropertyGrid.UnwrapTarget(x)[0] as ValueModel);
                        // The dialog edits the runtime info that RuntimeInfoManager returns for
                        // this controller and variable, using a StructuredValueEditor.
                        return new ViewWrapperDialogLogic<string>(new StructuredValueEditor(Definitions.CodeModel.Service.RuntimeInfoManager.Current.Get(model.Controller, model.VariableModel), model.VariableModel));
                    }, x =>
                    {
                        var model = (SimplePropertyGrid.UnwrapTarget(x)[0] as ValueModel);
                        var vw = new VariableView(model.VariableModel);
                        // The title is the translated "Edit {0}" pattern filled with the
                        // variable's display name from VariableView.
                        return Gettext.SH.Format(Gettext.GT._("Edit {0}"), vw.Name);
                    })),
                };
            }
            else
            {
                // Subranges and any other unhandled types get no rules.
                return null;
            }
        }

        /// <summary>
        /// ST-text variant of CreateRules: views use ResetPropertyViewWrapper. Unlike CreateRules
        /// it has no structured or null branch, so every type other than enumeration and BOOL goes
        /// to the generic overload.
        /// </summary>
        public SimplePropertyGridRules CreateStRules(RALROVO.SharkPLC.Compiler.STLib.Type basetype, PropertyDefinitionBase prop)
        {
            if ((basetype as EnumeratedType) != null)
            {
                return new SimplePropertyGridRules<string>
                {
                    OptionGenerator = x => ((EnumeratedType)basetype).Values.Select(v => v.Value),
                    View = new ResetPropertyViewWrapper<string>(new EnumeratedPropertyViewWrapper<string>(new SimplePropertyView<string>(null, null))),
                };
            }
            else if (basetype == RALROVO.SharkPLC.Compiler.STLib.ElementaryType.Bool)
            {
                if (prop is PropertyDefinitionBase<bool?>)
                {
                    return new SimplePropertyGridRules<bool?>
                    {
                        OptionGenerator = x => new bool?[] { true, false },
                        View = new ResetPropertyViewWrapper<bool?>(new EnumeratedPropertyViewWrapper<bool?>(new SimplePropertyView<bool?>(null, null)))
                    };
                }
                else
                {
                    return new SimplePropertyGridRules<bool>
                    {
                        OptionGenerator = x => new bool[] { true, false },
                        View = new ResetPropertyViewWrapper<bool>(new EnumeratedPropertyViewWrapper<bool>(new SimplePropertyView<bool>(null, null)))
                    };
                }
            }
            else
            {
                // Dynamic binding selects CreateStRules<T> by prop's runtime type, so a prop that
                // is not a PropertyDefinitionBase<T> fails here at run time, not with a null
                // result.
                return CreateStRules(prop as dynamic);
            }
        }

        /// <summary>
        /// Same dispatch as CreateRules but without the EditablePropertyViewWrapper layer:
        /// enumerated and BOOL values get a plain option list, and structured values get only the
        /// dialog wrapper.
        /// </summary>
        public SimplePropertyGridRules CreateDialogRules(RALROVO.SharkPLC.Compiler.STLib.Type basetype, PropertyDefinitionBase prop)
        {
            if ((basetype as EnumeratedType) != null)
            {
                return new SimplePropertyGridRules<string>
                {
                    OptionGenerator = x => ((EnumeratedType)basetype).Values.Select(v => v.Value),
                    View = new EnumeratedPropertyViewWrapper<string>(new SimplePropertyView<string>(null, null)),
                };
            }
            else if (basetype == RALROVO.SharkPLC.Compiler.STLib.ElementaryType.Bool)
            {
                if (prop is PropertyDefinitionBase<bool?>)
                {
                    return new SimplePropertyGridRules<bool?>
                    {
                        OptionGenerator = x => new bool?[] { true, false },
                        View = new EnumeratedPropertyViewWrapper<bool?>(new SimplePropertyView<bool?>(null, null))
                    };
                }
                else
                {
                    return new SimplePropertyGridRules<bool>
                    {
                        OptionGenerator = x => new bool[] { true, false },
                        View = new EnumeratedPropertyViewWrapper<bool>(new SimplePropertyView<bool>(null, null))
                    };
                }
            }
            else if ((basetype as ElementaryType) != null || (basetype as StringType) != null)
            {
                // Resolves at run time to the public generic CreateDialogRules<T>, which returns a
                // bare SimplePropertyView.
                return CreateDialogRules(prop as dynamic);
            }
            else if (BackendHelpers.IsStructured(basetype))
            {
                return new SimplePropertyGridRules<string>
                {
                    View = new OpenDialogPropertyViewWrapper<string>(new SimplePropertyView<string>(null, null), (x, rules) =>
                    {
                        var ctx = GlobalContext.LookupManager.GlobalLookup["ActiveDocument"].OfType<ICodeUnitDocument>().FirstOrDefault();
                        var model = (SimplePropertyGrid.UnwrapTarget(x)[0] as ValueModel);
                        return new ViewWrapperDialogLogic<string>(new StructuredValueEditor(Definitions.CodeModel.Service.RuntimeInfoManager.Current.Get(model.Controller, model.VariableModel), model.VariableModel));
                    }, x =>
                    {
                        var model = (SimplePropertyGrid.UnwrapTarget(x)[0] as ValueModel);
                        var vw = new VariableView(model.VariableModel);
                        return Gettext.SH.Format(Gettext.GT._("Edit {0}"), vw.Name);
                    })
                };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same shape as CreateStRules, including the reset wrappers. The fallback goes to
        /// CreateDialogStRules&lt;T&gt;, which has no editable layer.
        /// </summary>
        public SimplePropertyGridRules CreateDialogStRules(RALROVO.SharkPLC.Compiler.STLib.Type basetype, PropertyDefinitionBase prop)
        {
            if ((basetype as EnumeratedType) != null)
            {
                return new SimplePropertyGridRules<string>
                {
                    OptionGenerator = x => ((EnumeratedType)basetype).Values.Select(v => v.Value),
                    View = new ResetPropertyViewWrapper<string>(new EnumeratedPropertyViewWrapper<string>(new SimplePropertyView<string>(null, null))),
                };
            }
            else if (basetype == RALROVO.SharkPLC.Compiler.STLib.ElementaryType.Bool)
            {
                if (prop is PropertyDefinitionBase<bool?>)
                {
                    return new SimplePropertyGridRules<bool?>
                    {
                        OptionGenerator = x => new bool?[] { true, false },
                        View = new ResetPropertyViewWrapper<bool?>(new EnumeratedPropertyViewWrapper<bool?>(new SimplePropertyView<bool?>(null, null)))
                    };
                }
                else
                {
                    return new SimplePropertyGridRules<bool>
                    {
                        OptionGenerator = x => new bool[] { true, false },
                        View = new ResetPropertyViewWrapper<bool>(new EnumeratedPropertyViewWrapper<bool>(new SimplePropertyView<bool>(null, null)))
                    };
                }
            }
            else
            {
                // Dynamic binding on prop's runtime type; the same PropertyDefinitionBase<T>
                // requirement as in CreateStRules applies.
                return CreateDialogStRules(prop as dynamic);
            }
        }

        /// <summary>
        /// Builds a property over raw data, where the getter yields the unpacked object and the
        /// setter receives the new raw object. Each branch converts between that raw form and the
        /// value type shown in the grid.
        /// </summary>
        private static PropertyDefinitionBase CreateValuePropertyInternal(string propname, RALROVO.SharkPLC.Compiler.STLib.Type basetype, Func<object, object> getter, Action<object, object> setter)
        {
            if (basetype as ElementaryType != null)
            {
                return CreateElementaryValueProperty(propname, getter, setter, (ElementaryType) basetype);
            }
            else if (basetype as EnumeratedType != null)
            {
                // Enumerated values are stored as an integer index into Values and shown as the
                // value's name.
                return new TemporaryPropertyDefinition<string, object>(propname,
                    x =>
                    {
                        int value = SafeGetter<int>(getter, x) ?? 0;
                        // An out-of-range, missing or non-int raw value shows the first name. For
                        // example, with three values and a stored 5, the check fails and Values[0]
                        // is shown, and a null raw value reads as index 0. The getter is invoked
                        // twice on the in-range path.
                        if (value >=0 && value < ((EnumeratedType) basetype).Values.Length)
                            return ((EnumeratedType) basetype).Values[SafeGetter<int>(getter, x) ?? 0].Value;
                        else
                            return ((EnumeratedType) basetype).Values[0].Value;
                    }, (x, value) =>
                    {
                        // Writes the index that GetIndexOf returns for the chosen name, boxed as
                        // int.
                        setter(x, ((EnumeratedType) basetype).GetIndexOf(value));
                    }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)basetype));
            }
            else if (basetype as SubrangeType != null)
            {
                // A subrange is stored like its underlying integral type, so the elementary
                // mapping is reused. No range check against the subrange bounds is made here.
                return CreateElementaryValueProperty(propname, getter, setter, ((SubrangeType) basetype).IntegralType);
            }
            else if (basetype as StringType != null)
            {
                var strType = (StringType)basetype;
                // Text longer than the declared STRING length is cut to fit. With length 10, a
                // 12-character input keeps its first 10 characters. A raw value that is not a
                // string reads as null through SafeGetter2.
                return new TemporaryPropertyDefinition<string, object>(propname, x => SafeGetter2<string>(getter, x), (x, value) => setter(x, (value != null) && value.Length > strType.Length ? value.Remove(strType.Length) : value), LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)basetype));
            }
            else if (BackendHelpers.IsStructured(basetype))
            {
                // Structured values are read-only here. The display text comes from
                // SolutionRules.GetDisplayValue on the target ValueModel rather than from getter,
                // and the setter ignores writes. Non-ValueModel targets display null.
                return new TemporaryPropertyDefinition<string, object>(propname, y => y is ValueModel ? SolutionRules.GetDisplayValue(((ValueModel)y).VariableModel, ((ValueModel)y).Value).Item2 : null, (x, value) => { }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)basetype));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Maps each elementary kind to a grid value type and a raw boxed type. The TIME,
        /// TIME_OF_DAY, DATE and DATE_AND_TIME families are built here, with true passed for the
        /// L-prefixed kinds. Numeric kinds go to the generic helper with a fixed CLR type, and
        /// unlisted kinds return null.
        /// </summary>
        private static PropertyDefinitionBase CreateElementaryValueProperty(string propname, Func<object, object> getter, Action<object, object> setter, ElementaryType type)
        {
            switch (type.Type)
            {
                case ElementaryType.Kind.BOOL:
                    // BOOL is stored as a byte. Any nonzero byte reads as true, a missing or
                    // non-byte value reads as false, and writes store exactly 1 or 0.
                    return new TemporaryPropertyDefinition<bool, object>(propname, x => { byte? val = SafeGetter<byte>(getter, x); return (val == null? 0 : val.Value) != 0; }, (x, value) => { setter(x, value ? (byte) 1 : (byte) 0); }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)type));
                case ElementaryType.Kind.TIME:
                    // Time values are raw long ticks. A missing or non-long value reads as 0
                    // ticks, and a write stores value.Ticks.Value.
                    return new TemporaryPropertyDefinition<TimeValue, object>(propname, x => { long? val = SafeGetter<long>(getter, x); return new TimeValue(val == null? 0 : val.Value, false); }, (x, value) => { setter(x, value.Ticks.Value); }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)type));
                case ElementaryType.Kind.LTIME:
                    return new TemporaryPropertyDefinition<TimeValue, object>(propname, x => { long? val = SafeGetter<long>(getter, x); return new TimeValue(val == null? 0 : val.Value, true); }, (x, value) => { setter(x, value.Ticks.Value); }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)type));
                case ElementaryType.Kind.TIME_OF_DAY:
                    return new TemporaryPropertyDefinition<TimeOfDayValue, object>(propname, x => { long? val = SafeGetter<long>(getter, x); return new TimeOfDayValue(val == null? 0 : val.Value, false); }, (x, value) => { setter(x, value.Ticks.Value); }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)type));
                case ElementaryType.Kind.LTIME_OF_DAY:
                    return new TemporaryPropertyDefinition<TimeOfDayValue, object>(propname, x => { long? val = SafeGetter<long>(getter, x); return new TimeOfDayValue(val == null? 0 : val.Value, true); }, (x, value) => { setter(x, value.Ticks.Value); }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)type));
                case ElementaryType.Kind.DATE:
                    // Unlike the time kinds, a missing date value defaults to the current local
                    // time's ticks (DateTime.Now.Ticks), not 0.
                    return new TemporaryPropertyDefinition<DateValue, object>(propname, x => { long? val = SafeGetter<long>(getter, x); return new DateValue(val == null? DateTime.Now.Ticks : val.Value, false); }, (x, value) => { setter(x, value.Ticks.Value); }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)type));
                case ElementaryType.Kind.LDATE:
                    return new TemporaryPropertyDefinition<DateValue, object>(propname, x => { long? val = SafeGetter<long>(getter, x); return new DateValue(val == null? DateTime.Now.Ticks : val.Value, true); }, (x, value) => { setter(x, value.Ticks.Value); }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)type));
                case ElementaryType.Kind.DATE_AND_TIME:
                    return new TemporaryPropertyDefinition<DateAndTimeValue, object>(propname, x => { long? val = SafeGetter<long>(getter, x); return new DateAndTimeValue(val == null? DateTime.Now.Ticks : val.Value, false); }, (x, value) => { setter(x, value.Ticks.Value); }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)type));
                case ElementaryType.Kind.LDATE_AND_TIME:
                    return new TemporaryPropertyDefinition<DateAndTimeValue, object>(propname, x => { long? val = SafeGetter<long>(getter, x); return new DateAndTimeValue(val == null? DateTime.Now.Ticks : val.Value, true); }, (x, value) => { setter(x, value.Ticks.Value); }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)type));
                case ElementaryType.Kind.BYTE:
                    // BYTE and USINT both map to byte, DWORD and UDINT to uint, WORD and UINT to
                    // ushort, LWORD and ULINT to ulong. The signed kinds map to sbyte, short, int
                    // and long, and the REAL kinds map to float and double.
                    return CreateElementaryValueProperty<byte>(propname, type, getter, setter);
                case ElementaryType.Kind.DINT:
                    return CreateElementaryValueProperty<int>(propname, type, getter, setter);
                case ElementaryType.Kind.DWORD:
                    return CreateElementaryValueProperty<uint>(propname, type, getter, setter);
                case ElementaryType.Kind.INT:
                    return CreateElementaryValueProperty<short>(propname, type, getter, setter);
                case ElementaryType.Kind.LINT:
                    return CreateElementaryValueProperty<long>(propname, type, getter, setter);
                case ElementaryType.Kind.LREAL:
                    return CreateElementaryValueProperty<double>(propname, type, getter, setter);
                case ElementaryType.Kind.LWORD:
                    return CreateElementaryValueProperty<ulong>(propname, type, getter, setter);
                case ElementaryType.Kind.REAL:
                    return CreateElementaryValueProperty<float>(propname, type, getter, setter);
                case ElementaryType.Kind.SINT:
                    return CreateElementaryValueProperty<sbyte>(propname, type, getter, setter);
                case ElementaryType.Kind.UDINT:
                    return CreateElementaryValueProperty<uint>(propname, type, getter, setter);
                case ElementaryType.Kind.UINT:
                    return CreateElementaryValueProperty<ushort>(propname, type, getter, setter);
                case ElementaryType.Kind.ULINT:
                    return CreateElementaryValueProperty<ulong>(propname, type, getter, setter);
                case ElementaryType.Kind.USINT:
                    return CreateElementaryValueProperty<byte>(propname, type, getter, setter);
                case ElementaryType.Kind.WORD:
                    return CreateElementaryValueProperty<ushort>(propname, type, getter, setter);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The is-check in SafeGetter needs the raw object boxed as exactly T. For an INT property
        /// (short), a boxed int reads as new T(), which is 0, just like a missing value. Writes box
        /// the value as T.
        /// </summary>
        private static PropertyDefinitionBase CreateElementaryValueProperty<T>(string propname, ElementaryType type, Func<object, object> getter, Action<object, object> setter) where T : struct
        {
            return new TemporaryPropertyDefinition<T, object>(propname, x => { T? val = SafeGetter<T>(getter, x); return val == null? new T(): val.Value; }, (x, value) => { setter(x, value); }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)type));
        }

        /// <summary>
        /// Returns null both when the getter yields null and when the result is boxed as another
        /// type, so callers can apply their own default.
        /// </summary>
        private static T? SafeGetter<T>(Func<object, object> getter, object target) where T: struct
        {
            var val = getter(target);
            return val is T ? (T?) val : null;
        }

        /// <summary>
        /// Non-nullable counterpart of SafeGetter. A mismatched or null result gives default(T),
        /// which is null for string.
        /// </summary>
        private static T SafeGetter2<T>(Func<object, object> getter, object target)
        {
            var val = getter(target);
            return val is T ? (T) val : default(T);
        }

        /// <summary>
        /// Builds a property over ST literal text. Typed accessors are wrapped as object-based
        /// delegates so the enumeration and string branches can share them. Unlike the raw-data
        /// path, an unhandled type still gets a plain pass-through string property.
        /// </summary>
        private static PropertyDefinitionBase CreateSTValueProperty<Ttarget>(string propname, RALROVO.SharkPLC.Compiler.STLib.Type basetype, Func<Ttarget, string> tgetter, Action<Ttarget, string> tsetter)  where Ttarget : class
        {
            Func<object, string> getter = x => tgetter((Ttarget) x);
            Action<object, string> setter = (x, value) => tsetter((Ttarget) x, value);

            // basetype is replaced by what BackendHelpers.GetTypeBaseType returns before any
            // branch is tested, so the checks below see that type rather than the one passed in.
            basetype = BackendHelpers.GetTypeBaseType(basetype);
            if (basetype as ElementaryType != null)
            {
                return CreateSTValueProperty(propname, (ElementaryType)basetype, getter, setter);
            }
            else if (basetype as EnumeratedType != null)
            {
                // Enumerated literals are typed as TypeName#Value, so the prefix is the escaped
                // canonical type name plus "#". For a type named MODE, "MODE#RUN" is shown as
                // "RUN", and choosing "RUN" stores "MODE#RUN".
                string prefix = ((EnumeratedType)basetype).FullNameIdentifier.CanonicalForm.EscapedValue + "#";
                return new TemporaryPropertyDefinition<string, Ttarget>(propname,
                    (x) => {
                        // Replace removes every occurrence of the prefix, not only a leading one.
                        // A null stored text stays null.
                        return (getter((object) x) != null ? getter((object) x).Replace(prefix,"") : null);
                    }, (x, value) =>
                    {
                         // A null selection is stored as null without the prefix.
                         setter(( object) x, (value == null) ? null : prefix + value);
                    }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)basetype));
            }
            else if (basetype as SubrangeType != null)
            {
                return CreateSTValueProperty(propname,( ( SubrangeType )basetype ).IntegralType, getter,setter);
            }
            else if (basetype as StringType != null)
            {
              // Clearing a string property stores String.Empty, never null. value is already a
              // string, so ToString returns the same text.
              return new TemporaryPropertyDefinition<string, Ttarget>(propname, (x) => { return getter((object) x); }, (x, value) => { setter((object) x, string.IsNullOrEmpty(value) ? String.Empty : value.ToString()); }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)basetype));
            }
            else
            {
                // Any other type, such as a structured one, reads and writes the text unchanged.
                return new TemporaryPropertyDefinition<string, Ttarget>(propname, (x) => { return getter((object) x); }, (x, value) => { setter((object) x, value); }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)basetype));
            }
        }

        /// <summary>
        /// Converts ST literal text for each elementary kind. Null text gives a null value and a
        /// null value is written as null, so an unset literal stays unset on both read and write.
        /// Unlisted kinds return null.
        /// </summary>
        private static PropertyDefinitionBase CreateSTValueProperty<Ttarget>(string propname, ElementaryType type, Func<Ttarget, string> getter, Action<Ttarget, string> setter) where Ttarget : class
        {
            switch (type.Type)
            {
                case ElementaryType.Kind.BOOL:
                    // BOOL text is parsed into bool? through ConvertFromString, and empty or
                    // unparseable text shows as no value.
                    return new TemporaryPropertyDefinition<bool?, Ttarget>(propname, x => Parse<bool>(getter(x)), (x, value) =>
                    {
                        setter(x, Format(value));
                    }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)type));
                case ElementaryType.Kind.TIME:
                    // TIME text is parsed by the TimeValue string constructor. Writes format the
                    // ticks back with TimeToStString, or LTimeToStString for LTIME, rather than
                    // using StringValue.
                    return new TemporaryPropertyDefinition<TimeValue, Ttarget>(propname, x => {var val =  getter(x); return val != null ? new TimeValue(val, false) : null; }, (x, value) =>
                    {
                        setter(x, (value == null) ? null : TimeFormatHelpers.TimeToStString(value.Ticks.Value));
                    }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)type));
                case ElementaryType.Kind.LTIME:
                    return new TemporaryPropertyDefinition<TimeValue, Ttarget>(propname, x => {var val =  getter(x); return val != null ? new TimeValue(val, true) : null; }, (x, value) =>
                    {
                        setter(x, (value == null) ? null : TimeFormatHelpers.LTimeToStString(value.Ticks.Value));
                    }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)type));
                case ElementaryType.Kind.TIME_OF_DAY:
                    return new TemporaryPropertyDefinition<TimeOfDayValue, Ttarget>(propname, x => {var val =  getter(x); return val != null ? new TimeOfDayValue(val, false) : null; }, (x, value) =>
                    {
                        // Time-of-day, date and date-and-time kinds write the value's own
                        // StringValue as the literal.
                        setter(x, (value == null) ? null : value.StringValue);
                    }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)type));
                case ElementaryType.Kind.LTIME_OF_DAY:
                    return new TemporaryPropertyDefinition<TimeOfDayValue, Ttarget>(propname, x => {var val =  getter(x); return val != null ? new TimeOfDayValue(val, true) : null; }, (x, value) =>
                    {
                        setter(x, (value == null) ? null : value.StringValue);
                    }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)type));
                case ElementaryType.Kind.DATE:
                    return new TemporaryPropertyDefinition<DateValue, Ttarget>(propname, x => {var val =  getter(x); return val != null ? new DateValue(val, false) : null; }, (x, value) =>
                    {
                        setter(x, (value == null) ? null : value.StringValue);
                    }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)type));
                case ElementaryType.Kind.LDATE:
                    return new TemporaryPropertyDefinition<DateValue, Ttarget>(propname, x => {var val =  getter(x); return val != null ? new DateValue(val, true) : null; }, (x, value) =>
                    {
                        setter(x, (value == null) ? null : value.StringValue);
                    }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)type));
                case ElementaryType.Kind.DATE_AND_TIME:
                    return new TemporaryPropertyDefinition<DateAndTimeValue, Ttarget>(propname, x => {var val =  getter(x); return val != null ? new DateAndTimeValue(val, false) : null; }, (x, value) =>
                    {
                        setter(x, (value == null) ? null : value.StringValue);
                    }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)type));
                case ElementaryType.Kind.LDATE_AND_TIME:
                    return new TemporaryPropertyDefinition<DateAndTimeValue, Ttarget>(propname, x => {var val =  getter(x); return val != null ? new DateAndTimeValue(val, true) : null; }, (x, value) =>
                    {
                        setter(x, (value == null) ? null : value.StringValue);
                    }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)type));
                // Numeric kinds use the same CLR type mapping as the raw-data path, here as
                // nullable values parsed from text.
                case ElementaryType.Kind.BYTE:
                    return CreateSTValueProperty<byte, Ttarget>(propname, type, getter, setter);
                case ElementaryType.Kind.DINT:
                    return CreateSTValueProperty<int, Ttarget>(propname, type, getter, setter);
                case ElementaryType.Kind.DWORD:
                    return CreateSTValueProperty<uint, Ttarget>(propname, type, getter, setter);
                case ElementaryType.Kind.INT:
                    return CreateSTValueProperty<short, Ttarget>(propname, type, getter, setter);
                case ElementaryType.Kind.LINT:
                    return CreateSTValueProperty<long, Ttarget>(propname, type, getter, setter);
                case ElementaryType.Kind.LREAL:
                    return CreateSTValueProperty<double, Ttarget>(propname, type, getter, setter);
                case ElementaryType.Kind.LWORD:
                    return CreateSTValueProperty<ulong, Ttarget>(propname, type, getter, setter);
                case ElementaryType.Kind.REAL:
                    return CreateSTValueProperty<float, Ttarget>(propname, type, getter, setter);
                case ElementaryType.Kind.SINT:
                    return CreateSTValueProperty<sbyte, Ttarget>(propname, type, getter, setter);
                case ElementaryType.Kind.UDINT:
                    return CreateSTValueProperty<uint, Ttarget>(propname, type, getter, setter);
                case ElementaryType.Kind.UINT:
                    return CreateSTValueProperty<ushort, Ttarget>(propname, type, getter, setter);
                case ElementaryType.Kind.ULINT:
                    return CreateSTValueProperty<ulong, Ttarget>(propname, type, getter, setter);
                case ElementaryType.Kind.USINT:
                    return CreateSTValueProperty<byte, Ttarget>(propname, type, getter, setter);
                case ElementaryType.Kind.WORD:
                    return CreateSTValueProperty<ushort, Ttarget>(propname, type, getter, setter);
                default:
                    return null;
            }
        }

        /// <summary>
        /// A round trip through text: the stored string is parsed to T? for display, and the edited
        /// value is formatted back. Unparseable text shows as empty instead of throwing.
        /// </summary>
        private static PropertyDefinitionBase CreateSTValueProperty<T, Ttarget>(string propname, ElementaryType type, Func<Ttarget, string> getter, Action<Ttarget, string> setter) where T : struct where Ttarget : class
        {
            return new TemporaryPropertyDefinition<T?, Ttarget>(propname, x => Parse<T>(getter(x)), (x, value) => { setter(x, Format(value)); }, LibraryElementReference.Create((RALROVO.SharkPLC.Compiler.STLib.LibraryElement)type));
        }

        /// <summary>
        /// Null or empty text gives null before any conversion is tried.
        /// </summary>
        private static T? Parse<T>(string value) where T: struct
        {
            if (String.IsNullOrEmpty(value))
                return null;

            T val;
            // ConvertFromString reports success; a false result, such as "300" for byte if the
            // conversion rejects it, maps to null rather than a partial value.
            return value.ConvertFromString<T>(out val) ? (T?) val : null;
        }

        /// <summary>
        /// Removes every occurrence of strip, then parses with the given format under the invariant
        /// culture. Overflow and format errors become null, and any other exception from parser
        /// propagates.
        /// </summary>
        private static T? Parse<T>(string value, string strip, string format, Func<string, string, IFormatProvider, T> parser) where T : struct
        {
            if (String.IsNullOrEmpty(value))
                return null;

            try
            {
                // Invariant culture keeps decimal separators and digit forms independent of the
                // user's locale.
                return parser(value.Replace(strip, String.Empty), format, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (OverflowException)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// A null value formats to null, so the setter stores null.
        /// </summary>
        private static string Format<T>(T? value) where T: struct
        {
            if (value == null)
                return null;

            string result;
            // A failed ConvertToString also yields null instead of a partial string.
            return value.Value.ConvertToString(out result) ? result : null;
        }

        /// <summary>
        /// Formats with the given format string under the invariant culture; a null value gives
        /// null.
        /// </summary>
        private static string Format<T>(T? value, string format) where T : struct, IFormattable
        {
            if (value == null)
                return null;

            return value.Value.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The default value formats to null, not to text. For an int, 0 gives null instead of "0".
        /// </summary>
        private static string Format<T>(T value, string format) where T : struct, IFormattable
        {
            if (value.Equals(default(T)))
                return null;

            return value.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Target of the dynamic dispatch in CreateRules: a simple view wrapped so it can be edited
        /// in the grid.
        /// </summary>
        private SimplePropertyGridRules CreateRules<T>(PropertyDefinitionBase<T> prop)
        {
            return new SimplePropertyGridRules<T>
            {
                View = new EditablePropertyViewWrapper<T>(new SimplePropertyView<T>(null, null)),
            };
        }

        /// <summary>
        /// Target of the dynamic dispatch in CreateStRules: the editable view is wrapped again by
        /// ResetPropertyViewWrapper.
        /// </summary>
        private SimplePropertyGridRules CreateStRules<T>(PropertyDefinitionBase<T> prop)
        {
            return new SimplePropertyGridRules<T>
            {
                View = new ResetPropertyViewWrapper<T>(new EditablePropertyViewWrapper<T>(new SimplePropertyView<T>(null, null))),
            };
        }

        /// <summary>
        /// Target of the dynamic dispatch in CreateDialogRules: a bare view with no wrappers.
        /// </summary>
        public SimplePropertyGridRules CreateDialogRules<T>(PropertyDefinitionBase<T> prop)
        {
            return new SimplePropertyGridRules<T>
            {
                View = new SimplePropertyView<T>(null, null),
            };
        }

        /// <summary>
        /// Target of the dynamic dispatch in CreateDialogStRules: identical to
        /// CreateDialogRules&lt;T&gt;.
        /// </summary>
        public SimplePropertyGridRules CreateDialogStRules<T>(PropertyDefinitionBase<T> prop)
        {
            return new SimplePropertyGridRules<T>
            {
                View = new SimplePropertyView<T>(null, null),
            };
        }

        /// <summary>
        /// A null Value reads as null data, which the typed getters turn into their defaults.
        /// </summary>
        private static object SafeUnpackValue(RALROVO.SharkPLC.ImageParser.Value value)
        {
            return value == null ? null : value.Data;
        }

        /// <summary>
        /// Without an existing Value there is no type or offset to reuse, so null is returned.
        /// Otherwise a new Value is made from the new data with the existing type and offset.
        /// </summary>
        private static RALROVO.SharkPLC.ImageParser.Value SafePackValue(dynamic data, RALROVO.SharkPLC.ImageParser.Value existingValue)
        {
            return existingValue == null ? null : RALROVO.SharkPLC.ImageParser.Value.Create(null, existingValue.Type, data, existingValue.Offset);
        }
    }
}
