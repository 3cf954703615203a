#pragma warning disable 1591 // "missing documentation"
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PropertyAssocationMap = System.Collections.Generic.Dictionary<
	RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase,
	RALROVO.ApplicationModel.Infrastructure.Document.PropertyPath		
>;
using RALROVO.Core.Extensions;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
	/// <summary>
	/// <para>Property path is a structure comprised of a list of properties. It represents
	/// a "path" to a sub object via properties. It is used notably for bindings that use
	/// single property instead of a path but still involve iteration towards subobject.</para>
	/// </summary>
	public sealed class PropertyPath : IEnumerable<string> , IEquatable<PropertyPath>
	{
		/// <summary>
		/// A fixed marker string used to denote the object itself as a path part.
		/// </summary>
		public const string Self = "AA964362-3336-4TELRIREL-8FD8-C2E2AA20C3A3";

		public PropertyPath()
		{
		}

		public void Add( string member)
		{
			m_PathParts.Add(member);
		}

		public void Add(PropertyDefinitionBase member)
		{
			m_PathParts.Add(member.Name);
		}

		/// <summary>Runs the action on this path (e.g. adding its parts) and gives the path: a path built in one expression.</summary>
		public PropertyPath Let(Action<PropertyPath> action)
		{
			action(this);
			return this;
		}

		public void Add(PropertyPath member)
		{
			m_PathParts.AddRange(member.m_PathParts);
		}

		#region IEnumerable

		public IEnumerator<string> GetEnumerator()
		{
			return (m_PathPartsArray ?? (IEnumerable<string>)m_PathParts).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion

		#region Implementation of IEquatable<PropertyPath>

		private string[] m_PathPartsArray;
		private List<string> m_PathParts = new List<string>();
		private int? m_Hash;
		
		public override int GetHashCode()
		{
			// The first hash snapshots the parts into an array. Parts added afterwards are ignored
			// by enumeration, hashing and equality.
			m_PathPartsArray = m_PathPartsArray ?? m_PathParts.ToArray();
			return (m_Hash ?? (m_Hash = StructuralComparisons.StructuralEqualityComparer.GetHashCode(m_PathPartsArray))).Value;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as PropertyPath);
		}

		public bool Equals(PropertyPath other)
		{
			// Equality compares the cached hashes first, which also makes sure both arrays have
			// been snapshotted before the structural compare.
			return other != null && other.GetHashCode()==GetHashCode() && 
				StructuralComparisons.StructuralEqualityComparer.Equals(other.m_PathPartsArray, m_PathPartsArray);
		}

		#endregion
	}


}
