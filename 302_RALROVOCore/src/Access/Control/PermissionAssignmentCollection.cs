/*
 * Keeps an ordered list of permission assignments that callers can enumerate, index and extend. It
 * can also merge another collection so that assignments with equal owners are combined instead of
 * duplicated.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RALROVO.Core.Access.Control
{
	public class PermissionAssignmentCollection
		: IEnumerable<PermissionAssignment>
	{
		List<PermissionAssignment> m_PermissionAssignments;

		public int Count => this.m_PermissionAssignments.Count;

		public PermissionAssignment this[int index]
		{
			get
			{
				// An index past the end gives null instead of throwing, but a negative index still
				// throws from the list.
				if (index >= this.m_PermissionAssignments.Count)
					return null;
				return this.m_PermissionAssignments[index];
			}
		}

		public PermissionAssignmentCollection()
		{
			this.m_PermissionAssignments = new List<PermissionAssignment>();
		}

		public void Add(PermissionAssignment assignment)
		{
			this.m_PermissionAssignments.Add(assignment);
		}

		public void AddRange(IEnumerable<PermissionAssignment> assignments)
		{
			this.m_PermissionAssignments.AddRange(assignments);
		}

		public IEnumerator<PermissionAssignment> GetEnumerator()
		{
			return this.m_PermissionAssignments.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.m_PermissionAssignments.GetEnumerator();
		}

		public void Clear()
		{
			if (this.m_PermissionAssignments != null)
				this.m_PermissionAssignments.Clear();
		}

		internal void Merge(PermissionAssignmentCollection otherColl)
		{
			if (otherColl == null || otherColl.Count == 0)
				return;
			if (this.m_PermissionAssignments == null)
				this.m_PermissionAssignments = new List<PermissionAssignment>(otherColl.Count);

			// Works on a copy so the other collection is untouched. Each new assignment whose
			// owner equals an existing one is folded into it and dropped, and the index steps back
			// after RemoveAt so the item shifted into that slot is not skipped. For example,
			// existing [A] merged with other [A2, B], where A and A2 have equal owners, gives A
			// with A2's items added and the list [A, B].
			List<PermissionAssignment> newAssignmentsToAdd = new List<PermissionAssignment>(otherColl.m_PermissionAssignments);
			foreach (PermissionAssignment existingAssign in this.m_PermissionAssignments)
				for (int index = 0; index < newAssignmentsToAdd.Count; index++)
					if (existingAssign.Merge(newAssignmentsToAdd[index]))
					{
						newAssignmentsToAdd.RemoveAt(index);
						index--;
					}
			// Leftover assignments are added as the same instances, not copies.
			this.m_PermissionAssignments.AddRange(newAssignmentsToAdd);
		}
	}
}
