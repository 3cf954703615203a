/*
 * Helpers that walk type definitions: they unwind derivation chains to a root type, map a type to
 * the numeric type that holds its value, count the nested value slots a type spans, and list its
 * direct child types. TryResolveNumericType builds on GetBaseType. GetSubValueCount and
 * GetNestedTypes branch on the same four composite kinds and treat any other type as a leaf.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.Core.Extensions
{
    public static class ITypeDefinitionExtensions
    {
        /// <summary>
        /// Follows BaseType links until the type no longer implements the derived interface, so a
        /// chain A derives from B, B from C returns C; the generic form keeps the caller's concrete
        /// type.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static TBaseImplementationType GetBaseType<TBaseImplementationType>(
            this TBaseImplementationType type
            ) where TBaseImplementationType : ITypeDefinition<TBaseImplementationType>
        {
            while (type is IDerivedTypeDefinition<TBaseImplementationType> derived)
            {
                type = derived.BaseType;
            }

            return type;
        }
        
        /// <summary>
        /// A type that is not derived comes back unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ITypeDefinition GetBaseType(
            this ITypeDefinition type
        )
        {
            while (type is IDerivedTypeDefinition derived)
            {
                type = derived.BaseType;
            }

            return type;
        }


        /// <summary>
        /// transform the type in its resolved numeric type if part of type (type could be a timestamp for example).
        /// </summary>
        public static bool TryResolveNumericType(this ITypeDefinition type, out INumericType numericType)
        {
            // Unwinding first lets a derived type resolve to the numeric or enum type it is built
            // on.
            type = type.GetBaseType();
            if (type is INumericType numeric)
            {
                numericType = numeric;
                return true;
            }

            // An enum resolves to its underlying numeric type; any other root type yields false
            // and a null result.
            if (type is IEnumType enumType)
            {
                numericType = enumType.UnderlyingType;
                return true;
            }
            numericType = null;
            return false;
        }

        /// <summary>
        /// Adds one per child node plus that child's own count, and leaves count zero; an array of
        /// 3 elements of a struct with two scalar fields gives (2 + 1) * 3 = 9. The type is not
        /// unwound here, so a derived type counts only if it is itself one of the composite kinds.
        /// </summary>
        public static int GetSubValueCount(this ITypeDefinition type)
        {
            switch (type)
            {
                case IArrayTypeDefinition arrayTypeDefinition:
                    return (arrayTypeDefinition.ElementType.GetSubValueCount() + 1) * arrayTypeDefinition.ElementCount;
                
                case IClassTypeDefinition aggregateTypeDefinition:
                {
                    int count = 0;
                    foreach (var field in aggregateTypeDefinition.Fields)
                    {
                        count += 1 + field.Type.GetSubValueCount();
                    }

                    // The base class counts as one extra node, followed by everything beneath it.
                    if (aggregateTypeDefinition.BaseClass != null)
                    {
                        count += 1 + aggregateTypeDefinition.BaseClass.GetSubValueCount();
                    }

                    return count;
                }
                case IStructTypeDefinition aggregateTypeDefinition:
                {
                    int count = 0;
                    foreach (var field in aggregateTypeDefinition.Fields)
                    {
                        count += 1 + field.Type.GetSubValueCount();
                    }

                    return count;
                }
                case IBitFlagsType bitFlagsType:
                {
                    int count = 0;
                    foreach (var bitFlag in bitFlagsType.BitFlags)
                    {
                        count += 1 + bitFlag.ValueType.GetSubValueCount();
                    }

                    return count;
                }
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Yields only direct children, lazily and without recursion; for a class the base class
        /// comes before the field types.
        /// </summary>
        public static IEnumerable<ITypeDefinition> GetNestedTypes(this ITypeDefinition type)
        {
            switch (type)
            {
                case IArrayTypeDefinition arrayTypeDefinition:
                    yield return arrayTypeDefinition.ElementType;
                    break;
                
                case IClassTypeDefinition classType:
                {
                    if (classType.BaseClass != null)
                    {
                        yield return classType.BaseClass;
                    }

                    foreach (var field in classType.Fields)
                    {
                        yield return field.Type;
                    }
                    break;
                }
                case IStructTypeDefinition structType:
                {
                    foreach (var field in structType.Fields)
                    {
                        yield return field.Type;
                    }
                    break;
                }
                case IBitFlagsType bitFlagsType:
                {
                    for (int i = 0; i < bitFlagsType.BitFlags.Length; i++)
                    {
                        yield return bitFlagsType.BitFlags[i].ValueType;
                    }
                    break;
                }
            }
        }
    }
}
