/*
 * Keeps the ordered list of current activity contexts, tagging each entry with a byte flag that
 * records which scoped addition put it there. Add and Insert tag entries with flag 0, which no
 * undo removes. AddToCurrentImpl and MakeCurrentImpl claim a free flag from 1 to 255 through
 * FindEmptyFlag and tag their entries with it. Each returns a disposable that removes the entries
 * carrying that flag and then frees the flag. m_Contexts and m_Flags are parallel lists and must
 * stay the same length, index for index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RALROVO.Core.Utility;
using System.Collections.ObjectModel;
using System.Threading;
using System.Runtime.CompilerServices;

namespace RALROVO.ApplicationModel
{
	internal class CurrentContextsBuffer : IList<ActivityContextBase>
	{
		private const byte DefaultFlag = 0;

		/// <summary>
		/// Slot i records whether flag i + 1 is held by a live scope; flag 0 has no slot.
		/// </summary>
		private bool[] m_UsedFlags;
		private List<byte> m_Flags;
		private List<ActivityContextBase> m_Contexts;

		public ActivityContextBase this[int index]
		{
			get { return m_Contexts[index]; }
			// The setter and Clear throw, so entries change only through Add, Insert, Remove,
			// RemoveAt and the two Impl methods, each of which keeps m_Flags aligned with
			// m_Contexts.
			set { throw new NotSupportedException(); }
		}

		public int Count
		{
			get { return m_Contexts.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public CurrentContextsBuffer()
		{
			m_UsedFlags = new bool[255];
			m_Flags = new List<byte>();
			m_Contexts = new List<ActivityContextBase>();
		}

		public void Add(ActivityContextBase item)
		{
			m_Contexts.Add(item);
			m_Flags.Add(DefaultFlag);
		}

		public void Clear()
		{
			throw new NotSupportedException();
		}

		public bool Contains(ActivityContextBase item)
		{
			return m_Contexts.Contains(item);
		}

		public void CopyTo(ActivityContextBase[] array, int arrayIndex)
		{
			m_Contexts.CopyTo(array, arrayIndex);
		}

		public IEnumerator<ActivityContextBase> GetEnumerator()
		{
			return m_Contexts.GetEnumerator();
		}

		public int IndexOf(ActivityContextBase item)
		{
			return m_Contexts.IndexOf(item);
		}

		public void Insert(int index, ActivityContextBase item)
		{
			m_Contexts.Insert(index, item);
			m_Flags.Insert(index, DefaultFlag);
		}

		public bool Remove(ActivityContextBase item)
		{
			var index = m_Contexts.IndexOf(item);
			if (index == -1)
				return false;
			RemoveAt(index);
			return true;
		}

		public void RemoveAt(int index)
		{
			m_Contexts.RemoveAt(index);
			m_Flags.RemoveAt(index);
		}

		public IList<ActivityContextBase> AsReadOnly()
		{
			return new ReadOnlyCollection<ActivityContextBase>(m_Contexts);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_Contexts.GetEnumerator();
		}

		public IDisposable AddToCurrentImpl(IEnumerable<ActivityContextBase> contexts)
		{
			var freeFlag = FindEmptyFlag();

			// The flag is claimed before the contexts are added, so a nested call gets a different
			// flag. The undo removes by flag, not by position, so it still finds its own entries
			// whatever order scopes are disposed in.
			m_UsedFlags[freeFlag - 1] = true;

			foreach (var context in contexts)
			{
				m_Contexts.Add(context);
				m_Flags.Add(freeFlag);
			}

			IDisposable undo = new ActionDisposable(() =>
			{
				// Walks backwards so that RemoveAt does not shift the indices still to be checked.
				for (int i = m_Flags.Count - 1; i >= 0; i--)
				{
					if (m_Flags[i] == freeFlag)
					{
						m_Contexts.RemoveAt(i);
						m_Flags.RemoveAt(i);
					}
				}
				m_UsedFlags[freeFlag - 1] = false;
			});

			return undo;
		}

		public IDisposable MakeCurrentImpl(IEnumerable<ActivityContextBase> contexts)
		{
			// Snapshot of the previous contents and flags, used by the undo to restore them.
			// Example: [A flag 0, B flag 2] is replaced by [C] with flag 1. On dispose C is
			// removed, and A and B are appended again with flags 0 and 2, but only those whose
			// activation count is still above zero.
			var oldContexts = m_Contexts.ToArray();
			var oldFlags = m_Flags.ToArray();
			var freeFlag = FindEmptyFlag();

			m_Contexts.Clear();
			m_Flags.Clear();

			m_Contexts.AddRange(contexts);
			for (int i = 0; i < m_Contexts.Count; i++)
			{
				m_Flags.Add(freeFlag);
			}

			m_UsedFlags[freeFlag - 1] = true;

			return new ActionDisposable(() =>
			{
				for (int i = m_Flags.Count - 1; i >= 0; i--)
				{
					if (m_Flags[i] == freeFlag)
					{
						m_Contexts.RemoveAt(i);
						m_Flags.RemoveAt(i);
					}
				}

				// Restored entries are appended after whatever is left, so entries added while
				// this scope was active come before them.
				for (int i = 0; i < oldContexts.Length; i++)
				{
					var activationCount = Thread.VolatileRead(ref oldContexts[i].m_ActivationCount);

					if (activationCount > 0)
					{
						m_Contexts.Add(oldContexts[i]);
						m_Flags.Add(oldFlags[i]);
					}
				}

				m_UsedFlags[freeFlag - 1] = false;
			});
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private byte FindEmptyFlag()
		{
			// Returns the lowest free flag. A byte index is enough because the array has 255
			// slots. The exception fires only when all 255 flags are held at once.
			for (byte i = 0; i < m_UsedFlags.Length; i++)
			{
				if (!m_UsedFlags[i]) return (byte)(i + 1);
			}

			throw new IndexOutOfRangeException("255 spots for parallel Make/AddToCurrent wasn't enough");
		}
	}
}
