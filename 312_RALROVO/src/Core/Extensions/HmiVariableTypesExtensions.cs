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
            if (typeSection.IsStringType())
            {
                return 19;
            }

            if (typeSection.IsEnumType())
            {
                return GetVariableTypeId(ElementaryType.Kind.Udint);
            }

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

            if (type is ElementaryType eType)
            {
                return eType.GetVariableTypeId();
            }

            if (type is EnumeratedType)
            {
                return (ElementaryType.Udint).GetVariableTypeId();
            }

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
            return type.Type.GetVariableTypeId();
        }

        /// <summary>
        /// Gets type id represents link type.
        /// </summary>
        /// <param name="kind">Type from link.</param>
        /// <returns>Id from IEC type.</returns>
        public static Int32 GetVariableTypeId(ElementaryType.Kind kind)
        {
            switch (kind)
            {
                case ElementaryType.Kind.Bool:
                    return 0;
                case ElementaryType.Kind.Byte:
                    return 9;
                case ElementaryType.Kind.Date:
                    return 16;
                case ElementaryType.Kind.Dint:
                    return 3;
                case ElementaryType.Kind.DT:
                case ElementaryType.Kind.Date_And_Time:
                case ElementaryType.Kind.Udint:
                    return 18;
                case ElementaryType.Kind.Dword:
                    return 11;
                case ElementaryType.Kind.Int:
                    return 2;
                case ElementaryType.Kind.Lint:
                    return 4;
                case ElementaryType.Kind.Lreal:
                    return 14;
                case ElementaryType.Kind.LTime:
                case ElementaryType.Kind.TIME_OF_DAY:
                case ElementaryType.Kind.Real:
                    return 12;
                case ElementaryType.Kind.SInt:
                    return 13;
                case ElementaryType.Kind.STime:
                    return 1;
                case ElementaryType.Kind.Time:
                    return 15;
                case ElementaryType.Kind.Udint_To_Time:
                    return 17;
                case ElementaryType.Kind.Uint:
                    return 7;
                case ElementaryType.Kind.Udint_To_DT:
                case ElementaryType.Kind.Udint_To_Date:
                case ElementaryType.Kind.Unsized:
                    return 6;
                case ElementaryType.Kind.Usint:
                    return 8;
                case ElementaryType.Kind.Word:
                    return 5;
                case ElementaryType.Kind.Udint_To_TOD:
                    return 10;
                case ElementaryType.Kind.Date_To_Udint:
                    return 20;
                case ElementaryType.Kind.DT_To_Udint:
                    return 21;
                case ElementaryType.Kind.TIME_OF_DAY_TO_UDINT:
                    return 22;
                case ElementaryType.Kind.Time_To_udint:
                    return 23;

                default:
                    //unknown type
                    return 0x000F_4240; //FE_TYPE_UNKNOWN 1000000
            }
        }
    }
}
