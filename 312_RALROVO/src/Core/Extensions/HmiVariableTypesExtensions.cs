/*
 * Maps compiler types and data type sections to the integer type ids used by HMI links. Every
 * overload ends in the Kind switch. Strings give 19 directly, and enumerations are reported with
 * the Udint id. Anything unrecognized falls back to the unknown id 0x000F_4240 (1000000). The Type
 * overload first reduces its argument to the base type, so derived types get the id of what they
 * derive from.
 */
namespace RALROVO.Core.Extensions
{
    using System;
    using RALROVO.SharkPLC.Compiler.Backend;
    using RALROVO.SharkPLC.Compiler.STLib;
    using RALROVO.SharkPLC.ImageParser;
    using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

    /// <summary>
    /// Extensions for current type STLib.Variable.
    /// </summary>
    public static class HmiVariableTypesExtensions
    {
        /// <summary>
        /// Gets type id represents link type.
        /// </summary>
        /// <param name="typeSection">Type from link.</param>
        /// <returns>Id from IEC type.</returns>
        public static Int32 GetVariableTypeId(this DataTypeSection typeSection)
        {
            // String sections are answered with the literal 19 without consulting the kind switch.
            if (typeSection.IsStringType())
            {
                return 19;
            }

            // An enumeration gets the same id as a Udint variable, so the HMI side sees enums as
            // that integer kind.
            if (typeSection.IsEnumType())
            {
                return GetVariableTypeId(ElementaryType.Kind.Udint);
            }

            // Remaining sections resolve through their elementary kind; a section with no kind
            // falls through to the unknown id.
            if (typeSection.TryGetElementaryTypeKind(out ElementaryType.Kind kind))
            {
                return GetVariableTypeId(kind);
            }

            //unknown type
            return 0x000F_4240; //FE_TYPE_UNKNOWN 1000000
        }

        /// <summary>
        /// Gets type id represents link type.
        /// </summary>
        /// <param name="type">Type from link.</param>
        /// <returns>Id from IEC type.</returns>
        public static Int32 GetVariableTypeId(this Type type)
        {
            // Calling type compability on Type that have structure/array base type lead to infinite recursion.
            type = BackendHelpers.GetTypeBaseType(type);

            // After base-type resolution, elementary types go through the kind switch, the same as
            // the section overload.
            if (type is ElementaryType eType)
            {
                return eType.GetVariableTypeId();
            }

            // Matches the section overload: enumerations report the Udint id.
            if (type is EnumeratedType)
            {
                return (ElementaryType.Udint).GetVariableTypeId();
            }

            // Same literal 19 as the section path, so both routes agree for strings.
            if (type is StringType)
            {
                return 19;
            }

            //unknown type
            return 0x000F_4240; //FE_TYPE_UNKNOWN 1000000
        }

        /// <summary>
        /// Get id for current type represents link type.
        /// </summary>
        /// <param name="type">Type from link.</param>
        /// <returns>Id from IEC type.</returns>
        public static Int32 GetVariableTypeId(this ElementaryType type)
        {
            // Dispatches on the elementary type's Kind, so all overloads share one mapping table.
            return GetVariableTypeId(type.Type);
        }

        /// <summary>
        /// Gets type id represents link type.
        /// </summary>
        /// <param name="kind">Type from link.</param>
        /// <returns>Id from IEC type.</returns>
        public static Int32 GetVariableTypeId(ElementaryType.Kind kind)
        {
            // The cases named kinds the compiler doesn't have and gave several kinds another kind's
            // id; each kind now gives the id of its name in HmiVariableTypes (0..19 as the older TypeExtensions
            // numbered them, the long kinds 20..23).
            switch (kind)
            {
                // Each cast turns the HmiVariableTypes member's numeric value into the id, so
                // renumbering that enum changes the ids produced for every link.
                case ElementaryType.Kind.Bool:
                    return (int)HmiVariableTypes.Bool;
                case ElementaryType.Kind.Sint:
                    return (int)HmiVariableTypes.Sint;
                case ElementaryType.Kind.Int:
                    return (int)HmiVariableTypes.Int;
                case ElementaryType.Kind.Dint:
                    return (int)HmiVariableTypes.Dint;
                case ElementaryType.Kind.Lint:
                    return (int)HmiVariableTypes.Lint;
                case ElementaryType.Kind.Usint:
                    return (int)HmiVariableTypes.Usint;
                case ElementaryType.Kind.Uint:
                    return (int)HmiVariableTypes.Uint;
                case ElementaryType.Kind.Udint:
                    return (int)HmiVariableTypes.Udint;
                case ElementaryType.Kind.Ulint:
                    return (int)HmiVariableTypes.Ulint;
                case ElementaryType.Kind.Byte:
                    return (int)HmiVariableTypes.Byte;
                case ElementaryType.Kind.Word:
                    return (int)HmiVariableTypes.Word;
                case ElementaryType.Kind.Dword:
                    return (int)HmiVariableTypes.Dword;
                case ElementaryType.Kind.Lword:
                    return (int)HmiVariableTypes.Lword;
                case ElementaryType.Kind.Real:
                    return (int)HmiVariableTypes.Real;
                case ElementaryType.Kind.Lreal:
                    return (int)HmiVariableTypes.Lreal;
                case ElementaryType.Kind.Time:
                    return (int)HmiVariableTypes.Time;
                case ElementaryType.Kind.Date:
                    return (int)HmiVariableTypes.Date;
                // Tod maps to the member spelled TOD; only the casing differs.
                case ElementaryType.Kind.Tod:
                    return (int)HmiVariableTypes.TOD;
                case ElementaryType.Kind.Dt:
                    return (int)HmiVariableTypes.Dt;
                case ElementaryType.Kind.String:
                    return (int)HmiVariableTypes.String;
                case ElementaryType.Kind.Ltime:
                    return (int)HmiVariableTypes.LTime;
                case ElementaryType.Kind.Ldate:
                    return (int)HmiVariableTypes.LDate;
                case ElementaryType.Kind.Ltod:
                    return (int)HmiVariableTypes.LTOD;
                case ElementaryType.Kind.Ldt:
                    return (int)HmiVariableTypes.LDT;

                // Kinds without a case, and values outside the enum, get the same unknown id as
                // the other overloads, so callers check one sentinel.
                default:
                    //unknown type
                    return 0x000F_4240; //FE_TYPE_UNKNOWN 1000000
            }
        }
    }
}
