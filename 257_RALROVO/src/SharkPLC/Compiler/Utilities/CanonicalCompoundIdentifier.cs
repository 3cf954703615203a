/*
 * Represents a dotted or operator-joined identifier as a pair of arrays: every part and operator
 * in order, and the identifier parts alone. The Create overloads take one of two paths. Ready-made
 * token sequences are checked and stored as given. Lists of identifiers or strings go through
 * ExpandIdentifiers, which flattens nested compounds and puts a point operator between parts.
 * Rendering, measuring and the interface string value are delegated to IdentifierHelpers over the
 * full token array, while indexing, counting and enumeration see only identifier parts. Equality
 * checks a lazily cached hash and the part count, then compares canonical parts by reference and
 * operators by Equals; an optional shared cache can hand back an earlier equal instance.
 */
#region Using Directives

#region System Namespaces

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

#endregion

#region Ralrovo Core Namespaces
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
#endregion

#endregion

namespace RALROVO.SharkPLC.Compiler.Utilities
{
   /// <summary>
   /// Instances are built only through the static factories, since both constructors are private;
   /// the two arrays are readonly fields, which is what allows the hash to be computed once and
   /// kept.
   /// </summary>
   public sealed class CanonicalCompoundIdentifier : ICompoundIdentifier, IEquatable<IIdentifier>
   {
      /// <summary>
      /// Lazily computed hash where zero means "not yet computed", so a sequence whose hash comes
      /// out as zero is recomputed on every call.
      /// </summary>
      private int m_HashCode;

      /// <summary>
      /// Full token sequence: identifier parts interleaved with ICompoundOperator objects, in
      /// source order. Internal so the expansion code can flatten another instance's tokens
      /// directly.
      /// </summary>
      internal readonly object[] m_IdentifiersWithOperators;
      /// <summary>
      /// The identifier entries of m_IdentifiersWithOperators in the same order; the indexer, Count
      /// and enumeration all read this array.
      /// </summary>
      internal readonly IIdentifier[] m_IdentifiersOnly;

