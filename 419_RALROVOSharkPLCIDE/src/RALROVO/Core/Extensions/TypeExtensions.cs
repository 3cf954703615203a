/*
 * Sorts PLC data types into categories and finds their numeric ranges and registered descriptors
 * in three models: ElementaryType.Kind values, compiler Type objects and image-parser
 * DataTypeSection trees, plus two checks on runtime types. Aliases are unwrapped by walking
 * DerivedTypeSection.Type or DerivedType.BaseType until something matches or a link is null. Every
 * descriptor lookup goes through the shared StTypeDescriptorManager.Current. Range queries test
 * for enumerations first and then for an INumericTypeDescriptor along the alias chain, while the
 * kind overload maps each elementary kind to the limits of a .NET type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors;
using RALROVO.SharkPLC.ImageParser;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.Core.Extensions
{
    public static partial class TypeExtensions
    {
        /// <summary>
        /// The bit-string kinds Byte, Word, Dword and Lword count as integers here; Bool does not.
        /// </summary>
        public static bool IsIntegerKind(this ElementaryType.Kind kind)
        {
            switch (kind)
            {
                case ElementaryType.Kind.Sint:
                case ElementaryType.Kind.Int:
                case ElementaryType.Kind.Dint:
                case ElementaryType.Kind.Lint:
                    case ElementaryType.Kind.Usint:
                    case ElementaryType.Kind.Uint:
                case ElementaryType.Kind.Udint:
                case ElementaryType.Kind.Ulint:
                case ElementaryType.Kind.Byte:
                case ElementaryType.Kind.Word:
                case ElementaryType.Kind.Dword:
                case ElementaryType.Kind.Lword:
                    return true;
            }
            return false;
        }

        public static bool IsRealKind(this ElementaryType.Kind kind)
        {
            switch (kind)
            {
                case ElementaryType.Kind.Real:
                case ElementaryType.Kind.Lreal:
                    return true;
            }
            return false;
        }

        public static bool IsBoolKind(this ElementaryType.Kind kind)
        {
            return kind == ElementaryType.Kind.Bool;
        }

        public static bool IsTimeKind(this ElementaryType.Kind kind)
        {
            switch (kind)
            {
                case ElementaryType.Kind.Time:
                case ElementaryType.Kind.Ltime:
                    return true;
            }
            return false;
        }

        public static bool IsTimeOfDayKind(this ElementaryType.Kind kind)
        {
            switch (kind)
            {
                case ElementaryType.Kind.Ltod:
                case ElementaryType.Kind.Tod:
                    return true;
            }
            return false;
        }

        public static bool IsDateKind(this ElementaryType.Kind kind)
        {
            switch (kind)
            {
                case ElementaryType.Kind.Ldate:
                case ElementaryType.Kind.Date:
                    return true;
            }
            return false;
        }

        public static bool IsDateTimeKind(this ElementaryType.Kind kind)
        {
            switch (kind)
            {
                case ElementaryType.Kind.Dt:
                case ElementaryType.Kind.Ldt:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// These checks test only the object passed in. Unlike the Type range and descriptor
        /// lookups below, they do not follow DerivedType.BaseType, so they return true only when
        /// that object itself matches ElementaryType.
        /// </summary>
        public static bool IsIntegerVariableType(this Type type)
        {
            return type is ElementaryType elementary && elementary.Type.IsIntegerKind();
        }

        public static bool IsBoolVariableType(this Type type)
        {
            return type is ElementaryType elementary && elementary.Type.IsBoolKind();
        }

        public static bool IsRealVariableType(this Type type)
        {
            return type is ElementaryType elementary && elementary.Type.IsRealKind();
        }

        public static bool IsTimeVariableType(this Type type)
        {
            return type is ElementaryType elementary && elementary.Type.IsTimeKind();
        }

        public static bool IsTimeOfDayVariableType(this Type type)
        {
            return type is ElementaryType elementary && elementary.Type.IsTimeOfDayKind();
        }

        public static bool IsDateVariableType(this Type type)
        {
            return type is ElementaryType elementary && elementary.Type.IsDateKind();
        }

        public static bool IsDateTimeVariableType(this Type type)
        {
            return type is ElementaryType elementary && elementary.Type.IsDateTimeKind();
        }

        public static bool IsEnumeratedType(this Type type)
        {
            return type is EnumeratedType;
        }

        public static bool IsStringType(this Type type)
        {
            return type is StringType;
        }

        /// <summary>
        /// Follows the DerivedTypeSection chain to the first section that is not derived, so an
        /// alias of an alias of a string still counts. A null link ends the loop and gives false.
        /// The enum, subrange and pointer checks below work the same way.
        /// </summary>
        public static bool IsStringType(this DataTypeSection typeSection)
        {
            while (typeSection is DerivedTypeSection dt)
                typeSection = dt.Type;
            return typeSection is StringSection;
        }

        public static bool IsEnumType(this DataTypeSection typeSection)
        {
            while (typeSection is DerivedTypeSection dt)
                typeSection = dt.Type;
            return typeSection is EnumSection;
        }

        // The SCADA data point gadget rules (156) accept subrange variables
        public static bool IsSubrangeType(this Type type)
        {
            return type is SubrangeType;
        }

        public static bool IsSubrangeType(this DataTypeSection typeSection)
        {
            while (typeSection is DerivedTypeSection dt)
                typeSection = dt.Type;
            return typeSection is SubrangeSection;
        }

        public static bool IsPointerType(this DataTypeSection typeSection)
        {
            while (typeSection is DerivedTypeSection dt)
                typeSection = dt.Type;
            return typeSection is PointerSection;
        }

        /// <summary>
        /// Looks for the first IElementaryTypeDescriptor along the section's alias chain. On
        /// failure kind is set to Bool only because an out value is required, so callers must check
        /// the return value before using kind.
        /// </summary>
        public static bool TryGetElementaryTypeKind(this DataTypeSection typeSection, out ElementaryType.Kind kind)
        {
            if (typeSection.TryFindDescriptor(out IElementaryTypeDescriptor d))
            {
                kind = d.GetKind();
                return true;
            }

            kind = ElementaryType.Kind.Bool;
            return false;
        }

        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        public static bool TryGetElementaryType(this DataTypeSection typeSection, out ElementaryType elementaryType)
        {
            // Maps each listed kind to its shared ElementaryType instance. Any other kind falls to
            // a search of ElementaryType.ElementaryTypes by kind, which returns false with null
            // when nothing matches.
            if (typeSection.TryGetElementaryTypeKind(out var kind))
            {
                switch (kind)
                {
                    case ElementaryType.Kind.Sint:
                        elementaryType = ElementaryType.Sint;
                        return true;
                    case ElementaryType.Kind.Int:
                        elementaryType = ElementaryType.Int;
                        return true;
                    case ElementaryType.Kind.Dint:
                        elementaryType = ElementaryType.Dint;
                        return true;
                    case ElementaryType.Kind.Lint:
                        elementaryType = ElementaryType.Lint;
                        return true;
                    case ElementaryType.Kind.Usint:
                        elementaryType = ElementaryType.Usint;
                        return true;
                    case ElementaryType.Kind.Uint:
                        elementaryType = ElementaryType.Uint;
                        return true;
                    case ElementaryType.Kind.Udint:
                        elementaryType = ElementaryType.Udint;
                        return true;
                    case ElementaryType.Kind.Ulint:
                        elementaryType = ElementaryType.Ulint;
                        return true;
                    case ElementaryType.Kind.Bool:
                        elementaryType = ElementaryType.Bool;
                        return true;
                    case ElementaryType.Kind.Byte:
                        elementaryType = ElementaryType.Byte;
                        return true;
                    case ElementaryType.Kind.Word:
                        elementaryType = ElementaryType.Word;
                        return true;
                    case ElementaryType.Kind.Dword:
                        elementaryType = ElementaryType.Dword;
                        return true;
                    case ElementaryType.Kind.Lword:
                        elementaryType = ElementaryType.Lword;
                        return true;
                    case ElementaryType.Kind.Real:
                        elementaryType = ElementaryType.Real;
                        return true;
                    case ElementaryType.Kind.Lreal:
                        elementaryType = ElementaryType.Lreal;
                        return true;
                    case ElementaryType.Kind.Time:
                        elementaryType = ElementaryType.Time;
                        return true;
                    case ElementaryType.Kind.Date:
                        elementaryType = ElementaryType.Date;
                        return true;
                    case ElementaryType.Kind.Tod:
                        elementaryType = ElementaryType.Tod;
                        return true;
                    case ElementaryType.Kind.Dt:
                        elementaryType = ElementaryType.Dt;
                        return true;
                    case ElementaryType.Kind.Ltime:
                        elementaryType = ElementaryType.Ltime;
                        return true;
                    case ElementaryType.Kind.Ldate:
                        elementaryType = ElementaryType.Ldate;
                        return true;
                    case ElementaryType.Kind.Ltod:
                        elementaryType = ElementaryType.Ltod;
                        return true;
                    case ElementaryType.Kind.Ldt:
                        elementaryType = ElementaryType.Ldt;
                        return true;
                    default:
                        // Reached only for kinds not named in the cases above.
                        elementaryType = ElementaryType.ElementaryTypes.FirstOrDefault(t => t.Type == kind);
                        return elementaryType != null;
                }
            }

            elementaryType = null;
            return false;
        }

        public static bool TryGetVariableNumberRange(DataTypeSection typeSection, out Tuple<double, double> range, out bool isInteger)
        {
            // The enum test runs before the descriptor lookup, so an enumeration gets the enum
            // range even when a numeric descriptor is registered for it.
            if (typeSection.IsEnumType())
            {
                var enumerated = FindTypeSection<EnumSection>(typeSection);
                isInteger = true;
                // The lower bound is always 0 and the upper bound is the largest declared value,
                // so values 2 and 7 give (0, 7). The Type overload differs: it uses the count of
                // values instead.
                range = new Tuple<double, double>(0, enumerated.ValueNames.Max(vn => vn.Val));
                return true;
            }

            // Otherwise the range comes from the first INumericTypeDescriptor found along the
            // alias chain.
            if (typeSection.TryFindDescriptor(out INumericTypeDescriptor numericDescriptor))
            {
                numericDescriptor.GetNumberRange(out range, out isInteger);
                return true;
            }

            range = null;
            isInteger = false;
            return false;
        }

        /// <summary>
        /// For each kind the range is the matching .NET type's MinValue and MaxValue, stored as
        /// double. Bool is 0..1. Time, date and other kinds return false. isInteger is false
        /// for Real and Lreal and for kinds that return false.
        /// </summary>
        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        public static bool TryGetVariableNumberRange(ElementaryType.Kind kind, out Tuple<double, double> range, out bool isInteger)
        {
            // Set to true up front so the integer and Bool cases need not set it; only the Real,
            // Lreal and default branches clear it.
            isInteger = true;
            switch (kind)
            {
                case ElementaryType.Kind.Bool:
                    range = new Tuple<double, double>(0, 1);
                    return true;
                case ElementaryType.Kind.Sint:
                    range = new Tuple<double, double>(sbyte.MinValue, sbyte.MaxValue);
                    return true;
                case ElementaryType.Kind.Int:
                    range = new Tuple<double, double>(short.MinValue, short.MaxValue);
                    return true;
                case ElementaryType.Kind.Dint:
                    range = new Tuple<double, double>(int.MinValue, int.MaxValue);
                    return true;
                case ElementaryType.Kind.Lint:
                    // As doubles, long.MaxValue rounds to 2^63 and, below, ulong.MaxValue rounds
                    // to 2^64. These upper bounds for Lint, Ulint and Lword are therefore one
                    // above the largest value of each .NET type.
                    range = new Tuple<double, double>(long.MinValue, long.MaxValue);
                    return true;
                case ElementaryType.Kind.Usint:
                case ElementaryType.Kind.Byte:
                    range = new Tuple<double, double>(byte.MinValue, byte.MaxValue);
                    return true;
                case ElementaryType.Kind.Uint:
                case ElementaryType.Kind.Word:
                    range = new Tuple<double, double>(ushort.MinValue, ushort.MaxValue);
                    return true;
                case ElementaryType.Kind.Udint:
                case ElementaryType.Kind.Dword:
                    range = new Tuple<double, double>(uint.MinValue, uint.MaxValue);
                    return true;
                case ElementaryType.Kind.Ulint:
                case ElementaryType.Kind.Lword:
                    range = new Tuple<double, double>(ulong.MinValue, ulong.MaxValue);
                    return true;
                case ElementaryType.Kind.Real:
                    isInteger = false;
                    // float.MinValue is the most negative finite float, about -3.4e38, not the
                    // smallest positive one.
                    range = new Tuple<double, double>(float.MinValue, float.MaxValue);
                    return true;
                case ElementaryType.Kind.Lreal:
                    isInteger = false;
                    range = new Tuple<double, double>(double.MinValue, double.MaxValue);
                    return true;
                default:
                    isInteger = false;
                    range = null;
                    return false;
            }
        }

        /// <summary>
        /// Starts at the given type and walks down its DerivedType.BaseType chain. At each level it
        /// tests for an enumeration and then for a numeric descriptor, so an alias of an enum or of
        /// a numeric type gets the range of the first level that matches. A type that matches
        /// nothing ends the walk and the method returns false.
        /// </summary>
        public static bool TryGetVariableNumberRange(Type type, out Tuple<double, double> range, out bool isInteger)
        {
            while (type != null)
            {
                if (type is EnumeratedType enumerated)
                {
                    isInteger = true;
                    // An enumeration maps to the index range of its values: three values give (0,
                    // 2), and no values would give (0, -1).
                    range = new Tuple<double, double>(0, enumerated.Values.Length - 1);
                    return true;
                }

                if (StTypeDescriptorManager.Current.TryGetDescriptor(type, out INumericTypeDescriptor numericDescriptor))
                {
                    numericDescriptor.GetNumberRange(out range, out isInteger);
                    return true;
                }

                // The as-cast gives null for a type that is not derived, which ends the loop after
                // that level.
                type = (type as DerivedType)?.BaseType;
            }

            range = null;
            isInteger = false;
            return false;
        }
        
        public static bool TryFindDescriptor<TDescriptor>(this DataTypeSection typeSection, out TDescriptor result)
            where TDescriptor : class
        {
            // Throws away the identifier of the level that matched; the overload below does the
            // walk.
            return typeSection.TryFindDescriptor(out _, out result);
        }
        
        /// <summary>
        /// Looks up a descriptor by each level's full-name identifier. It starts at the given
        /// section and moves inward through DerivedTypeSection.Type, so a descriptor registered on
        /// an alias wins over one on its base. typeIdentifier names the level that matched, and a
        /// null section returns false at once.
        /// </summary>
        public static bool TryFindDescriptor<TDescriptor>(this DataTypeSection typeSection, 
            out IIdentifier typeIdentifier, out TDescriptor result)
            where TDescriptor : class
        {
            while (typeSection != null)
            {
                typeIdentifier = typeSection.GetFullNameIdentifier();
                if (StTypeDescriptorManager.Current.TryGetDescriptor(typeIdentifier, out result))
                    return true;
                // A section that is not derived becomes null here, so the search stops after
                // checking it.
                typeSection = (typeSection as DerivedTypeSection)?.Type;
            }

            typeIdentifier = null;
            result = default;
            return false;
        }
        
        public static bool TryFindDescriptor<TDescriptor>(this Type type, out TDescriptor result)
            where TDescriptor : class
        {
            // Throws away the level that matched; the overload below does the walk.
            return type.TryFindDescriptor(out _, out result);
        }

        /// <summary>
        /// Does the same walk over Type objects, looking each level up by the Type itself rather
        /// than by name. matchedType reports which level of the DerivedType chain supplied the
        /// descriptor.
        /// </summary>
        public static bool TryFindDescriptor<TDescriptor>(this Type type, out Type matchedType, out TDescriptor result)
            where TDescriptor : class
        {
            // Starting matchedType at the input lets the loop use the out parameter as its cursor.
            matchedType = type;
            while (matchedType != null)
            {
                if (StTypeDescriptorManager.Current.TryGetDescriptor(matchedType, out result))
                    return true;
                matchedType = (matchedType as DerivedType)?.BaseType;
            }

            matchedType = null;
            result = default;
            return false;
        }

        public static bool TryGetNumberRangeInfo(this Type type, out Utility.TypeNumberRangeInfo rangeInfo)
        {
            // TypeName is the full name of the type passed in, even when an enum or descriptor on
            // a deeper base level supplied the range.
            if (TryGetVariableNumberRange(type, out var range, out bool isInteger))
            {
                rangeInfo = new Utility.TypeNumberRangeInfo
                {
                    IsInteger = isInteger,
                    Range = range,
                    TypeName = type.FullNameIdentifier,
                };
                return true;
            }

            rangeInfo = default;
            return false;
        }

        public static bool TryGetNumberRangeInfo(this DataTypeSection typeSection, out Utility.TypeNumberRangeInfo rangeInfo)
        {
            // As above, TypeName comes from the section passed in, not from the level of its alias
            // chain that gave the range.
            if (TryGetVariableNumberRange(typeSection, out var range, out bool isInteger))
            {
                rangeInfo = new Utility.TypeNumberRangeInfo
                {
                    IsInteger = isInteger,
                    Range = range,
                    TypeName = typeSection.GetFullNameIdentifier(),
                };
                return true;
            }

            rangeInfo = default;
            return false;
        }

        /// <summary>
        /// True only for runtime types that implement INumericType, report IsInteger and are not
        /// BoolType. A BoolType is therefore excluded even if it reports itself as an integer
        /// numeric type.
        /// </summary>
        public static bool IsIntegerExcludeBool(this RALROVO.SharkPLC.IDE.Definitions.CommunicationModel.RuntimeType type)
        {
            return type is RALROVO.SharkPLC.ImageParser.TypeModel.INumericType number &&
                   !(type is RALROVO.SharkPLC.IDE.Definitions.CommunicationModel.BoolType) &&
                   number.IsInteger;
        }

        /// <summary>
        /// The same test without the integer condition, so non-integer numeric types also qualify.
        /// </summary>
        public static bool IsNumericExcludeBool(this RALROVO.SharkPLC.IDE.Definitions.CommunicationModel.RuntimeType type)
        {
            return type is RALROVO.SharkPLC.ImageParser.TypeModel.INumericType &&
                   !(type is RALROVO.SharkPLC.IDE.Definitions.CommunicationModel.BoolType);
        }
    }
}
