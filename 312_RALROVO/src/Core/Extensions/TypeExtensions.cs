/*
 * Maps structured-text PLC types to numeric value ranges and numeric ids, and classifies types by
 * elementary kind or by their property-grid descriptor. GetVariableNumberRange does the core work:
 * it turns each type into an inclusive min/max pair of doubles plus an integer flag, resolving
 * derived types through their base type. The integer and real range methods reject the wrong
 * category. Their property-aware overloads then narrow the range through
 * _ApplyPropertyValueLimits, so an editor for a min, max or step property stays consistent with
 * the other two values held on the same target. Type lookup and the descriptor checks read the
 * shared TypeManager.Current and PropertyGridDescriptorManager.Current instances.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.View.STTypePropertyGridRules;
using System;
using System.Linq;
using RALROVO.Core.Gettext;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.Core.Extensions {
    public static class TypeExtensions {
        /// <summary>
        /// Numeric ids returned by GetVariableTypeId. The elementary kinds occupy 0..19, and the
        /// large Other value keeps unmapped types apart from them.
        /// </summary>
        public enum VariableTypes {
            Bool = 0,
            Sint = 1,
            Int = 2,
            Dint = 3,
            Lint = 4,
            Usint = 5,
            Uint = 6,
            Udint = 7,
            Ulint = 8,
            Byte = 9,
            Word = 10,
            Dword = 11,
            Lword = 12,
            Real = 13,
            Lreal = 14,
            Time = 15,
            Date = 16,
            TOD = 17,
            Dt = 18,
            String = 19,
            Other = 1000000,
        };

        /// <summary>
        /// Kinds that IsIntegerVariableType counts as integers: signed, unsigned and bit-string
        /// kinds, with Bool left out.
        /// </summary>
        private static readonly ElementaryType.Kind[] IntegerTypes = new[] {
            ElementaryType.Kind.Dint,
            ElementaryType.Kind.Int,
            ElementaryType.Kind.Lint,
            ElementaryType.Kind.Sint,
            ElementaryType.Kind.Udint,
            ElementaryType.Kind.Uint,
            ElementaryType.Kind.Ulint,
            ElementaryType.Kind.Usint,
            ElementaryType.Kind.Dword,
            ElementaryType.Kind.Word,
            ElementaryType.Kind.Lword,
            ElementaryType.Kind.Byte
        };

        /// <summary>
        /// Only a direct ElementaryType instance can match, and no derived-type unwrapping is done
        /// here. A null type gives false because the cast yields null.
        /// </summary>
        public static bool IsIntegerVariableType(this Type type)
        {
            var et = type as ElementaryType;
            return et != null && IntegerTypes.Contains(et.Type);
        }
        
        public static bool IsBoolVariableType(this Type type)
        {
            var et = type as ElementaryType;
            return et != null && et.Type == ElementaryType.Kind.Bool;
        }

        public static bool IsRealVariableType(this Type type)
        {
            var et = type as ElementaryType;
            return et != null && (et.Type == ElementaryType.Kind.Lreal || et.Type == ElementaryType.Kind.Real);
        }

        /// <summary>
        /// Each of these kind checks accepts both the long and the standard variant of the kind.
        /// </summary>
        public static bool IsTimeVariableType(this Type type)
        {
            var et = type as ElementaryType;
            return et != null && (et.Type == ElementaryType.Kind.Ltime || et.Type == ElementaryType.Kind.Time);
        }
        public static bool IsTimeOfDayVariableType(this Type type)
        {
            var et = type as ElementaryType;
            return et != null && (et.Type == ElementaryType.Kind.Ltod || et.Type == ElementaryType.Kind.Tod);
        }

        public static bool IsDateVariableType(this Type type)
        {
            var et = type as ElementaryType;
            return et != null && (et.Type == ElementaryType.Kind.Ldate || et.Type == ElementaryType.Kind.Date);
        }

        public static bool IsDateTimeVariableType(this Type type)
        {
            var et = type as ElementaryType;
            return et != null && (et.Type == ElementaryType.Kind.Ldt || et.Type == ElementaryType.Kind.Dt);
        }

        public static bool IsEnumeratedType(this Type type)
        {
            return type is EnumeratedType;
        }

        /// <summary>
        /// Starts from the type's full integer range, which throws for non-integer types, and then
        /// narrows it for the property currently being edited.
        /// </summary>
        public static Tuple<double, double> GetIntegerVariableTypeRange(this Type type, PropertyDefinitionBase prop, object target, PropertyDefinitionBase<double?> minProperty = null, PropertyDefinitionBase<double?> maxProperty = null, PropertyDefinitionBase<double?> stepProperty = null) {
            Tuple<double, double> min = GetIntegerVariableTypeRange(type);
            min = _ApplyPropertyValueLimits(prop, target, min, minProperty, maxProperty, stepProperty);
            return min;
        }
        /// <summary>
        /// prop is the property being edited. Each limit property it equals has its range clamped
        /// against the values the other two limit properties hold on target. If target or prop is
        /// null, or prop matches none of the three, the type range comes back unchanged.
        /// </summary>
        private static Tuple<double, double> _ApplyPropertyValueLimits(PropertyDefinitionBase prop, object target, Tuple<double, double> range, PropertyDefinitionBase<double?> minProperty = null, PropertyDefinitionBase<double?> maxProperty = null, PropertyDefinitionBase<double?> stepProperty = null) {
            if (target != null && prop != null) {
                double? val;
                // Editing min: its upper bound becomes max minus step. For example, max 100 and
                // step 5 cap min at 95, unless the type range is already smaller. Without a
                // defined max, the range is left alone even if step is set.
                if (prop.Equals(minProperty)) {
                    val = null;

                    if (maxProperty != null && maxProperty.IsDefinedFor(target)) {
                        // A property that is defined but holds null counts as 0.
                        val = maxProperty.Get(target) ?? 0;
                    }

                    if (val != null && stepProperty != null && stepProperty.IsDefinedFor(target)) {
                        var step = stepProperty.Get(target) ?? 0;
                        // The subtraction goes through decimal so binary rounding does not leak
                        // into the bound: 0.3 - 0.1 gives exactly 0.2 rather than
                        // 0.19999999999999998. Converting a double outside decimal's range to
                        // decimal throws, so such values fall back to plain double arithmetic.
                        val = val.Value > (double)decimal.MaxValue || val.Value < (double)decimal.MinValue || step > (double)decimal.MaxValue || step < (double)decimal.MinValue ? val - step : (double)((decimal)val.Value - (decimal)step);
                    }

                    if (val != null) {
                        range = Tuple.Create(range.Item1, Math.Min(val.Value, range.Item2));
                    }
                }

                // Editing step: the lower bound is reset to 0 and the upper bound becomes max
                // minus min. For example, min 10 and max 50 limit step to 0..40. With no defined
                // min, the cap is max itself.
                if (prop.Equals(stepProperty)) {
                    val = null;

                    if (maxProperty != null && maxProperty.IsDefinedFor(target)) {
                        val = maxProperty.Get(target) ?? 0;
                    }

                    if (val != null && minProperty != null && minProperty.IsDefinedFor(target) && val != null) {
                        var min = minProperty.Get(target) ?? 0;
                        val = val.Value > (double)decimal.MaxValue || val.Value < (double)decimal.MinValue || min > (double)decimal.MaxValue || min < (double)decimal.MinValue ? val - min : (double)((decimal)val.Value - (decimal)min);
                    }

                    if (val != null) {
                        range = Tuple.Create(0.0, Math.Min((double)val.Value, range.Item2));
                    }
                }

                // Editing max: its lower bound becomes min plus step. For example, min 10 and step
                // 5 force max to be at least 15, while the upper bound keeps the type's limit.
                // Without a defined min, nothing changes.
                if (prop.Equals(maxProperty)) {
                    val = null;

                    if (minProperty != null && minProperty.IsDefinedFor(target)) {
                        val = minProperty.Get(target) ?? 0;
                    }

                    if (val != null && stepProperty != null && stepProperty.IsDefinedFor(target)) {
                        var step = stepProperty.Get(target) ?? 0;
                        val = val.Value > (double)decimal.MaxValue || val.Value < (double)decimal.MinValue || step > (double)decimal.MaxValue || step < (double)decimal.MinValue ? step + val : (double)((decimal)step + (decimal)val.Value);
                    }

                    if (val != null) {
                        range = Tuple.Create(Math.Max((double)val.Value, range.Item1), range.Item2);
                    }
                }
            }
            return range;
        }
        /// <summary>
        /// Returns inclusive bounds as doubles and sets isInteger, with Bool counted as an integer
        /// 0..1. Types whose descriptor value type is UInt16, bool or float are first replaced by
        /// Int, Bool or Real, so the equality checks below see an elementary type.
        /// </summary>
        public static Tuple<double, double> GetVariableNumberRange(LibraryElement type, out bool isInteger)
        {
            if (type == null) {
                throw new ArgumentException("type");
            }

            if (type.IsIntTPG()) {
                type = ElementaryType.Int;
            }

            if (type.IsBoolTPG()) {
                type = ElementaryType.Bool;
            }

            if (type.IsDoubleTPG()) {
                type = ElementaryType.Real;
            }

            isInteger = true;
            if (type.Equals(ElementaryType.Bool)) {
                return Tuple.Create(0d, 1d);
            }
            if (type.Equals(ElementaryType.Sint)) {
                return Tuple.Create((double)sbyte.MinValue, (double)sbyte.MaxValue);
            }
            if (type.Equals(ElementaryType.Int)) {
                return Tuple.Create((double)short.MinValue, (double)short.MaxValue);
            }
            if (type.Equals(ElementaryType.Dint)) {
                return Tuple.Create((double)int.MinValue, (double)int.MaxValue);
            }
            if (type.Equals(ElementaryType.Lint)) {
                // Long and ulong limits are rounded when converted to double. For example,
                // ulong.MaxValue becomes 2^64.
                return Tuple.Create((double)long.MinValue, (double)long.MaxValue);
            }
            if (type.Equals(ElementaryType.Usint) || type.Equals(ElementaryType.Byte)) {
                return Tuple.Create((double)byte.MinValue, (double)byte.MaxValue);
            }
            if (type.Equals(ElementaryType.Word) || type.Equals(ElementaryType.Uint)) {
                return Tuple.Create((double)ushort.MinValue, (double)ushort.MaxValue);
            }
            if (type.Equals(ElementaryType.Dword) || type.Equals(ElementaryType.Udint)) {
                return Tuple.Create((double)uint.MinValue, (double)uint.MaxValue);
            }
            if (type.Equals(ElementaryType.Lword) || type.Equals(ElementaryType.Ulint)) {
                return Tuple.Create((double)ulong.MinValue, (double)ulong.MaxValue);
            }
            if (type.Equals(ElementaryType.Real)) {
                isInteger = false;
                // Real reports float's finite limits, about ±3.4e38, with isInteger set to false.
                return Tuple.Create((double)float.MinValue, (double)float.MaxValue);
            }
            if (type.Equals(ElementaryType.Lreal)) {
                isInteger = false;
                return Tuple.Create((double)double.MinValue, (double)double.MaxValue);
            }
            // Recursing on the base type lets a chain of derivations resolve to the underlying
            // elementary range and integer flag.
            if (type is DerivedType) {
                return GetVariableNumberRange((type as DerivedType).BaseType, out isInteger);
            }
            if (type is EnumeratedType) {
                var enumType = type as EnumeratedType;
                // Enumerations are treated as indices 0..count-1 with isInteger left true. Three
                // values give 0..2, and an empty enumeration yields the inverted pair 0..-1.
                return Tuple.Create((double)0, (double)enumType.Values.Count() - 1);
            }

            // Any type not matched above is rejected with a localized message that shows its plain
            // full name.
            throw new ArgumentException(SH.Format(GT._("Unsupported typeName: {0}"), type.GetFullNamePlain()));
        }
        
        /// <summary>
        /// Resolves the name against TypeManager.Current and delegates to the LibraryElement
        /// overload. A null or unknown name throws ArgumentException with the same localized
        /// message.
        /// </summary>
        public static Tuple<double, double> GetVariableNumberRange(IIdentifier fullTypeName, out bool isInteger)
        {
            if (fullTypeName == null) {
                throw new ArgumentException(SH.Format(GT._("Unsupported typeName: {0}"), fullTypeName));
            }

            // Matching is by full-name identifier equality, and the first match wins.
            var type = TypeManager.Current.Types.FirstOrDefault(el => el.FullNameIdentifier.Equals(fullTypeName));

            if(type != null) {
                return GetVariableNumberRange(type, out isInteger);
            } 

            throw new ArgumentException(SH.Format(GT._("Unsupported typeName: {0}"), fullTypeName));
        }

        /// <summary>
        /// Throws when the resolved range is real-valued. Bool, enumerations and types replaced by
        /// Int therefore still pass.
        /// </summary>
        public static Tuple<double, double> GetIntegerVariableTypeRange(this Type type)
        {
            bool isInteger;
            var ret = GetVariableNumberRange(type, out isInteger);

            if (!isInteger) {
                throw new ArgumentException(SH.Format(GT._("Type: {0} isn't integer type"), type.NameIdentifier.Value));
            }
            return ret;
        }

        public static Tuple<double, double> GetRealVariableTypeRange(this Type type, PropertyDefinitionBase prop, object target, PropertyDefinitionBase<double?> minProperty = null, PropertyDefinitionBase<double?> maxProperty = null, PropertyDefinitionBase<double?> stepProperty = null) {
            Tuple<double, double> min = GetRealVariableTypeRange(type);
            min = _ApplyPropertyValueLimits(prop, target, min, minProperty, maxProperty, stepProperty);
            return min;
        }

        /// <summary>
        /// Mirrors the integer variant: it throws for anything GetVariableNumberRange reports as
        /// integer, including Bool and enumerations.
        /// </summary>
        public static Tuple<double, double> GetRealVariableTypeRange(this Type type)
        {
            bool isInteger;
            var ret = GetVariableNumberRange(type, out isInteger);

            if (isInteger) {
                throw new ArgumentException(SH.Format(GT._("Type: {0} isn't real type"), type.NameIdentifier.Value));
            }
            return ret;
        }

        /// <summary>
        /// Returns an empty string for a null type rather than throwing.
        /// </summary>
        public static string GetTypeName(this Type type)
        {
            if (type != null) {
                return String.Join(".", type.FullNameIdentifier.Value);
            }
            return "";
        }

        /// <summary>
        /// Accepts either a Type or any library element whose variable type resolves through
        /// GetVariableType(true). It returns true only when the descriptor registered for that type
        /// is an AlarmTypeDescriptor.
        /// </summary>
        public static bool IsAlarm(this LibraryElement type)
        {
            if (type == null) { return false; }
            var vt = type as Type;
            if (vt == null) {
                vt = type.GetVariableType(true);
            }

            if (vt == null) return false;

            var descriptor = PropertyGridDescriptorManager.Current.TryGetDescriptor(vt);
            if (descriptor == null) { return false; }

            return descriptor is AlarmTypeDescriptor;
        }

        /// <summary>
        /// The TPG checks resolve the type the same way as IsAlarm and then compare the
        /// descriptor's ValueType. This one checks for bool, IsIntTPG for UInt16 and IsDoubleTPG
        /// for float. Any other descriptor kind gives false.
        /// </summary>
        public static bool IsBoolTPG(this LibraryElement type) 
        {
            if (type == null) { return false; }
            var vt = type as Type;
            if (vt == null) {
                vt = type.GetVariableType(true);
            }

            if (vt == null) return false;

            return PropertyGridDescriptorManager.Current.TryGetDescriptor(vt) is ITpgTypeDescriptor ? (PropertyGridDescriptorManager.Current.TryGetDescriptor(vt) as ITpgTypeDescriptor).ValueType.Equals(typeof(bool)) : false;
        }

        public static bool IsIntTPG(this LibraryElement type) 
        {
            if (type == null) { return false; }
            var vt = type as Type;
            if (vt == null) {
                vt = type.GetVariableType(true);
            }

            if (vt == null) return false;

            return PropertyGridDescriptorManager.Current.TryGetDescriptor(vt) is ITpgTypeDescriptor ? (PropertyGridDescriptorManager.Current.TryGetDescriptor(vt) as ITpgTypeDescriptor).ValueType.Equals(typeof(UInt16)) : false;
        }

        public static bool IsDoubleTPG(this LibraryElement type) 
        {
            if (type == null) { return false; }
            var vt = type as Type;
            if (vt == null) {
                vt = type.GetVariableType(true);
            }

            if (vt == null) return false;

            return PropertyGridDescriptorManager.Current.TryGetDescriptor(vt) is ITpgTypeDescriptor ? (PropertyGridDescriptorManager.Current.TryGetDescriptor(vt) as ITpgTypeDescriptor).ValueType.Equals(typeof(float)) : false;
        }

        /// <summary>
        /// Needs only an ITpgTypeDescriptor, whatever its value type.
        /// </summary>
        public static bool IsTPG(this LibraryElement type) 
        {
            if (type == null) { return false; }
            var vt = type as Type;
            if (vt == null) {
                vt = type.GetVariableType(true);
            }

            if (vt == null) return false;

            return PropertyGridDescriptorManager.Current.TryGetDescriptor(vt) is ITpgTypeDescriptor;
        }

        /// <summary>
        /// Unwraps every DerivedType level before mapping. Enumerations report Udint's id 7,
        /// StringType reports 19, and anything else reports Other.
        /// </summary>
        public static int GetVariableTypeId(this Type type)
        {
            while (type is DerivedType) {
                type = (type as DerivedType).BaseType;
            }
            if (type is ElementaryType) {
                return GetVariableTypeId(type as ElementaryType);
            }
            if (type is EnumeratedType) {
                return GetVariableTypeId(ElementaryType.Udint);
            }
            if (type is StringType) {
                return (int)VariableTypes.String;
            }
            return (int)VariableTypes.Other;
        }
        /// <summary>
        /// Kinds with no VariableTypes entry, such as Ltime, Ltod, Ldate and Ldt, fall to the
        /// default and yield Other (1000000).
        /// </summary>
        public static int GetVariableTypeId(this ElementaryType type)
        {
            switch (type.Type) {
                case ElementaryType.Kind.Bool:
                    return (int)VariableTypes.Bool;
                case ElementaryType.Kind.Sint:
                    return (int)VariableTypes.Sint;
                case ElementaryType.Kind.Int:
                    return (int)VariableTypes.Int;
                case ElementaryType.Kind.Dint:
                    return (int)VariableTypes.Dint;
                case ElementaryType.Kind.Lint:
                    return (int)VariableTypes.Lint;
                case ElementaryType.Kind.Usint:
                    return (int)VariableTypes.Usint;
                case ElementaryType.Kind.Uint:
                    return (int)VariableTypes.Uint;
                case ElementaryType.Kind.Udint:
                    return (int)VariableTypes.Udint;
                case ElementaryType.Kind.Ulint:
                    return (int)VariableTypes.Ulint;
                case ElementaryType.Kind.Byte:
                    return (int)VariableTypes.Byte;
                case ElementaryType.Kind.Word:
                    return (int)VariableTypes.Word;
                case ElementaryType.Kind.Dword:
                    return (int)VariableTypes.Dword;
                case ElementaryType.Kind.Lword:
                    return (int)VariableTypes.Lword;
                case ElementaryType.Kind.Real:
                    return (int)VariableTypes.Real;
                case ElementaryType.Kind.Lreal:
                    return (int)VariableTypes.Lreal;
                case ElementaryType.Kind.Time:
                    return (int)VariableTypes.Time;
                case ElementaryType.Kind.Date:
                    return (int)VariableTypes.Date;
                case ElementaryType.Kind.Tod:
                    return (int)VariableTypes.TOD;
                case ElementaryType.Kind.Dt:
                    return (int)VariableTypes.Dt;

                default:
                    return (int)VariableTypes.Other;
            }
        }
    }
}