      /// <summary>
      /// Turns any sequence of tokens into one flat span. object[] and IIdentifier[] are read in
      /// place; other sequences are first copied into a pooled buffer. Nested CasePreserving or
      /// Canonical compounds are replaced by their own tokens, and with appendPointOperator a point
      /// operator goes between top-level elements. identifierCount receives the number of
      /// identifier parts in the result. The returned span may point into the caller's array or
      /// into resultBuffer, so the caller must copy it before returning resultBuffer to the pool.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public static ReadOnlySpan<object> ExpandIdentifiers(System.Collections.IEnumerable value, scoped ref LocalBuffer<object> resultBuffer, bool appendPointOperator, out int identifierCount)
      {
         LocalBuffer<object> outputBuffer = default;
         ReadOnlySpan<object> inputBuffer;

         object[] innerArray;

         //Here we are expanding this compound identifier to span of objects.
         if ((innerArray = value as object[]) != null)
         {
            inputBuffer = innerArray;
         }
         else if (value is IIdentifier[] identifierArray)
         {
            // Array covariance lets an IIdentifier[] be viewed as object[] without copying.
            object[] localArray = identifierArray;
            inputBuffer = localArray;
         }
         else
         {
            //make a copy
            IdentifierHelpers.GetTokenBuffer(ref outputBuffer);

            // Any other sequence is copied into a pooled buffer first; the generic path avoids the
            // Cast wrapper when the sequence is already IEnumerable<object>.
            if (value is IEnumerable<object> tokensEnumerableT)
            {
               outputBuffer.AddRange(tokensEnumerableT);
            }
            else
            {
               outputBuffer.AddRange(value.Cast<object>());
            }
            inputBuffer = outputBuffer.Span();
            //End of Copy
         }
         identifierCount = 0;

         // Nothing to expand: the copy buffer goes back to the pool and the count stays zero.
         if (inputBuffer.Length == 0)
         {
            IdentifierHelpers.ReturnTokenBuffer(ref outputBuffer);
            return ReadOnlySpan<object>.Empty;
         }
		 
         //most compounds are simple (i.e. plain strings), so take this as a fast path
         if (inputBuffer.Length == 1 && !(inputBuffer[0] is ICompoundIdentifier))
         {
            // A single non-compound element needs no flattening or separators; a lone operator
            // counts as zero identifiers, while [x] yields span [x] with count 1.
            identifierCount = inputBuffer[0] is IIdentifier ? 1 : 0;
            // The copy buffer is handed to the caller instead of being released, because the
            // returned span may live in it.
            resultBuffer = outputBuffer;
            return inputBuffer;
         }

         // Example: [a, (b.c), d], where (b.c) is a compound holding b, point, c, becomes a . b .
         // c . d with identifierCount 1 + 2 + 1 = 4.
         if (appendPointOperator)
         {
            resultBuffer = IdentifierHelpers.GetTokenBuffer();
            for (int i = 0; i < inputBuffer.Length; i++)
            {
               if (i > 0)
               {
                  // Separators go only between elements, so n elements receive n-1 points.
                  resultBuffer.Add(PointCompoundOperator.GetOrCreate());
               }
               object lastElement = inputBuffer[i];

               //flatten the compound into our existing collection

               if (lastElement is CasePreservingCompoundIdentifier cs)
               {
                  // Nested tokens are expanded without separators because they already carry their
                  // own operators.
                  resultBuffer.AddRange(ExpandIdentifiers(cs.m_IdentifiersWithOperators, ref resultBuffer, out int innerIdCount, false));
                  identifierCount += innerIdCount;
               }
               else if (lastElement is CanonicalCompoundIdentifier cci)
               {
                  resultBuffer.AddRange(ExpandIdentifiers(cci.m_IdentifiersWithOperators, ref resultBuffer, out int innerIdCount, false));
                  identifierCount += innerIdCount;
               }
               else if (lastElement is ICompoundIdentifier)
               {
                  //new implementation of compound id is not supported.
                  ExceptionsWrapper.ThrowUnknownTypeOfCompound();
               }
               else
               {
                  if (lastElement is IIdentifier)
                     ++identifierCount;
                  resultBuffer.Add(lastElement);
               }
            }
         }
         else
         {
            // Without separators, the input is scanned up to the first nested compound while
            // counting identifiers; any other element that is not an operator is rejected.
            int startI = 0;
            while (startI < inputBuffer.Length && !(inputBuffer[startI] is ICompoundIdentifier))
            {
               if (inputBuffer[startI] is IIdentifier)
                  ++identifierCount;
               else if (!(inputBuffer[startI] is ICompoundOperator))
                  ExceptionsWrapper.ThrowUnknownTypeOfCompound();
               ++startI;
            }
            // No nested compound was found, so the input is already flat and is returned
            // unchanged, along with the copy buffer it may live in.
            if (startI >= inputBuffer.Length)
            {
               resultBuffer = outputBuffer;
               return inputBuffer;
            }
            // at least one real part this cmp ident

            resultBuffer = IdentifierHelpers.GetTokenBuffer();
            // The flat prefix before the first nested compound is copied as-is, then the rest is
            // flattened one element at a time.
            resultBuffer.AddRange(inputBuffer.Slice(0, startI));
            while (startI < inputBuffer.Length)
            {
               object lastElement = inputBuffer[startI];

               //flatten the compound into our existing collection
               if (lastElement is CasePreservingCompoundIdentifier cs)
               {
                  resultBuffer.AddRange(ExpandIdentifiers(cs.m_IdentifiersWithOperators, ref resultBuffer, out int innerIdCount, false));
                  identifierCount += innerIdCount;
               }
               else if (lastElement is CanonicalCompoundIdentifier cci)
               {
                  resultBuffer.AddRange(ExpandIdentifiers(cci.m_IdentifiersWithOperators, ref resultBuffer, out int innerIdCount, false));
                  identifierCount += innerIdCount;
               }
               else if (lastElement is ICompoundIdentifier)
               {
                  //new implementation of compound id is not supported.
                  ExceptionsWrapper.ThrowUnknownTypeOfCompound();
               }
               else
               {
                  if (lastElement is IIdentifier)
                     ++identifierCount;
                  resultBuffer.Add(lastElement);
               }
               ++startI;
            }
         }

         // The input copy is no longer needed once everything has been written into resultBuffer.
         IdentifierHelpers.ReturnTokenBuffer(ref outputBuffer);
		 
         return resultBuffer.Span();
      }

