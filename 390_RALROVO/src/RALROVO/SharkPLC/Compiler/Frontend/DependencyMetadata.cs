/*
 * Holds the set of library elements found by DependencyAnalysis. Other code can only query it
 * through Contains and enumeration, while code in the same assembly fills and clears the HashSet
 * through InternalSet.
 */
using System.Collections;
using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.Compiler.Frontend
{
	public sealed class DependencyMetadata : IEnumerable<LibraryElement>
	{
		
		private readonly HashSet<LibraryElement> m_InternalSet = new HashSet<LibraryElement>();
		internal HashSet<LibraryElement> InternalSet => m_InternalSet;

		public bool Contains(LibraryElement element)
		{
			return m_InternalSet.Contains(element);
		}

		public IEnumerator<LibraryElement> GetEnumerator()
		{
			return m_InternalSet.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_InternalSet.GetEnumerator();
		}
	}
}
