using System;
using System.Collections.Generic;
using System.Linq;


namespace RALROVO.Core.Logging
{
	public sealed partial class TraceTags : IEquatable<TraceTags>, IEnumerable<string>
	{
		/// <summary>
		/// Every set operation below works on a clone, so a TraceTags is not changed after creation
		/// and can serve as a dictionary key.
		/// </summary>
		private HashSet<string> m_TagSet = new HashSet<string>();
		/// <summary>
		/// The hash is computed once and kept, which is sound only while the set never changes.
		/// </summary>
		private int? m_Hash;

		public static readonly TraceTags Empty = new TraceTags();

		public static implicit operator TraceTags(string val)
		{
			return TraceTags.Create(val);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as TraceTags);
		}

		public override int GetHashCode()
		{
			if (m_Hash == null)
			{
				// Summing makes the hash independent of enumeration order, so equal sets give
				// equal hashes; e.g. {a,b} and {b,a} both give hash(a)+hash(b).
				m_Hash = this.Aggregate(0, (h, tag) => h + tag.GetHashCode());
			}
			return m_Hash.Value;
		}

		public bool Equals(TraceTags other)
		{
			// Differing hashes prove inequality cheaply; equal hashes still need the full set
			// comparison.
			if (other == null || other.GetHashCode() != GetHashCode())
			{
				return false;
			}
			else
			{
				return other.SetEquals(this);
			}
		}

		/// <summary>
		/// Returns a copy of the current TraceTags object without the elements of the specified other set.
		/// </summary>
		/// <param name="other">The TraceTags object to compare to the current TraceTags set.</param>
		public TraceTags ExceptWith(TraceTags other)
		{
			var ret = this.Clone();
			ret.m_TagSet.ExceptWith(other.m_TagSet);
			return ret;
		}

		/// <summary>
		/// Returns a copy of the current TraceTags object containing only elements that are present in both that object and in the specified other set.
		/// </summary>
		/// <param name="other">The TraceTags object to compare to the current TraceTags object.</param>
		public TraceTags IntersectWith(TraceTags other)
		{
			var ret = this.Clone();
			ret.m_TagSet.IntersectWith(other.m_TagSet);
			return ret;
		}

		public bool IsProperSubsetOf(TraceTags other)
		{
			return m_TagSet.IsProperSubsetOf(other.m_TagSet);
		}

		public bool IsProperSupersetOf(TraceTags other)
		{
			return m_TagSet.IsProperSupersetOf(other.m_TagSet);
		}

		public bool IsSubsetOf(TraceTags other)
		{
			return m_TagSet.IsSubsetOf(other.m_TagSet);
		}

		public bool IsSupersetOf(TraceTags other)
		{
			return m_TagSet.IsSupersetOf(other.m_TagSet);
		}

		public bool Overlaps(TraceTags other)
		{
			return m_TagSet.Overlaps(other.m_TagSet);
		}

		public bool SetEquals(TraceTags other)
		{
			return m_TagSet.SetEquals(other.m_TagSet);
		}

		/// <summary>
		/// Returns a copy of the current TraceTags object containing only elements that are present either in that object or in the specified one, but not both.
		/// </summary>
		/// <param name="other">The TraceTags object to compare to the current TraceTags object.</param>
		public TraceTags SymmetricExceptWith(TraceTags other)
		{
			var ret = this.Clone();
			ret.m_TagSet.SymmetricExceptWith(other.m_TagSet);
			return ret;
		}

		/// <summary>
		/// Returns a copy of the current TraceTags object containing all elements that are present in itself, the specified one, or both.
		/// </summary>
		/// <param name="other">The TraceTags object to compare to the current TraceTags object.</param>
		public TraceTags UnionWith(TraceTags other)
		{
			var ret = this.Clone();
			ret.m_TagSet.UnionWith(other.m_TagSet);
			return ret;
		}

		/// <summary>
		/// Returns a TraceTags object containing all elements that are present in any of the specified objects.
		/// </summary>
		/// <param name="other">The TraceTags objects to combine.</param>
		public static TraceTags Union(params TraceTags[] other)
		{
			// An empty call returns the shared Empty instance.
			if (other.Length == 0)
			{
				return Empty;
			}
			else if (other.Length == 1)
			{
				// A single set is returned as is, not copied.
				return other[0];
			}
			else
			{
				// Cloning the first set keeps every input unchanged.
				var ret = other[0].Clone();
				for (int i = 1; i < other.Length; i++)
				{
					ret.m_TagSet.UnionWith(other[i].m_TagSet);
				}
				return ret;
			}
		}

		public IEnumerator<string> GetEnumerator()
		{
			return m_TagSet.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		private TraceTags() { }

	}
}
