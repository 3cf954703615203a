/*
 * Builds two kinds of structural identity for STLib library elements. GetKey returns an object
 * key: for value-like types it is a tuple of the element's kind and its parts, and for function
 * blocks, interfaces, methods, functions and programs it is the element itself. GetHash returns an
 * MD5-based LibraryElementHash built from fixed seed hashes per kind, hashes of short text
 * descriptions, and Combine, which folds child hashes together. Between a call to Cache() and
 * disposal of the session it returns, structure, array and function-block hashes are memoized per
 * type object on the current thread.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Text;
using RALROVO.SharkPLC.Compiler.STLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
public class TypeStructuralEqualityComparer : IEqualityComparer<STLib.LibraryElement>
{
   public static readonly TypeStructuralEqualityComparer Instance = new TypeStructuralEqualityComparer();

   /// <summary>
   /// Seed hashes, each the MD5 of a fixed word, created on first use. The first ten are
   /// StaticTypeHash so that a variable of such a type can reuse a memoized FieldHash; the last
   /// three are plain hashes used as aggregation seeds.
   /// </summary>
   static readonly Lazy<StaticTypeHash> m_NullHash = new Lazy<StaticTypeHash>(() => CreateStaticTypeHash("invalid"));
   static readonly Lazy<StaticTypeHash> m_StructureHash = new Lazy<StaticTypeHash> (() => CreateStaticTypeHash("structure"));
   static readonly Lazy<StaticTypeHash> m_RefHash = new Lazy<StaticTypeHash> (() => CreateStaticTypeHash("ref"));
   static readonly Lazy<StaticTypeHash> m_PtrHash = new Lazy<StaticTypeHash> (() => CreateStaticTypeHash("ptr"));
   static readonly Lazy<StaticTypeHash> m_GenericHash = new Lazy<StaticTypeHash> (() => CreateStaticTypeHash("generic"));
   static readonly Lazy<StaticTypeHash> m_InterfaceHash = new Lazy<StaticTypeHash> (() => CreateStaticTypeHash("interface"));
   static readonly Lazy<StaticTypeHash> m_MethodHash = new Lazy<StaticTypeHash> (() => CreateStaticTypeHash("method"));
   static readonly Lazy<StaticTypeHash> m_FunctionHash = new Lazy<StaticTypeHash> (() => CreateStaticTypeHash("function"));
   static readonly Lazy<StaticTypeHash> m_ProgramHash = new Lazy<StaticTypeHash> (() => CreateStaticTypeHash("program"));
   static readonly Lazy<StaticTypeHash> m_NamespaceHash = new Lazy<StaticTypeHash> (() => CreateStaticTypeHash("namespace"));
   static readonly Lazy<LibraryElementHash> m_FieldHash = new Lazy<LibraryElementHash>(() => _GetHash("field"));
   static readonly Lazy<LibraryElementHash> m_ArrayHash = new Lazy<LibraryElementHash>(() => _GetHash("array"));
   static readonly Lazy<LibraryElementHash> m_FbHash = new Lazy<LibraryElementHash>(() => _GetHash("fb"));
   
   /// <summary>
   /// A hash that also memoizes the hash a variable of this type gets, so repeated variables of one
   /// type cost a single Combine.
   /// </summary>
   class StaticTypeHash : LibraryElementHash
   {
      readonly Lazy<LibraryElementHash> m_VariableHash;

      internal StaticTypeHash(byte[] hash) : base(hash)
      {
         // Same value that _GetHash(Variable) computes for a non-static type hash, so both paths
         // agree.
         m_VariableHash = new Lazy<LibraryElementHash>(() => TypeStructuralEqualityComparer.Combine(m_FieldHash.Value, this));
      }

      public LibraryElementHash FieldHash => m_VariableHash.Value;
   }

   /// <summary>
   /// Per-thread memo of type hashes; disposing it clears m_Cache on the disposing thread, which
   /// lets Cache() be called again there.
   /// </summary>
   class CacheSession : Dictionary<STLib.Type, LibraryElementHash>, IDisposable
   {
      public void Dispose()
      {
         m_Cache = null;
      }
   }

   /// <summary>
   /// One MD5 instance per thread, created lazily, so concurrent threads never share an instance.
   /// </summary>
   [ThreadStatic]
   static MD5 m_HashAlg;

   /// <summary>
   /// Active cache session for this thread, or null when none is open.
   /// </summary>
   [ThreadStatic]
   static CacheSession m_Cache;

   /// <summary>
   /// Tests run in order and the first match wins, so a type that derives from several of the
   /// listed classes gets the key of the earliest one.
   /// </summary>
   public static object GetKey(STLib.LibraryElement l1)
   {
      if (l1 is RALROVO.SharkPLC.Compiler.STLib.ElementaryType)
      {
         return _GetKey((RALROVO.SharkPLC.Compiler.STLib.ElementaryType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.DerivedType)
      {
         return _GetKey((RALROVO.SharkPLC.Compiler.STLib.DerivedType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.EnumeratedType)
      {
         return _GetKey((RALROVO.SharkPLC.Compiler.STLib.EnumeratedType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.SubrangeType)
      {
         return _GetKey((RALROVO.SharkPLC.Compiler.STLib.SubrangeType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.StringType)
      {
         return _GetKey((RALROVO.SharkPLC.Compiler.STLib.StringType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.StructureType)
      {
         return _GetKey((RALROVO.SharkPLC.Compiler.STLib.StructureType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.StructureField)
      {
         return _GetKey((RALROVO.SharkPLC.Compiler.STLib.StructureField)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.ArrayType)
      {
         return _GetKey((RALROVO.SharkPLC.Compiler.STLib.ArrayType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.ReferenceType)
      {
         return _GetKey((RALROVO.SharkPLC.Compiler.STLib.ReferenceType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.PointerType)
      {
         return _GetKey((RALROVO.SharkPLC.Compiler.STLib.PointerType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType)
      {
         return _GetKey((RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.InterfaceType)
      {
         return _GetKey((RALROVO.SharkPLC.Compiler.STLib.InterfaceType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.Method)
      {
         return _GetKey((RALROVO.SharkPLC.Compiler.STLib.Method)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.Function)
      {
         return _GetKey((RALROVO.SharkPLC.Compiler.STLib.Function)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.Program)
      {
         return _GetKey((RALROVO.SharkPLC.Compiler.STLib.Program)l1);
      }

      // Any other element falls back to its own identity as key.
      return _GetKey((object)l1);
   }


   TypeStructuralEqualityComparer()
   {
   }

   static object _GetKey(object o)
   {
      return o;
   }

   static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.ElementaryType l1)
   {
      return l1.Type;
   }

   static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.DerivedType l1)
   {
      // A derived type gets the key of its base, so it and its base yield equal keys.
      return GetKey(l1.BaseType);
   }

   static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.EnumeratedType l1)
   {
      return Tuple.Create(typeof(RALROVO.SharkPLC.Compiler.STLib.EnumeratedType),
         l1.Values);
   }

   static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.SubrangeType l1)
   {
      return Tuple.Create(typeof(RALROVO.SharkPLC.Compiler.STLib.SubrangeType),
         GetKey(l1.IntegralType), l1.LowBound, l1.HighBound);
   }

   static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.StringType l1)
   {
      return Tuple.Create(typeof(RALROVO.SharkPLC.Compiler.STLib.StringType), l1.Length);
   }

   static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.StructureType l1)
   {
      // Fields fold into nested tuples from a null start, e.g. fields a,b give Tuple(Tuple(null,
      // key(a)), key(b)), so field order affects the key.
      return Tuple.Create(typeof(RALROVO.SharkPLC.Compiler.STLib.StructureType),
         l1.Fields.Aggregate((object)null, (acc, x) => Tuple.Create(acc, GetKey(x))));
   }

   static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.StructureField l1)
   {
      // The key includes the field name as well as the type key.
      return Tuple.Create(typeof(RALROVO.SharkPLC.Compiler.STLib.StructureField),
         l1.NameIdentifier, GetKey(l1.Type));
   }

   static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.ArrayType l1)
   {
      // Dimensions fold the same way as structure fields, e.g. [1..3, 0..4] gives
      // Tuple(Tuple(null, (1,3)), (0,4)).
      return Tuple.Create(typeof(RALROVO.SharkPLC.Compiler.STLib.ArrayType),
         l1.Dimensions.Aggregate((object)null, (acc, x) => Tuple.Create(acc, _GetKey(x))),
         GetKey(l1.ElementType), l1.OverallElementCount);
   }

   static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.ArrayType.Dimension l1)
   {
      return Tuple.Create(l1.LowIndex, l1.HighIndex);
   }

   static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.ReferenceType l1)
   {
      return Tuple.Create(typeof(RALROVO.SharkPLC.Compiler.STLib.ReferenceType),
         GetKey(l1.TargetType));
   }

   static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.PointerType l1)
   {
      return Tuple.Create(typeof(RALROVO.SharkPLC.Compiler.STLib.PointerType),
         GetKey(l1.TargetType));
   }

   static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType l1)
   {
      // Function blocks, interfaces, methods, functions and programs are keyed by identity, so
      // distinct objects never share a key.
      return l1;
   }

   static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.InterfaceType l1)
   {
      return l1;
   }

   static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.Method l1)
   {
      return l1;
   }

   static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.Function l1)
   {
      return l1;
   }

   static object _GetKey(RALROVO.SharkPLC.Compiler.STLib.Program l1)
   {
      return l1;
   }

   #region IEqualityComparer<Type>
   public bool Equals(STLib.LibraryElement x, STLib.LibraryElement y)
   {
      return false;
   }

   public int GetHashCode(STLib.LibraryElement obj)
   {
      return 0;
   }
   #endregion

   /// <summary>
   /// Rewraps a plain hash as StaticTypeHash with the same bytes, so equality is unchanged but
   /// FieldHash memoization becomes available.
   /// </summary>
   static StaticTypeHash AsStatic(LibraryElementHash hash)
   {
      return hash as StaticTypeHash ?? new StaticTypeHash(hash.HashBytes);
   }

   /// <summary>
   /// Opens a memo session for this thread; a second call before the first session is disposed
   /// throws InvalidOperationException.
   /// </summary>
   public static IDisposable Cache()
   {
      if (m_Cache != null)
        throw new InvalidOperationException();

      return m_Cache = new CacheSession();
   }

   /// <summary>
   /// A null text maps to the shared "invalid" seed hash.
   /// </summary>
   static LibraryElementHash _GetHash(string l1)
   {
      if (l1 == null)
        return m_NullHash.Value;

      return new LibraryElementHash(GetHashBytes(l1));
   }

   static StaticTypeHash CreateStaticTypeHash(string l1)
   {
      if (l1 == null)
        return m_NullHash.Value;

      return new StaticTypeHash(GetHashBytes(l1));
   }

   /// <summary>
   /// The text is encoded as UTF-16 little-endian before MD5, so the digest is 16 bytes.
   /// </summary>
   static byte[] GetHashBytes(string l1)
   {
      if (l1 == null)
        return m_NullHash.Value.HashBytes;

      var hashAlg = m_HashAlg ?? (m_HashAlg = MD5.Create());

      return hashAlg.ComputeHash(Encoding.Unicode.GetBytes(l1));
   }

   /// <summary>
   /// XORs each byte of l1 with the next byte of l2, wrapping around, then hashes the result with
   /// MD5. For 16-byte inputs, byte 15 pairs with l2[0]. Swapping the arguments generally changes
   /// the result, and l2 must be at least as long as l1.
   /// </summary>
   static LibraryElementHash Combine(LibraryElementHash l1, LibraryElementHash l2)
   {
      var bts = new byte[l1.HashBytes.Length];
      for (int ii = 0; ii < l1.HashBytes.Length; ii++)
        bts[ii] = (byte)(l1.HashBytes[ii] ^ l2.HashBytes[(ii + 1) % l1.HashBytes.Length]);

      var hashAlg = m_HashAlg ?? (m_HashAlg = MD5.Create());
      return new LibraryElementHash(hashAlg.ComputeHash(bts));
   }

   static LibraryElementHash Combine(LibraryElementHash l1, LibraryElementHash l2, LibraryElementHash l3)
   {
      // Folds from the right: Combine(l1, Combine(l2, l3)).
      return Combine(l1, Combine(l2, l3));
   }

   static LibraryElementHash Combine(LibraryElementHash l1, LibraryElementHash l2, LibraryElementHash l3, LibraryElementHash l4)
   {
      return Combine(l1, Combine(l2, Combine(l3, l4)));
   }

   /// <summary>
   /// A null element yields the "invalid" seed hash. Tests run in order and the first match wins,
   /// and any other element type throws InvalidCastException with its runtime type name.
   /// </summary>
   public static LibraryElementHash GetHash(STLib.LibraryElement l1)
   {
      if (l1 == null)
        return _GetHash(null as string);

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.Variable)
      {
         return _GetHash((RALROVO.SharkPLC.Compiler.STLib.Variable)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.ElementaryType)
      {
         return _GetHash((RALROVO.SharkPLC.Compiler.STLib.ElementaryType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType)
      {
         return _GetHash((RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.DerivedType)
      {
         return _GetHash((RALROVO.SharkPLC.Compiler.STLib.DerivedType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.EnumeratedType)
      {
         return _GetHash((RALROVO.SharkPLC.Compiler.STLib.EnumeratedType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.SubrangeType)
      {
         return _GetHash((RALROVO.SharkPLC.Compiler.STLib.SubrangeType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.GenericType)
      {
         return _GetHash((RALROVO.SharkPLC.Compiler.STLib.GenericType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.StringType)
      {
         return _GetHash((RALROVO.SharkPLC.Compiler.STLib.StringType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.StructureType)
      {
         return _GetHash((RALROVO.SharkPLC.Compiler.STLib.StructureType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.ArrayType)
      {
         return _GetHash((RALROVO.SharkPLC.Compiler.STLib.ArrayType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.ReferenceType)
      {
         return _GetHash((RALROVO.SharkPLC.Compiler.STLib.ReferenceType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.PointerType)
      {
         return _GetHash((RALROVO.SharkPLC.Compiler.STLib.PointerType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.InterfaceType)
      {
         return _GetHash((RALROVO.SharkPLC.Compiler.STLib.InterfaceType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.Method)
      {
         return _GetHash((RALROVO.SharkPLC.Compiler.STLib.Method)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.Function)
      {
         return _GetHash((RALROVO.SharkPLC.Compiler.STLib.Function)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.Program)
      {
         return _GetHash((RALROVO.SharkPLC.Compiler.STLib.Program)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.Namespace)
      {
         return _GetHash((RALROVO.SharkPLC.Compiler.STLib.Namespace)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.UnresolvedType)
      {
         return _GetHash((RALROVO.SharkPLC.Compiler.STLib.UnresolvedType)l1);
      }

      if (l1 is RALROVO.SharkPLC.Compiler.STLib.InvalidType)
      {
         return _GetHash((RALROVO.SharkPLC.Compiler.STLib.InvalidType)l1);
      }

      throw new InvalidCastException(l1.GetType().ToString());
   }

   /// <summary>
   /// The hashed text is the escaped full name followed by the library name, so identically named
   /// types from different libraries hash differently.
   /// </summary>
   internal static LibraryElementHash CreateElementaryTypeHash(RALROVO.SharkPLC.Compiler.STLib.ElementaryType l1)
   {
      return CreateStaticTypeHash(l1.FullNameIdentifier.OptEscapedValue + l1.Library.Name);
   }

   static LibraryElementHash _GetHash(RALROVO.SharkPLC.Compiler.STLib.Variable l1)
   {
      // Only the variable's type enters the hash; its name does not.
      var typeHash = GetHash(l1.Type);
      if (typeHash is StaticTypeHash)
        return ((StaticTypeHash)typeHash).FieldHash;

      return Combine(m_FieldHash.Value, typeHash);
   }

   static LibraryElementHash _GetHash(RALROVO.SharkPLC.Compiler.STLib.ElementaryType l1)
   {
      return l1.TypeHash;
   }

   static LibraryElementHash _GetHash(RALROVO.SharkPLC.Compiler.STLib.DerivedType l1)
   {
      return GetHash(l1.BaseType);
   }

   static LibraryElementHash _GetHash(RALROVO.SharkPLC.Compiler.STLib.EnumeratedType l1)
   {
      // Values are concatenated in order after "enum", e.g. canonical values A and B give
      // "enumAB".
      return _GetHash("enum" + string.Concat(l1.Values.Select(s => s.CanonicalForm.Value)));
   }

   static LibraryElementHash _GetHash(RALROVO.SharkPLC.Compiler.STLib.SubrangeType l1)
   {
      // Bounds are appended as text, e.g. 0..10 gives "subrange010", and the result is combined
      // with the integral type's hash.
      return Combine(_GetHash("subrange" + l1.LowBound.ToString() + l1.HighBound.ToString()), _GetHash(l1.IntegralType));
   }

   static LibraryElementHash _GetHash(RALROVO.SharkPLC.Compiler.STLib.StringType l1)
   {
      return _GetHash("string" + l1.Length.ToString());
   }

   static LibraryElementHash _GetHash(RALROVO.SharkPLC.Compiler.STLib.StructureType l1)
   {
      // With a session open, the result is stored per structure object and wrapped with AsStatic.
      // Without a session, it is recomputed on each call.
      if (m_Cache != null)
      {
         return m_Cache.GetCreate(l1,
            () => AsStatic(l1.Fields.Aggregate((LibraryElementHash)m_StructureHash.Value,
               (_in, field) => Combine(_GetHash((RALROVO.SharkPLC.Compiler.STLib.Variable)field), _in))));
      }
      else
         return l1.Fields.Aggregate((LibraryElementHash)m_StructureHash.Value,
            (_in, field) => Combine(_GetHash((RALROVO.SharkPLC.Compiler.STLib.Variable)field), _in));
   }

   static LibraryElementHash _GetHash(RALROVO.SharkPLC.Compiler.STLib.ArrayType l1)
   {
      if (m_Cache != null)
      {
         // Each dimension adds the hash of its bounds as text, e.g. 1..10 gives "110", on top of
         // the array seed. The final value is then combined with the element type's hash.
         return m_Cache.GetCreate(l1,
            () => AsStatic(Combine(
               l1.Dimensions.Aggregate(m_ArrayHash.Value,
               (_in, dim) => Combine(_GetHash(dim.LowIndex.ToString() + dim.HighIndex.ToString()), _in)),
               GetHash(l1.ElementType))));
      }
      else
         return Combine(
            l1.Dimensions.Aggregate(m_ArrayHash.Value,
               (_in, dim) => Combine(_GetHash(dim.LowIndex.ToString() + dim.HighIndex.ToString()), _in)),
            GetHash(l1.ElementType));
   }

   static LibraryElementHash _GetHash(RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType l1)
   {
      if (m_Cache != null)
      {
         // The hash folds in each variable of the function block, starting from the fb seed, in
         // the same way as structure fields.
         return m_Cache.GetCreate(l1,
            () => AsStatic(l1.Variables.Aggregate(m_FbHash.Value,
               (_in, variable) => Combine(_GetHash(variable), _in))));
      }
      else
         return l1.Variables.Aggregate(m_FbHash.Value,
            (_in, variable) => Combine(_GetHash(variable), _in));
   }

   static LibraryElementHash _GetHash(RALROVO.SharkPLC.Compiler.STLib.GenericType l1)
   {
      return m_GenericHash.Value;
   }

   /// <summary>
   /// All reference types share one hash whatever their target, and so do all pointer types, so
   /// hashing never recurses through them.
   /// </summary>
   static LibraryElementHash _GetHash(RALROVO.SharkPLC.Compiler.STLib.ReferenceType l1)
   {
      return m_RefHash.Value;
   }

   static LibraryElementHash _GetHash(RALROVO.SharkPLC.Compiler.STLib.PointerType l1)
   {
      return m_PtrHash.Value;
   }

   static LibraryElementHash _GetHash(RALROVO.SharkPLC.Compiler.STLib.InterfaceType l1)
   {
      return m_InterfaceHash.Value;
   }

   static LibraryElementHash _GetHash(RALROVO.SharkPLC.Compiler.STLib.Method l1)
   {
      return m_MethodHash.Value;
   }

   static LibraryElementHash _GetHash(RALROVO.SharkPLC.Compiler.STLib.Function l1)
   {
      return m_FunctionHash.Value;
   }

   static LibraryElementHash _GetHash(RALROVO.SharkPLC.Compiler.STLib.Program l1)
   {
      return m_ProgramHash.Value;
   }

   static LibraryElementHash _GetHash(RALROVO.SharkPLC.Compiler.STLib.Namespace l1)
   {
      return m_NamespaceHash.Value;
   }

   static LibraryElementHash _GetHash(RALROVO.SharkPLC.Compiler.STLib.UnresolvedType l1)
   {
      // Unresolved and invalid types both get the shared "invalid" seed hash, the same as a null
      // element.
      return _GetHash(null as string);
   }

   static LibraryElementHash _GetHash(RALROVO.SharkPLC.Compiler.STLib.InvalidType l1)
   {
      return _GetHash(null as string);
   }
}
}
