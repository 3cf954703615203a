/*
 * Holds a SHA-1 digest of a byte array or stream so that data can be compared by its hash. All
 * instances hash through one static SHA1Managed object, and the lock keeps threads from using it
 * at the same time. Null input, like default(DataHash), leaves the digest null. Equality compares
 * digests byte by byte: two null digests are equal, and a null digest never equals a non-null one.
 * GetHashCode folds the same bytes, so equal values hash alike.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using RALROVO.Core.Collections;
using RALROVO.Core.Utility;

namespace RALROVO.Core.Access.Authentication
{
	public struct DataHash
	{
		private byte[] m_Hash;

		/// <summary>
		///	Create 
		/// </summary>
		///	<param name="dataToHash">data for hash computing</param>
		public DataHash(byte[] dataToHash)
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
					// ComputeHash reads the stream from its current position to its end.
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
				m_Hash = new byte[hash.m_Hash.Length];
				Array.Copy(hash.m_Hash, m_Hash, m_Hash.Length);
			}
			else
				m_Hash = null;
		}

		public static bool operator ==(DataHash x, DataHash y)
		{
			if (x.m_Hash == null && y.m_Hash == null)
				return true;

			if (x.m_Hash == null || y.m_Hash == null)
				return false;

			if (x.m_Hash.Length != y.m_Hash.Length)
				return false;

			for (int i = 0; i < x.m_Hash.Length; i++)
				if (x.m_Hash[i] != y.m_Hash[i])
					return false;

			return true;
		}

		public static bool operator !=(DataHash x, DataHash y)
		{
			return !(x == y);
		}

		public override bool Equals(object obj)
		{
			return (obj is DataHash) && (this == (DataHash)obj);
		}

		public override int GetHashCode()
		{
			if (m_Hash == null)
				return 0;

			int hash = 17;
			for (int i = 0; i < m_Hash.Length; i++)
				hash = unchecked(hash * 31 + m_Hash[i]);

			return hash;
		}

		static SHA1Managed m_ShaAlgorithm = new SHA1Managed();
	}
}
