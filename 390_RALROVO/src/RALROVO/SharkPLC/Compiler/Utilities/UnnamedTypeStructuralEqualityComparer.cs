/*
 * Builds keys that make unnamed types equal when their structure matches. Named types, and library
 * elements that are not types, are keyed by themselves, so they compare by identity. An unnamed
 * type goes through runtime dispatch to a kind-specific overload, which builds a Tuple from its
 * type tag and the keys of its components, found recursively through GetKey. Tuples compare and
 * hash item by item, so two unnamed declarations of the same shape give equal keys. Function
 * blocks, interfaces, methods, functions, programs, invalid types and unresolved types always stay
 * identity-keyed.
 */
using System;
using System.Linq;

using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
    public class UnnamedTypeStructuralEqualityComparer
    {
        /// <summary>
        /// Public entry point: only Type values can get a structural key; every other library
        /// element is returned unchanged.
        /// </summary>
        public static object GetKey(RALROVO.SharkPLC.Compiler.STLib.LibraryElement l1)
        {
            if (l1 is RALROVO.SharkPLC.Compiler.STLib.Type)
                return _GetKey((RALROVO.SharkPLC.Compiler.STLib.Type)l1);
            else
                return l1;
        }

        private UnnamedTypeStructuralEqualityComparer() { }

        private static object _GetKey(object o)
        {
            return o;
        }

        /// <summary>
        /// The Unnamed check comes before dispatch, so a named type inside an unnamed one, such as
        /// a field type, keeps its own identity. The dynamic cast picks the most specific _GetKey
        /// overload for the object's runtime class.
        /// </summary>
        private static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.Type l1)
        {
            if (l1.Unnamed)
                return _GetKey((dynamic)l1);
            else
                return l1;
        }

        /// <summary>
        /// Keyed only by its Type member, so unnamed elementary types that share that value compare
        /// equal.
        /// </summary>
        private static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.ElementaryType l1)
        { return l1.Type; }
        /// <summary>
        /// An unnamed derived type adds nothing of its own to the key and is keyed exactly like its
        /// base type.
        /// </summary>
        private static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.DerivedType l1)
        {
            return GetKey(l1.BaseType);
        }
        /// <summary>
        /// How the enumerated values compare inside the tuple depends on the Equals of the Values
        /// object.
        /// </summary>
        private static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.EnumeratedType l1)
        {
            return Tuple.Create(typeof(RALROVO.SharkPLC.Compiler.STLib.EnumeratedType), l1.Values);
        }
        /// <summary>
        /// For example, two unnamed subranges of the same integral type that both span 0..10 give
        /// equal keys, while 0..11 gives a different key.
        /// </summary>
        private static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.SubrangeType l1)
        {
            return Tuple.Create<System.Type, object, decimal, decimal>(typeof(RALROVO.SharkPLC.Compiler.STLib.SubrangeType),
                GetKey(l1.IntegralType), l1.LowBound, l1.HighBound);
        }
        /// <summary>
        /// Only the length counts, so two unnamed strings of the same length share a key.
        /// </summary>
        private static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.StringType l1)
        {
            return Tuple.Create(typeof(RALROVO.SharkPLC.Compiler.STLib.StringType), l1.Length);
        }
        private static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.StructureType l1)
        {
            // Field keys are nested in tuples, which compare item by item, so two structures with
            // equal fields produce equal keys.
            return Tuple.Create(typeof(RALROVO.SharkPLC.Compiler.STLib.StructureType), l1.Fields.Aggregate((object)null, (acc, x) => Tuple.Create(acc, _GetKey(x))));
        }
        /// <summary>
        /// The field name is part of the key, so structures whose fields share types but differ in
        /// names get different keys.
        /// </summary>
        private static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.StructureField l1)
        {
            return Tuple.Create(typeof(RALROVO.SharkPLC.Compiler.STLib.StructureField), l1.NameIdentifier, GetKey(l1.Type));
        }
        private static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.ArrayType l1)
        {
            // The dimension keys are nested in the same way as the structure fields.
            // The overall element count is also stored in the key.
            return Tuple.Create(typeof(RALROVO.SharkPLC.Compiler.STLib.ArrayType),
                l1.Dimensions.Aggregate((object)null, (acc, x) => Tuple.Create(acc, _GetKey(x))),
                GetKey(l1.ElementType), l1.OverallElementCount);
        }
        /// <summary>
        /// A dimension is keyed by its index bounds, so the same number of elements with different
        /// bounds gives a different key.
        /// </summary>
        private static object _GetKey(STLib.ArrayType.Dimension l1)
        {
            return Tuple.Create(l1.LowIndex, l1.HighIndex);
        }
        /// <summary>
        /// Reference and pointer keys carry their own type tag, so a reference and a pointer to the
        /// same target never collide.
        /// </summary>
        private static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.ReferenceType l1)
        {
            return Tuple.Create(typeof(RALROVO.SharkPLC.Compiler.STLib.ReferenceType), GetKey(l1.TargetType));
        }
        private static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.PointerType l1)
        {
            return Tuple.Create(typeof(RALROVO.SharkPLC.Compiler.STLib.PointerType), GetKey(l1.TargetType));
        }
        /// <summary>
        /// From here on, each overload returns the object itself, so these kinds compare by
        /// identity even when they are unnamed.
        /// </summary>
        private static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.InvalidType l1)
        { return l1; }
        private static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.UnresolvedType l1)
        { return l1; }
        private static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType l1)
        { return l1; }
        private static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.InterfaceType l1)
        { return l1; }
        private static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.Method l1)
        { return l1; }
        private static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.Function l1)
        { return l1; }
        private static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.Program l1)
        { return l1; }
    }
}
