/*
 * Wraps a SHA-1 digest of a byte array or stream as a value that compares by content. Every
 * instance shares one static algorithm object, so each computation locks it. A null input leaves
 * the digest null, and two null digests compare equal. Equality and GetHashCode both walk the
 * digest bytes, so equal contents give equal hash codes.
 */
using System;

using System.Security.Cryptography;
using System.IO;

namespace RALROVO.Core.Access.Authentication
{
  public struct DataHash
  {
    /// <summary>
    /// Shared by every instance; the lock in each constructor makes ComputeHash calls on it run one
    /// at a time.
    /// </summary>
    static SHA1Managed m_ShaAlgorithm = new SHA1Managed();
    private Byte[] m_Hash;

    public DataHash(Byte[] dataToHash)
    {
      if (dataToHash != null)
      {
        lock (m_ShaAlgorithm)
        {
          m_Hash = m_ShaAlgorithm.ComputeHash(dataToHash);
        }
      }
      else
        m_Hash = null;
    }

    public DataHash(Stream dataToHash)
    {
      if (dataToHash != null)
      {
        lock (m_ShaAlgorithm)
        {
          m_Hash = m_ShaAlgorithm.ComputeHash(dataToHash);
        }
      }
      else
        m_Hash = null;
    }

    public DataHash(DataHash hash)
    {
      if (hash.m_Hash != null)
      {
        m_Hash = new Byte[hash.m_Hash.Length];
        // The copy gives the new instance its own array instead of sharing the source's.
        Array.Copy(hash.m_Hash, m_Hash, m_Hash.Length);
      }
      else
        m_Hash = null;
    }

    #region Equality Members

    public static Boolean operator == (DataHash x, DataHash y)
    {
      // A default-constructed struct also has a null digest, so it equals one built from null
      // input.
      if (x.m_Hash==null && y.m_Hash==null)
        return true;
      if (x.m_Hash==null || y.m_Hash==null)
        return false;
      if (x.m_Hash.Length != y.m_Hash.Length)
        return false;
      for (int n = 0; n < x.m_Hash.Length; n++)
        if (x.m_Hash[n] != y.m_Hash[n])
          return false;
      return true;
    }

    public static Boolean operator !=(DataHash x, DataHash y)
    {
      return !(x == y);
    }

    public override Boolean Equals(Object obj)
    {
      return obj is DataHash && this == (DataHash)obj;
    }

    public override int GetHashCode()
    {
      if (m_Hash != null)
      {
        int hashCode = 17;
        unchecked
        {
          // Example: digest {1,2} gives (17*31+1)*31+2 = 16370; unchecked lets longer digests wrap
          // around instead of throwing.
          foreach (Byte b in m_Hash)
            hashCode = hashCode * 31 + b;
        }
        return hashCode;
      }
      else
        return 0;
    }

    #endregion
  }
}
