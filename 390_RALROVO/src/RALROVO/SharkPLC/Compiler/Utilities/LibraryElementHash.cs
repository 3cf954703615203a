/*
 * Holds a fixed byte digest of a library element and gives it value semantics: two instances are
 * equal when their byte arrays match element by element, whatever the array instances are. The
 * hash code and the text form are each computed on first use and then kept.
 */
using System;
using System.Collections;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
/// <summary>
/// Represents a structural hash of a library element.
/// </summary>
public class LibraryElementHash : IEquatable<LibraryElementHash>
{
   System.Int32? m_HashCode;
   byte[] m_Hash;
   String m_HashStringValue;

   /// <summary>
   /// Gets the string representation of the hash.
   /// </summary>
   public String HashStringValue
   {
      get
      {
         // BitConverter.ToString writes each byte as two uppercase hex digits joined by hyphens,
         // e.g. bytes 0x0A,0xFF give "0A-FF".
         return m_HashStringValue ?? (m_HashStringValue = BitConverter.ToString(m_Hash));
      }
   }


   internal byte[] HashBytes
   {
      get
      {
         return m_Hash;
      }
   }

   internal LibraryElementHash(byte[] hash)
   {
      m_Hash = hash;
   }

   public bool Equals(LibraryElementHash other)
   {
      return other != null && StructuralComparisons.StructuralEqualityComparer.Equals(other.m_Hash, m_Hash);
   }

   public override bool Equals(object obj)
   {
      return Equals(obj as LibraryElementHash);
   }

   public override int GetHashCode()
   {
      // The cached code is valid only while the wrapped array is not modified after construction.
      return m_HashCode ?? (int)(m_HashCode = StructuralComparisons.StructuralEqualityComparer.GetHashCode(m_Hash));
   }

   public override string ToString()
   {
      return HashStringValue;
   }
}
}
