using System;
using System.IO;
using System.Security.Cryptography;
using RALROVO.Core.Collections;

namespace RALROVO.Core.Access.Authentication
{
  /// <summary>
  /// Struktura zastupující hash dat.
  /// </summary>
  public struct DataHash
  {
    #region << Konstruktory / Destruktory >>

    /// <summary>
    /// Konstruktor.
    /// </summary>
    /// <param name="dataToHash">
    /// Je-li předáno <c>null</c>, pak bude interní hash struktura <c>null</c>.
    /// </param>
    public DataHash(byte[] dataToHash)
    {
      if (dataToHash != null)
      {
        // One SHA1Managed instance is shared by every DataHash. A hash algorithm object cannot run
        // ComputeHash from several threads at once, so each use locks on it.
        lock (m_ShaAlgorithm)
        {
          this.m_Hash = m_ShaAlgorithm.ComputeHash(dataToHash);
        }
      }
      else
      {
        this.m_Hash = null;
      }
    }

    /// <summary>
    /// Konstruktor.
    /// </summary>
    /// <param name="dataToHash">
    /// Je-li předáno <c>null</c>, pak bude interní hash struktura <c>null</c>.
    /// </param>
    public DataHash(Stream dataToHash)
    {
      if (dataToHash != null)
      {
        lock (m_ShaAlgorithm)
        {
          // The hash covers the stream from its current position to its end, so the caller must
          // position the stream first.
          this.m_Hash = m_ShaAlgorithm.ComputeHash(dataToHash);
        }
      }
      else
      {
        this.m_Hash = null;
      }
    }

    /// <summary>
    /// Copying constructor.
    /// </summary>
    public DataHash(DataHash hash)
    {
      if (hash.m_Hash != null)
      {
        // This is a deep copy, so the new value does not share its array with the source.
        m_Hash = new byte[hash.m_Hash.Length];
        Array.Copy(hash.m_Hash, this.m_Hash, this.m_Hash.Length);
      }
      else
      {
        this.m_Hash = null;
      }
    }

    #endregion

    #region << Přetížené operátory >>

    /// <summary>
    /// Porovnání dvou datových hashů.
    /// </summary>
    /// <param name="x">
    /// První hash.
    /// </param>
    /// <param name="y">
    /// Druhý hash.
    /// </param>
    /// <returns>
    /// Pokud jsou si rovny, pak <c>true</c>, jinak <c>false</c>.
    /// </returns>
    public static bool operator ==(DataHash x, DataHash y)
    {
      // Two null hashes, including default(DataHash), are equal. A null hash and a non-null hash
      // are never equal.
      if (x.m_Hash == null && y.m_Hash == null)
      {
        return true;
      }

      if (x.m_Hash == null || y.m_Hash == null)
      {
        return false;
      }

      if (x.m_Hash.Length != y.m_Hash.Length)
      {
        return false;
      }

      for (int i = 0; i < x.m_Hash.Length; i++)
      {
        if (x.m_Hash[i] != y.m_Hash[i])
          return false;
      }

      return true;
    }

    /// <summary>
    /// Porovnání dvou datových hashů.
    /// </summary>
    /// <param name="x">
    /// První hash.
    /// </param>
    /// <param name="y">
    /// Druhý hash.
    /// </param>
    /// <returns>
    /// Pokud se neshodují, pak <c>true</c>, jinak <c>false</c>.
    /// </returns>
    public static bool operator !=(DataHash x, DataHash y)
    {
      return !(x == y);
    }

    #endregion

    #region << Veřejné Metody >>

    /// <summary>
    /// Porovnání dvou datových hashů.
    /// </summary>
    /// <param name="obj">
    /// Druhý hash.
    /// </param>
    /// <returns>
    /// Pokud se shodují, pak <c>true</c>, jinak <c>false</c>.
    /// </returns>
    public override bool Equals(object obj)
    {
      if (!(obj is DataHash))
      {
        return false;
      }
      return this == (DataHash) obj;
    }

    public override int GetHashCode()
    {
      // A null hash gives 0, which stays in line with == treating two null hashes as equal.
      if (this.m_Hash == null)
      {
        return 0;
      }

      // The code is computed from the bytes, so equal hashes get equal codes. For bytes {1, 2}:
      // (17*31+1)*31+2 = 16370. unchecked lets long arrays wrap instead of throwing.
      int result = 17;
      foreach (byte b in this.m_Hash)
      {
        result = unchecked(result * 31 + b);
      }
      return result;
    }

    #endregion

    #region Private Members

    /// <summary>
    /// Přiřaď "static" člen, který bude používat pro úsporu paměti v každé instanci
    /// </summary>
    private static SHA1Managed m_ShaAlgorithm = new SHA1Managed();

    /// <summary>
    /// The structure's value.
    /// </summary>
    private byte[] m_Hash;

    #endregion
  }
}