      /// <summary>
      /// Span counterpart used for nested expansion, writing into the caller's buffer. It takes a
      /// pool array only when outputBuffer has none yet, and an unknown element in the flat prefix
      /// is reported through ThrowUnsupportedIdentifierPart with that element. When nothing needs
      /// flattening it returns value itself and leaves outputBuffer untouched.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      internal static ReadOnlySpan<object> ExpandIdentifiers(ReadOnlySpan<object> value, scoped ref LocalBuffer<object> outputBuffer, out int identifierCount, bool appendPointOperator)
      {
         identifierCount = 0;

         if (value.Length == 0)
         {
            return value;
         }

         if (appendPointOperator)
         {
            if (outputBuffer.Array == null)
            {
               outputBuffer.Init(IdentifierHelpers.GetTokenBufferArray(), 0);
            }
            // n elements plus n-1 separators fit in 2n slots when no element is itself a compound,
            // so that room is reserved up front.
            outputBuffer.EnsureCapacity(value.Length * 2);
            for (int i = 0; i < value.Length; i++)
            {
               object lastElement = value[i];
               if (i > 0)
               {
                  outputBuffer.Add(PointCompoundOperator.GetOrCreate());
               }

               //flatten the compound into our existing collection

               if (lastElement is CasePreservingCompoundIdentifier cs)
               {
                  outputBuffer.AddRange(ExpandIdentifiers(cs.m_IdentifiersWithOperators, ref outputBuffer, out int innerIdCount, false));
                  identifierCount += innerIdCount;
               }
               else if (lastElement is CanonicalCompoundIdentifier cci)
               {
                  outputBuffer.AddRange(ExpandIdentifiers(cci.m_IdentifiersWithOperators, ref outputBuffer, out int innerIdCount, false));
                  identifierCount += innerIdCount;
               }
               else if (lastElement is ICompoundIdentifier)
               {
                  //new implementation of compound id is not supported.
                  ExceptionsWrapper.ThrowUnknownTypeOfCompound();
               }
               else
               {
                  if (lastElement is IIdentifier)
                     ++identifierCount;
                  outputBuffer.Add(lastElement);
               }
            }
         }
         else
         {
            int startI = 0;
            while (startI < value.Length && !(value[startI] is ICompoundIdentifier))
            {
               if (value[startI] is IIdentifier)
                  ++identifierCount;
               else if (!(value[startI] is ICompoundOperator))
                  ExceptionsWrapper.ThrowUnsupportedIdentifierPart(value[startI]);
               ++startI;
            }
            // Already flat: the input span is returned and no pool array is taken.
            if (startI >= value.Length)
            {
               return value;
            }
            // at least one real part this cmp ident
            if (outputBuffer.Array == null)
            {
               // A pool array is taken only once the input proves to need a copy.
               outputBuffer.Init(IdentifierHelpers.GetTokenBufferArray(), 0);
            }

            outputBuffer.AddRange(value.Slice(0, startI));
            while (startI < value.Length)
            {
               object lastElement = value[startI];

               //flatten the compound into our existing collection

               if (lastElement is CasePreservingCompoundIdentifier cs)
               {
                  outputBuffer.AddRange(ExpandIdentifiers(cs.m_IdentifiersWithOperators.AsSpan(), ref outputBuffer, out int innerIdCount, false));
                  identifierCount += innerIdCount;
               }
               else if (lastElement is CanonicalCompoundIdentifier cci)
               {
                  outputBuffer.AddRange(ExpandIdentifiers(cci.m_IdentifiersWithOperators.AsSpan(), ref outputBuffer, out int innerIdCount, false));
                  identifierCount += innerIdCount;
               }
               else if (lastElement is ICompoundIdentifier)
               {
                  //new implementation of compound id is not supported.
                  ExceptionsWrapper.ThrowUnknownTypeOfCompound();
               }
               else
               {
                  if (lastElement is IIdentifier)
                     ++identifierCount;
                  outputBuffer.Add(lastElement);
               }
               ++startI;
            }
         }

         return outputBuffer.Span();
      }

