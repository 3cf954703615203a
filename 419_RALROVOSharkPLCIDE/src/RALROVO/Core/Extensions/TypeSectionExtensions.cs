/*
 * Finds the innermost element type of a nested array definition by stepping through ElementType
 * for as long as it is still an array.
 */
using System;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.Core.Extensions
{
    public static class TypeSectionExtensions
    {
        public static TBaseImplementation GetArrayElementType<TBaseImplementation>(
            this IArrayTypeDefinition<TBaseImplementation> self)
            where TBaseImplementation : ITypeDefinition<TBaseImplementation>
        {
            if (self == null) throw new ArgumentNullException(nameof(self));
            // Starting at ElementType means the result is never self; an array of arrays of some
            // type yields that type.
            var current = self.ElementType;
            while (current is IArrayTypeDefinition<TBaseImplementation> arrayDef)
                current = arrayDef.ElementType;
            return current;
        }
    }
}
