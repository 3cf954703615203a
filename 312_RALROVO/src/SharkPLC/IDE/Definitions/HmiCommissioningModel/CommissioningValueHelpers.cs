/*
 * Turns commissioning value segments into property-grid editing rules and display text, and maps
 * primitive types to ST elementary types. GenerateRules picks a dispatcher by the segment's base
 * type. Enums are dispatched on their underlying primitive type and edited by state name. Other
 * primitives are edited directly, with booleans offered as a true/false choice. Both dispatchers
 * read through the given property, write back a clone of the current Value carrying the new data,
 * and refresh when the segment raises PropertyChanged for Value. TryStType uses a third dispatcher
 * to map the CLR type behind a primitive to an ST elementary type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;

#nullable enable

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel;

public static class CommissioningValueHelpers
{
    // (chosen; the callers named them as the solution rules' texts, which no part has): the value cell's
    // text for a value that can't be shown and for a value not read yet
    private static readonly string ValueProcessingErrorMessage = RALROVO.Core.Gettext.GT._("<value error>");
    private static readonly string NoValueErrorMessage = RALROVO.Core.Gettext.GT._("<no value>");

    /// <summary>
    /// Returns whether the value can be shown, plus the cell text. No type and no value gives
    /// (false, null). A value without a type gives the value-error text, and a type without a value
    /// gives the no-value text. Only when both are present is the value's own Format result
    /// returned with true.
    /// </summary>
    public static (bool Valid, string? Text ) GetDisplayValue(ITypeDefinition? type, Value? value)
    {
        if (type is null)
        {
            if (value is null)
            {
                return (false, null);
            }
            return (false, ValueProcessingErrorMessage);
        }

        if (value is null)
        {
            return (false, NoValueErrorMessage);
        }

        return (true, value.Format());
    }

    /// <summary>
    /// One instance is shared by every segment: reading returns the segment's Value, but setting
    /// assigns ValueToWrite rather than Value.
    /// </summary>
    private static readonly TemporaryPropertyDefinition<Value, ICommissioningValueSegment> m_GenericValueProperty =
        new("Temporary.Commissioning.Value", x => x.Value, (x, value) => x.ValueToWrite = value);

    /// <summary>
    /// Hands out the shared property only when the segment's base type is an IPrimitiveType; a null
    /// segment or any other base type returns false with a null property.
    /// </summary>
    public static bool TryGetGenericValueProperty(ICommissioningValueSegment? segment,
                                                  out PropertyDefinitionBase<Value>? property)
    {
        if (segment?.Type.GetBaseType() is not IPrimitiveType)
        {
            property = null;
            return false;
        }

        property = m_GenericValueProperty;
        return true;
    }

    /// <summary>
    /// Enum types are checked before primitive ones, so an enum is always edited through state
    /// names. A base type that is neither throws ArgumentException.
    /// </summary>
    public static SimplePropertyGridRules[] GenerateRules(ICommissioningValueSegment segment, PropertyDefinitionBase<Value> property)
    {
        ITypeDefinition type = segment.Type.GetBaseType();

        if (type is IEnumType enumType)
        {
            var generator = new EnumRulesGenerator
            {
                _enumType = enumType,
                _target = segment,
                _property = property
            };
            // The dispatch runs on the enum's underlying primitive type, so TClrType in the
            // generator is the storage type of the enum's values; this cast throws if
            // UnderlyingType is not an IPrimitiveType.
            return ((IPrimitiveType)enumType.UnderlyingType).DispatchTo<EnumRulesGenerator, SimplePropertyGridRules[]>(ref generator);
        }

        if (type is IPrimitiveType primitiveType)
        {
            var generator = new RulesGenerator
            {
                _property = property,
                _target = segment
            };
            return primitiveType.DispatchTo<RulesGenerator, SimplePropertyGridRules[]>(ref generator);
        }

        throw new ArgumentException("Type");
    }

    /// <summary>
    /// Builds the rule pair for a non-enum primitive segment; its fields are set before it is
    /// handed to DispatchTo by ref.
    /// </summary>
    private struct RulesGenerator : IPrimitiveTypeDispatcher<SimplePropertyGridRules[]>
    {
        public PropertyDefinitionBase<Value> _property;
        public ICommissioningValueSegment _target;

        public SimplePropertyGridRules[] Dispatch<TClrType>(IPrimitiveType<TClrType> type) where TClrType : unmanaged
        {
            // Lambdas inside a struct cannot capture this, so the property is copied into a local
            // that the getter and setter close over.
            PropertyDefinitionBase<Value> ValueProperty = _property;

            if (typeof(TClrType) == typeof(bool))
            {
                return new SimplePropertyGridRules[]
                {
                    new CommonWrappingRules<object>(),
                    new SimplePropertyGridRules<bool>
                    {
                        Getter = target =>
                        {
                            Value value = ValueProperty.Get(target);

                            // A missing Value, or data that is not a boxed true, reads as false.
                            return value?.Data is true;
                        },
                        Setter = (target, value) =>
                        {
                            Value? v = ValueProperty.Get(target);

                            // With no current Value there is nothing to clone, so the edit is
                            // dropped.
                            if (v is null)
                            {
                                return;
                            }

                            ValueProperty.Set(target, v.CloneWithNewData(value));
                        },
                        OptionGenerator = x => new[]
                        {
                            true,
                            false
                        },
                        Sensitivity = (target, action) => (target as INotifyPropertyChanged)
                            .AddPropertyChangedHandler(
                                _ =>
                                {
                                    // The grid's action runs on PropertyChanged for the segment's
                                    // Value only, so the cell refreshes when a new value arrives.
                                    action();
                                },
                                nameof(ICommissioningValueSegment.Value)),
                        View = new EditablePropertyViewWrapper<bool>(
                            new EnumeratedPropertyViewWrapper<bool>(
                                new SimplePropertyView<bool>(_target, _property)))
                    }
                };
            }

            // Every other primitive gets the same getter, setter and refresh wiring, but no
            // OptionGenerator and no enumerated view wrapper.
            return
            [
                new CommonWrappingRules<TClrType>(),
                new SimplePropertyGridRules<TClrType>
                {
                    Getter = target =>
                    {
                        Value value = ValueProperty.Get(target);

                        if (value is null)
                        {
                            return default;
                        }

                        // The boxed data is unboxed directly as TClrType, so Data is expected to
                        // hold exactly that type.
                        return Unsafe.Unbox<TClrType>(value.Data)!;
                    },
                    Setter = (target, value) =>
                    {
                        Value? v = ValueProperty.Get(target);

                        if (v is null)
                        {
                            return;
                        }

                        // The edit is written as a clone of the current Value carrying the new
                        // data; with the shared property this lands in ValueToWrite.
                        ValueProperty.Set(
                            target,
                            v.CloneWithNewData(value));
                    },
                    Sensitivity = (target, action) => (target as INotifyPropertyChanged)
                        .AddPropertyChangedHandler(
                            _ =>
                            {
                                action();
                            },
                            nameof(ICommissioningValueSegment.Value)),
                    View = new EditablePropertyViewWrapper<TClrType>(
                        new SimplePropertyView<TClrType>(_target, _property))
                }
            ];
        }
    }

    /// <summary>
    /// Builds string-typed rules for enums, translating between the stored number and the state
    /// name in both directions.
    /// </summary>
    private struct EnumRulesGenerator : IPrimitiveTypeDispatcher<SimplePropertyGridRules[]>
    {
        public PropertyDefinitionBase<Value> _property;
        public ICommissioningValueSegment _target;
        public IEnumType _enumType;

        public SimplePropertyGridRules[] Dispatch<TClrType>(IPrimitiveType<TClrType> type) where TClrType : unmanaged
        {
            PropertyDefinitionBase<Value> ValueProperty = _property;

            // Built once per call and shared by the closures: value-to-name for display,
            // name-to-value for edits.
            Dictionary<TClrType, string> byValue = new();
            Dictionary<string, TClrType> byName = new();

            foreach (EnumState item in _enumType.GetStateDescriptions())
            {
                // Each state's decimal value is converted to the enum's storage type with
                // SaturatingCast. Two states ending up with the same value, or sharing a name,
                // make Dictionary.Add throw ArgumentException.
                TClrType value = item.DecimalValue.SaturatingCast<TClrType>();
                byValue.Add(value, item.Name);
                byName.Add(item.Name, value);
            }

            return
            [
                new CommonWrappingRules<string>(),
                new SimplePropertyGridRules<string>
                {
                    Getter = target =>
                    {
                        Value value = ValueProperty.Get(target);

                        if (value is null)
                        {
                            // A missing value shows as an empty string here, unlike
                            // GetDisplayValue, which returns the no-value text.
                            return string.Empty;
                        }

                        TClrType temp = Unsafe.Unbox<TClrType>(value.Data)!;

                        // A stored number that matches no state shows the value-error text instead
                        // of the number.
                        if (!byValue.TryGetValue(temp, out string? name))
                        {
                            return ValueProcessingErrorMessage;
                        }

                        return name;
                    },
                    Setter = (target, value) =>
                    {
                        Value? v = ValueProperty.Get(target);

                        if (v is null)
                        {
                            return;
                        }

                        // A name not in the map is ignored and the value stays unchanged.
                        if (!byName.TryGetValue(value, out TClrType local))
                        {
                            return;
                        }

                        ValueProperty.Set(
                            target,
                            v.CloneWithNewData(local));
                    },
                    OptionGenerator = _ => byName.Keys,
                    Sensitivity = (target, action) => (target as INotifyPropertyChanged)
                        .AddPropertyChangedHandler(
                            _ =>
                            {
                                action();
                            },
                            nameof(ICommissioningValueSegment.Value)),
                    View = new EditablePropertyViewWrapper<string>(
                        new EnumeratedPropertyViewWrapper<string>(
                            new SimplePropertyView<string>(_target, _property)))
                }
            ];
        }
    }

    /// <summary>
    /// The dispatcher holds no state; it lives in a static field because DispatchTo takes it by
    /// ref.
    /// </summary>
    private static StTypeMapper TypeMapper = default;

    /// <summary>
    /// Succeeds only for a primitive base type whose CLR type StTypeMapper knows. A primitive
    /// backed by any other CLR type yields null and false.
    /// </summary>
    public static bool TryStType(ITypeDefinition definition, out RALROVO.SharkPLC.Compiler.STLib.Type resolved)
    {
        if (definition.GetBaseType() is not IPrimitiveType primitive)
        {
            resolved = null!;
            return false;
        }

        resolved = primitive.DispatchTo<StTypeMapper, RALROVO.SharkPLC.Compiler.STLib.Type>(ref TypeMapper);

        return resolved is not null;
    }

    private struct StTypeMapper : IPrimitiveTypeDispatcher<RALROVO.SharkPLC.Compiler.STLib.Type>
    {
        /// <summary>
        /// Maps each listed CLR type to the ST type of the same width and signedness, for example
        /// ushort to Uint and long to Lint. Any other type returns null, which TryStType reports as
        /// failure.
        /// </summary>
        public RALROVO.SharkPLC.Compiler.STLib.Type Dispatch<TClrType>(IPrimitiveType<TClrType> type) where TClrType : unmanaged
        {
            if (typeof(TClrType) == typeof(bool))
            {
                return ElementaryType.Bool;
            }
            else if (typeof(TClrType) == typeof(sbyte))
            {
                return ElementaryType.Sint;
            }
            else if (typeof(TClrType) == typeof(byte))
            {
                return ElementaryType.Usint;
            }
            else if (typeof(TClrType) == typeof(short))
            {
                return ElementaryType.Int;
            }
            else if (typeof(TClrType) == typeof(ushort))
            {
                return ElementaryType.Uint;
            }
            else if (typeof(TClrType) == typeof(int))
            {
                return ElementaryType.Dint;
            }
            else if (typeof(TClrType) == typeof(uint))
            {
                return ElementaryType.Udint;
            }
            else if (typeof(TClrType) == typeof(long))
            {
                return ElementaryType.Lint;
            }
            else if (typeof(TClrType) == typeof(ulong))
            {
                return ElementaryType.Ulint;
            }
            else if (typeof(TClrType) == typeof(float))
            {
                return ElementaryType.Real;
            }
            else if (typeof(TClrType) == typeof(double))
            {
                return ElementaryType.Lreal;
            }

            return null!;
        }
    }
}