      /// <summary>
      /// Stores the sequence exactly as given: nested compounds are not flattened and no separators
      /// are added, so the caller supplies the operators. Every element must be an IIdentifier or
      /// an ICompoundOperator, otherwise an ArgumentException names its type; a nested compound
      /// passes this check and is kept as a single element.
      /// </summary>
      public static CanonicalCompoundIdentifier Create(System.Collections.IEnumerable value, bool cache = false)
      {
         foreach (object elem in value)
         {
            if (!(elem is IIdentifier || elem is ICompoundOperator))
            {
               throw new ArgumentException(string.Format("Invalid object type '{0}' in value for CompoundIdentifier", elem.GetType().FullName));
            }
         }
         CanonicalCompoundIdentifier result = new CanonicalCompoundIdentifier(value);
         // With caching, the new instance is offered to m_Cache and the instance the cache hands
         // back is returned, which may be an earlier equal one.
         if (cache)
         {
            m_Cache.GetValue(result, true, out CanonicalCompoundIdentifier returnValue, out bool _);
            return returnValue;
         }
         return result;
      }

      /// <summary>
      /// Skips all checks and copying: both arrays become the instance's storage, so identifiers
      /// must be the IIdentifier entries of compounds in order, and neither array may be changed
      /// afterwards. isCached is true only when caching was requested, the lookup succeeded and it
      /// reports that nothing new was created.
      /// </summary>
      public static CanonicalCompoundIdentifier CreateUnchecked(object[] compounds, IIdentifier[] identifiers, bool cache, out bool isCached)
      {
         CanonicalCompoundIdentifier cmp = new CanonicalCompoundIdentifier(compounds, identifiers);
         isCached = false;
         if (cache)
         {
            isCached = m_Cache.GetValue(cmp, true, out CanonicalCompoundIdentifier returnValue, out bool created) && !created;
            return returnValue;
         }
         return cmp;
      }

      /// <summary>
      /// Builds a dotted name: nested compounds are flattened and a point operator goes between the
      /// given parts, so [a, b] becomes a . b with two identifiers. The span is copied to an array
      /// before the pooled buffer is returned, since it may live in that buffer.
      /// </summary>
      public static CanonicalCompoundIdentifier Create(IEnumerable<IIdentifier> value, bool cache = false)
      {
         LocalBuffer<object> tokens = default;
         ReadOnlySpan<object> castValue = ExpandIdentifiers(value, ref tokens, true, out int identifierCount);

         object[] arr = castValue.ToArray();
         IdentifierHelpers.ReturnTokenBuffer(ref tokens);

         return CanonicalCompoundIdentifier.CreateUnchecked(arr, arr.GetIdentifiersOnly(identifierCount), cache, out bool _);
      }

      /// <summary>
      /// Each string becomes a CanonicalIdentifier and then goes through the identifier overload,
      /// so ["x", "y"] yields x . y; an empty list yields an instance with no tokens.
      /// </summary>
      public static CanonicalCompoundIdentifier Create(IEnumerable<string> values, bool cache = false)
      {
         return CanonicalCompoundIdentifier.Create(values.Select(v => CanonicalIdentifier.Create(v)).ToArray(), cache);
      }
	  
