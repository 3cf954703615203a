/*
 * Keeps an ordered list of PermissionAssignment objects with indexed read access, enumeration, and
 * a merge that combines assignments for the same owner. Merge is how PermissionCollectionTag joins
 * two tags. Assignments whose owner already appears here are folded into the local assignment, and
 * the remaining ones are appended.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Access.Control
{
    /// <summary>
    /// Single list of <see cref="PermissionAssignment"/> objects.
    /// </summary>
    public class PermissionAssignmentCollection : IEnumerable<PermissionAssignment>
    {
        private List<PermissionAssignment> m_PermissionAssignments;

        public int Count { get { return m_PermissionAssignments.Count; } }

        public PermissionAssignment this[int index]
        {
            get
            {
                // An index at or past the end returns null instead of throwing, but a negative
                // index still reaches the list and throws.
                return index < m_PermissionAssignments.Count ? m_PermissionAssignments[index] : null;
            }
        }

        /// <summary>
        /// contructor
        /// </summary>
        public PermissionAssignmentCollection()
        {
            m_PermissionAssignments = new List<PermissionAssignment>();
        }

        public void Add(PermissionAssignment assignment)
        {
            m_PermissionAssignments.Add(assignment);
        }

        public void AddRange(IEnumerable<PermissionAssignment> assignments)
        {
            // Elements are appended as given, with no owner deduplication, unlike Merge.
            m_PermissionAssignments.AddRange(assignments);
        }

        public IEnumerator<PermissionAssignment> GetEnumerator()
        {
            return m_PermissionAssignments.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_PermissionAssignments.GetEnumerator();
        }

        public void Clear()
        {
            if (m_PermissionAssignments != null)
                m_PermissionAssignments.Clear();
        }

        /// <summary>
        /// This method adds all assignments stored in <paramref name="otherColl"/>
        /// to the local collection. If a given assignment is already stored locally,
        /// then only missing permissions are added to its permissions.
        /// </summary>
        internal void Merge(PermissionAssignmentCollection otherColl)
        {
            if (otherColl == null || otherColl.Count == 0) return;
            if (m_PermissionAssignments == null) m_PermissionAssignments = new List<PermissionAssignment>(otherColl.Count);
            // Works on a copy of the other collection, so matched assignments can be dropped
            // without changing otherColl.
            List<PermissionAssignment> otherPermissionAssignements = new List<PermissionAssignment>(otherColl.m_PermissionAssignments);

            foreach (PermissionAssignment assignment in m_PermissionAssignments)
            {
                for (int i = 0; i < otherPermissionAssignements.Count; i++)
                {
                    PermissionAssignment otherAssignment = otherPermissionAssignements[i];
                    // On a match the entry is removed and i is decremented, so the element that
                    // shifts into slot i is not skipped. For example, with other = [A, B] and a
                    // local A, A is removed at i = 0 and i becomes -1; the loop then increments i
                    // to 0 and checks B. Several other entries with the same owner all fold into
                    // the same local assignment.
                    if (assignment.Merge(otherAssignment))
                    {
                        otherPermissionAssignements.RemoveAt(i--);
                    }
                }
            }
            // Only assignments whose owner matched nothing here are appended, as the same
            // instances rather than copies.
            m_PermissionAssignments.AddRange(otherPermissionAssignements);
        }
    }
}