      [Obsolete]
      public static CanonicalCompoundIdentifier Create(IIdentifier value1, IIdentifier value2, bool cache = false)
      {
         return CanonicalCompoundIdentifier.Create(new IIdentifier[] { value1, value2 }, cache);
      }

      [Obsolete]
      public static CanonicalCompoundIdentifier Create(IIdentifier value1, IIdentifier value2, IIdentifier value3, bool cache = false)
      {
         return CanonicalCompoundIdentifier.Create(new IIdentifier[] { value1, value2, value3 }, cache);
      }

      IIdentifier IIdentifier.CanonicalForm => this;
      /// <summary>
      /// Interface value: the full token sequence composed as one string, unlike the public
      /// string[] Value.
      /// </summary>
      string IIdentifier.Value
      {
         get => IdentifierHelpers.ComposeStringValue(m_IdentifiersWithOperators.AsSpan(), IdentifierRenderType.Value, true);
      }

      public string OptEscapedValue => IdentifierHelpers.ComposeStringValue(m_IdentifiersWithOperators.AsSpan(), IdentifierRenderType.OptEscapedValue, true);

      public string EscapedValue => IdentifierHelpers.ComposeStringValue(m_IdentifiersWithOperators.AsSpan(), IdentifierRenderType.EscapedValue, true);

      /// <summary>
      /// True when any identifier part reports special characters; operators are not consulted.
      /// </summary>
      public bool ContainsSpecialCharacters
      {
         get
         {
            return m_IdentifiersOnly.Any(x => x.ContainsSpecialCharacters);
         }
      }

      /// <summary>
      /// True when every operator is a point; a compound with no operators at all, including an
      /// empty one, counts as simple.
      /// </summary>
      public bool IsSimple
      {
         get
         {
            foreach (object token in m_IdentifiersWithOperators)
            {
               if (token is ICompoundOperator && !(token is PointCompoundOperator))
               {
                  return false;
               }
            }
            return true;
         }
      }

      /// <summary>
      /// Tests only the first identifier part's canonical text, ignoring case under the invariant
      /// culture; a null or empty prefix gives false.
      /// </summary>
      public bool StartsWith(string param)
      {
         return !string.IsNullOrEmpty(param) && CanonicalForm.Value[0].StartsWith(param, StringComparison.InvariantCultureIgnoreCase);
      }

      public ICompoundIdentifier CanonicalForm => this;

      /// <summary>
      /// One string per identifier part with operators dropped; a new array is built on each call.
      /// </summary>
      public string[] Value
      {
         get
         {
            string[] ret = new string[m_IdentifiersOnly.Length];
            for (int i = 0; i < ret.Length; ++i)
            {
               ret[i] = m_IdentifiersOnly[i].CanonicalForm.Value;
            }
            return ret;
         }
      }

      /// <summary>
      /// The internal array itself, not a copy; changes through it would alter this instance after
      /// its hash may have been cached.
      /// </summary>
      public object[] Compounds => m_IdentifiersWithOperators;

      /// <summary>
      /// The flag is not consulted: parts are returned as stored, without copying.
      /// </summary>
      public ReadOnlySpan<IIdentifier> GetIdentifiers(bool canonical)
      {
         return m_IdentifiersOnly;
      }

      /// <summary>
      /// Format and provider are ignored; the escaped rendering is returned.
      /// </summary>
      public string ToString(string format, IFormatProvider formatProvider)
      {
         return this.EscapedValue;
      }

      public override string ToString()
      {
         return ToString(String.Empty, null);
      }

      /// <summary>
      /// Matches a character span against the tokens in order, case-insensitively. Each identifier
      /// part must appear at the front of the remaining text, and each operator's TryConsume must
      /// accept and advance it; the match succeeds only if the text is then used up. A single-token
      /// instance delegates to that token, and running out of text before the tokens end fails.
      /// </summary>
      bool IIdentifier.CanonicalEquals(ReadOnlySpan<char> other)
      {
         if (m_IdentifiersWithOperators.Length == 1)
         {
            return ((IIdentifier)m_IdentifiersWithOperators[0]).CanonicalForm.CanonicalEquals(other);
         }
         ReadOnlySpan<char> left = other;
         for (int i = 0; i < m_IdentifiersWithOperators.Length; ++i)
         {
            if (left.IsEmpty)
            {
               return false;
            }
            IIdentifier identifier = m_IdentifiersWithOperators[i] as IIdentifier;
            if (identifier != null)
            {
               string value = identifier.CanonicalForm.Value;
               // A remaining text that starts with '$' is checked between the '$' and one trailing
               // character, which is skipped without comparison: for part abc and text "$abc$.d",
               // "abc" is compared and 5 characters consumed, leaving ".d".
               if (left[0] == '$')
               {
                  if (left.Length >= value.Length + 2 && value.AsSpan().InvariantCaseLessEquals(left.Slice(1, value.Length)))
                  {
                     left = left.Slice(value.Length + 2);
                  }
                  else
                  {
                     return false;
                  }
               }
               else
               {
                  if (left.Length >= value.Length && value.AsSpan().InvariantCaseLessEquals(left.Slice(0, value.Length)))
                  {
                     left = left.Slice(value.Length);
                  }
                  else
                  {
                     return false;
                  }
               }
            }
            else
            {
               // Tokens that are neither identifier nor operator are passed over.
               ICompoundOperator @operator = m_IdentifiersWithOperators[i] as ICompoundOperator;
               if (@operator != null && !@operator.TryConsume(ref left))
               {
                  return false;
               }
            }
         }
         return left.IsEmpty;
      }

      public override bool Equals(object obj)
      {
         return obj is IIdentifier && this.Equals((IIdentifier)obj);
      }

      /// <summary>
      /// Combines only identifier parts in canonical form, so compounds differing only in operators
      /// hash alike and Equals must tell them apart. Each step rotates the running value left by 8
      /// bits and mixes in the part hash and the seed S: for parts p and q, h = Hq ^ S ^ rotl(Hp ^
      /// S ^ rotl(S, 8), 8).
      /// </summary>
      public override int GetHashCode()
      {
         if (m_HashCode == 0)
         {
            m_HashCode = unchecked((int)0x9e3779b9);
            for (int j = 0; j < m_IdentifiersWithOperators.Length; j++)
            {
               if (m_IdentifiersWithOperators[j] is IIdentifier)
               {
                  IIdentifier idLocal = (m_IdentifiersWithOperators[j] as IIdentifier).CanonicalForm;
                  m_HashCode = idLocal.GetHashCode() ^ unchecked((int)0x9e3779b9) ^ (m_HashCode << 8 | (int)((uint)m_HashCode >> 24));
               }
            }
         }
         return m_HashCode;
      }

      /// <summary>
      /// Checks run from cheap to costly: reference identity, null, then a non-compound other,
      /// which matches only a single-token instance whose token's canonical form equals it.
      /// Compounds are then compared by hash, by identifier count, and finally token by token.
      /// </summary>
      public bool Equals(IIdentifier other)
      {
         if (Object.ReferenceEquals(other, this))
         {
            return true;
         }
         if (other == null)
         {
            return false;
         }
         ICompoundIdentifier otherCompoundIdentifier = other.CanonicalForm as ICompoundIdentifier;
         if (otherCompoundIdentifier == null)
         {
            return m_IdentifiersWithOperators.Length == 1 && ((m_IdentifiersWithOperators[0] as IIdentifier).CanonicalForm.Equals(other.CanonicalForm));
         }
         if (otherCompoundIdentifier.GetHashCode() != this.GetHashCode())
         {
            return false;
         }
         if (otherCompoundIdentifier.Count != this.Count)
         {
            return false;
         }
         return CanonicalCompoundIdentifier.PerObjectEqualsImpl(this.CanonicalForm.Compounds, otherCompoundIdentifier.CanonicalForm.Compounds);
      }

      /// <summary>
      /// Identifier parts match only when their canonical forms are the same object, so equal names
      /// compare equal here only if their canonical identifiers are shared instances. Operators use
      /// Equals, and an identifier facing an operator at the same position is a mismatch.
      /// </summary>
      private static bool PerObjectEqualsImpl(object[] compoundsX, object[] compoundsY)
      {
         if (compoundsX.Length != compoundsY.Length)
         {
            return false;
         }
         for (int i = 0; i < compoundsX.Length; ++i)
         {
            object cmpX = compoundsX[i], cmpY = compoundsY[i];
            if (cmpX is IIdentifier && cmpY is IIdentifier)
            {
               if (!Object.ReferenceEquals(((IIdentifier)cmpX).CanonicalForm, ((IIdentifier)cmpY).CanonicalForm))
               {
                  return false;
               }
            }
            else if (cmpX is ICompoundOperator && cmpY is ICompoundOperator)
            {
               if (!cmpX.Equals(cmpY))
               {
                  return false;
               }
            }
            else
            {
               return false;
            }
         }
         return true;
      }

      /// <summary>
      /// Orders by escaped text with string.CompareTo, which is culture-sensitive; other must not
      /// be null.
      /// </summary>
      public int CompareTo(IIdentifier other)
      {
         IIdentifier canForm = other.CanonicalForm;
         return this.EscapedValue.CompareTo(canForm.EscapedValue);
      }

      /// <summary>
      /// This (list) enumerate only Identifiers and skip all compound operators!
      /// </summary>
      /// <returns></returns>
      public IEnumerator<IIdentifier> GetEnumerator()
      {
         return m_IdentifiersOnly.AsEnumerable().GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return this.GetEnumerator();
      }

      /// <summary>
      /// Indexes identifier parts only, so for a . b index 1 is b.
      /// </summary>
      public IIdentifier this[int index] => m_IdentifiersOnly[index];

      /// <summary>
      /// Operators are not counted.
      /// </summary>
      public int Count => m_IdentifiersOnly.Length;

      /// <summary>
      /// useCanonicalForm is not consulted; true is passed because this type holds canonical
      /// tokens.
      /// </summary>
      public int WriteTo(IdentifierRenderType type, bool useCanonicalForm, Span<char> buffer)
      {
         return IdentifierHelpers.WriteTo(m_IdentifiersWithOperators.AsSpan(), type, true, buffer);
      }

      public int Measure(IdentifierRenderType type)
      {
         return IdentifierHelpers.Measure(m_IdentifiersWithOperators.AsSpan(), type);
      }

      /// <summary>
      /// Shared by every instance and thread; consulted only when a factory is called with cache
      /// set.
      /// </summary>
      private static readonly ConcurrentHashset<CanonicalCompoundIdentifier> m_Cache = new ConcurrentHashset<CanonicalCompoundIdentifier>(10, 1000, true, null);

      private CanonicalCompoundIdentifier(System.Collections.IEnumerable value)
      {
         //create a raw peristed form composed of only terminal tokens and compound operators
         IList valueList = IdentifierHelpers.AsList(value);
         m_IdentifiersWithOperators = new object[valueList.Count];
         int numIdentifiers = 0;

         for (int i = 0; i < valueList.Count; i++)
         {
            object lastElement = valueList[i];
            m_IdentifiersWithOperators[i] = lastElement;
            if (lastElement is IIdentifier)
            {
               numIdentifiers += 1;
            }
         }
         m_IdentifiersOnly = m_IdentifiersWithOperators.GetIdentifiersOnly(numIdentifiers);
      }

      private CanonicalCompoundIdentifier(object[] compounds, IIdentifier[] identifiersOnly)
      {
         m_IdentifiersWithOperators = compounds;
         m_IdentifiersOnly = identifiersOnly;
      }

      /// <summary>
      /// Built with caching off, so it does not go through m_Cache; it holds no tokens and its
      /// Count is zero.
      /// </summary>
      public static readonly CanonicalCompoundIdentifier Empty = CanonicalCompoundIdentifier.Create(new string[] { });
   }
}
